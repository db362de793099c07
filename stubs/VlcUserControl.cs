// Stand-in for the VLC video player control, a renderer that is not rebuilt here. It shows no
// picture: it plays by a clock, and takes the media's length from ffprobe (Debian's ffmpeg).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace VLanControl
{
    public class VlcUserControl : UserControl
    {
        private Stopwatch Clock = new Stopwatch();
        private int StartPosition;

        /// <summary>
        /// The open media's length in seconds.
        /// </summary>
        public int Length;

        public VlcUserControl()
        {
            BackColor = Color.Black;
        }

        public bool IsPaused
        {
            get { return !Clock.IsRunning; }
        }

        /// <summary>
        /// The play position in milliseconds, at most the media's length.
        /// </summary>
        public int Position
        {
            get { return Math.Min(StartPosition + (int) Clock.ElapsedMilliseconds, Length * 1000); }
            set
            {
                StartPosition = value;
                if (IsPaused)
                    Clock.Reset();
                else
                    Clock.Restart();
            }
        }

        /// <summary>
        /// Opens the file and plays it from the start.
        /// </summary>
        public void Open(string FileName)
        {
            var Probe = new Process();
            Probe.StartInfo.FileName = "ffprobe";
            Probe.StartInfo.Arguments = "-v error -show_entries format=duration -of csv=p=0 \"" + FileName + "\"";
            Probe.StartInfo.UseShellExecute = false;
            Probe.StartInfo.RedirectStandardOutput = true;
            Probe.Start();
            string Duration = Probe.StandardOutput.ReadToEnd().Trim();
            Probe.WaitForExit();

            double Seconds;
            double.TryParse(Duration, NumberStyles.Float, CultureInfo.InvariantCulture, out Seconds);
            Length = (int) Seconds;
            StartPosition = 0;
            Clock.Restart();
        }

        public void TogglePause()
        {
            if (IsPaused)
                Clock.Start();
            else
                Clock.Stop();
        }
    }
}
