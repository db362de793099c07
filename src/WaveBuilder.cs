/*
 * Converts a media file into a mono WAV at TempPath by running ffmpeg in a child process, then
 * turns the WAV samples into Peaks for display. ExtractWave resets state, starts ffmpeg and hands
 * its stderr to a background thread running ReaderThread. That thread turns the "time=" values
 * into percentages and raises ProgressChanged, ending with 100 once the stream closes. LoadWave
 * reads the file ffmpeg wrote, so it is only meaningful after that point. Error is set by failures
 * in either step and cleared by Reset.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.CompilerServices;

/// <summary>
/// Klasa zestawu waveform
/// </summary>
public class WaveBuilder
{
    /// <summary>
    /// Sygnał postępu
    /// </summary>
    public event System.ComponentModel.ProgressChangedEventHandler OnProgressChanged
    {
        // Synchronized accessors lock on the instance, so subscribers can be added or removed from
        // several threads.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            ProgressChanged += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            ProgressChanged -= value;
        }
    }
    /// <summary>
    /// Jakość
    /// </summary>
    public int SoundQuality = 5000;
    /// <summary>
    /// byle.do.jakiej.proporcji
    /// </summary>
    public double MaxRatio = 1;
    protected string TempPath = Application.StartupPath + @"\TempSound.wav";

    protected string FFMPEGPath = Application.StartupPath + @"\plugins\ffmpeg.exe";

    /// <summary>
    /// Dane
    /// </summary>
    public short[] Peaks = new short[0];
    private Thread ConvertThread;
    public bool Error = false;

    /// <summary>
    /// Shared between ExtractWave, ReaderThread and KillProcess; it is null until the first
    /// ExtractWave.
    /// </summary>
    System.Diagnostics.Process process;

    /// <summary>
    /// Wczytuje sample wav
    /// </summary>
    public void LoadWave()
    {
        try
        {
            WAVFile wf = new WAVFile();
            wf.Open(TempPath, WAVFile.WAVFileMode.READ);
            // One entry per sample; with -ac 1 in ExtractWave, the file holds a single channel.
            Peaks = new short[wf.NumSamples];
            int max = 0;
            for (int i = 0; i < wf.NumSamples; ++i)
            {
                // Each sample is divided by 50 before taking the absolute value, so values stay
                // within 0 to 655.
                Peaks[i] = (short)Math.Abs(wf.GetNextSample_16bit() / 50);
                if (Peaks[i] > max) max = Peaks[i];

            }
            // A loudest peak of 510 gives a MaxRatio of 2.0.
            MaxRatio = max / 255.0;
            wf.Close();
        }
        catch
        {
            // Any failure to open or read the file only sets Error; Peaks keeps whatever was
            // assigned before the failure.
            Error = true;
        }
    }

    System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
    void ReaderThread()
    {
        System.IO.StreamReader reader;
        try
        {
            reader = process.StandardError;
            string ln;
            while ((ln = reader.ReadLine()) != null)
            {
                int timeIndex = 0;
                // A "time=" found at index 0 is ignored, because the test requires a position
                // greater than 0.
                if ((timeIndex = ln.IndexOf("time=")) > 0)
                {
                    ln = ln.Remove(0, timeIndex + 5);
                    string digits = "";
                    foreach (char c in ln)
                    {
                        // Only the leading digits are kept, so "12.34" yields "12".
                        if (!"1234567890".Contains(c.ToString())) break;
                        digits += c;
                    }
                    // A value with no leading digits, such as "N/A", gives no progress.
                    if (digits == "")
                        continue;

                    int Len = Evrilix.Program.frm.vlcUserControl1.Length;
                    // With digits "12" and Len 60 this gives 20.
                    int procent = (int)((double)Convert.ToInt32(digits) / Len * 100);
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(procent, false));
                }
            }
        }
        catch
        {
            Error = true;
        }
        // Runs once ffmpeg closes stderr, so listeners always see a final 100 even after an error.
        ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(100, false));
        KillProcess();
    }

    public void Reset()
    {
        // On the first call process is null and the exception is swallowed; the same holds for
        // ConvertThread below.
        KillProcess();
        try
        {
            ConvertThread.Abort();
        }
        catch
        {
        }

        Error = false;
        Peaks = new short[0];
    }
    /// <summary>
    /// Kończy proces GENERACJI!!
    /// </summary>
    public void KillProcess()
    {
        try
        {
            process.Kill();
        }
        catch
        { }
    }

    public void ExtractWave(string FileName)
    {
        ExtractWave(FileName, false);
    }
    /// <summary>
    /// Tworzy zestaw
    /// </summary>
    /// <param name="FileName">Ścieżka pliku do utworzenia</param>
    public void ExtractWave(string FileName, bool ForceReload)
    {
        Reset();

        // The cached temp file is removed only when the source changes or a reload is forced.
        if (Evrilix.Settings.Get("LastPeekPath") != FileName || ForceReload)
        {
            try
            {
                File.Delete(TempPath);
            }
            catch
            {

            }
            Evrilix.Settings.Set("LastPeekPath", FileName);
        }

        // Double quotes in the path are escaped so it stays inside the quoted argument.
        string safeFileName = (FileName ?? "").Replace("\"", "\\\"");

        process = new System.Diagnostics.Process();
        process.StartInfo.FileName = FFMPEGPath;
        // -y overwrites a temp file kept from the same source, -vn drops video, -ac 1 makes mono,
        // and -ar sets the sample rate from SoundQuality.
        process.StartInfo.Arguments = "-y -i \"" + safeFileName + "\" -vn -f wav -ar " + SoundQuality + " -ac 1 \"" + TempPath + "\"";
        // Redirecting stderr requires UseShellExecute to be false.
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.CreateNoWindow = true;
        try
        {
            // Before Start there is no running process to adjust, so this attempt is caught; the
            // second one after Start applies.
            process.PriorityClass = ProcessPriorityClass.Idle;
        }
        catch
        {
        }
        process.Start();
        try
        {
            process.PriorityClass = ProcessPriorityClass.Idle;
        }
        catch
        {
        }

        ConvertThread = new Thread(new ThreadStart(ReaderThread));
        // A background thread does not keep the application alive if ffmpeg is still running.
        ConvertThread.IsBackground = true;
        ConvertThread.Start();
    }
}
