// Stand-in for the outside WAVFile class that WaveBuilder reads its samples with: only the members
// that it calls, handing on to NAudio's WaveFileReader.
using System;
using NAudio.Wave;

public class WAVFile
{
    public enum WAVFileMode
    {
        READ
    }

    private WaveFileReader Reader;
    private byte[] Sample = new byte[2];

    public void Open(string FileName, WAVFileMode Mode)
    {
        Reader = new WaveFileReader(FileName);
    }

    /// <summary>
    /// The number of sample frames in the file.
    /// </summary>
    public int NumSamples
    {
        get { return (int) Reader.SampleCount; }
    }

    public short GetNextSample_16bit()
    {
        Reader.Read(Sample, 0, 2);
        return BitConverter.ToInt16(Sample, 0);
    }

    public void Close()
    {
        Reader.Dispose();
    }
}
