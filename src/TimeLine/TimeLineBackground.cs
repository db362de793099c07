using System;
using System.Drawing;

namespace TimeLine
{
    /// <summary>
    /// Draws the waveform of WaveBuilder's peaks behind the timeline's blocks.
    /// </summary>
    public class TimeLineBackground
    {
        public WaveBuilder WaveBuilder;

        // Translucent, so that the ruler and the position line show through.
        Pen WavePen = new Pen(Color.FromArgb(120, Color.SteelBlue));

        /// <summary>
        /// Peaks holds SoundQuality samples a second and Zoom is pixels a second, so pixel x shows
        /// the loudest of the samples from (x - Offset) / Zoom seconds on. Peaks divided by MaxRatio
        /// run up to 255, which fills the height.
        /// </summary>
        public void Draw(Graphics grp, int X, int Y, int Height, int Width, int Offset, int Zoom)
        {
            // Read once: the builder replaces its array from its own thread.
            short[] Peaks = WaveBuilder.Peaks;
            if (Peaks.Length == 0 || WaveBuilder.MaxRatio <= 0)
                return;

            int Middle = Y + (Height - Y) / 2;
            for (int x = 0; x < Width; x++)
            {
                long First = (long) (x - Offset) * WaveBuilder.SoundQuality / Zoom;
                long Last = (long) (x + 1 - Offset) * WaveBuilder.SoundQuality / Zoom;
                if (First < 0)
                    continue;
                if (First >= Peaks.Length)
                    break;

                short Peak = 0;
                for (long i = First; i < Last && i < Peaks.Length; i++)
                    Peak = Math.Max(Peak, Peaks[i]);

                int Half = (int) (Peak / WaveBuilder.MaxRatio / 255 * (Height - Y) / 2);
                grp.DrawLine(WavePen, X + x, Middle - Half, X + x, Middle + Half);
            }
        }
    }
}
