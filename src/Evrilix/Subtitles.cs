/*
 * Holds an editable list of timed subtitles, loads and appends them from files through SubLib, and
 * saves them back out in a format chosen by filter index. Loading strips SubLib's numbering from
 * each line, shifts start times by an offset, adds each subtitle to List and sends it to Client,
 * then recomputes error flags. Clear likewise empties both the local list and the server's copy.
 * Export turns each start and length in milliseconds back into SubLib times and writes with the
 * encoding named in Settings. Static helpers convert time strings and sniff a file's encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SubLib.Core;
using SubLib.Core.Domain;
using Evrilix.Networking;
using Subtitle = Evrilix.Subtitle;

namespace Evrilix
{
    public class Subtitles
    {
        /// <summary>
        /// SupportedExtension wraps this in a new list on every call, so changing the returned list
        /// does not change this array.
        /// </summary>
        protected static string[] _SupportedExtension = new[]
        {
            ".srt", ".sub", ".ass", ".txt", ".aqt", ".dks", ".lrc", ".vkt", ".scr", ".mpl", ".pan", ".pjs", ".pbs", ".vsf"
        };

        private bool _Locked;
        public List<Subtitle> List = new List<Subtitle>();
        /// <summary>
        /// Two shared instances, used independently of each other.
        /// </summary>
        public static Subtitles Primary = new Subtitles();
        public static Subtitles Secondary = new Subtitles();

        public static List<string> SupportedExtension
        {
            get { return new List<string>(_SupportedExtension); }
        }

        public bool Locked
        {
            get { return _Locked; }
        }

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>
        /// Sniffs a byte order mark from the first five bytes, opening the file for reading only.
        /// Any read or open failure falls back to Encoding.Default.
        /// </summary>
        public static Encoding GetEncoding(string FileName)
        {
            Encoding Result = Encoding.Default;
            try
            {
                byte[] Buffer = new byte[5];
                var F = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // For a file shorter than five bytes, the unread bytes stay zero, and an empty
                // file matches no mark and gets Encoding.Default.
                F.Read(Buffer, 0, 5);
                F.Close();

                // The UTF-8 mark is checked first. FE FF and 00 00 FE FF are the big-endian marks;
                // FF FE 00 00 and FF FE the little-endian ones, the longer checked first.
                if (Buffer[0] == 0xef && Buffer[1] == 0xbb && Buffer[2] == 0xbf)
                    Result = Encoding.UTF8;
                else if (Buffer[0] == 0xfe && Buffer[1] == 0xff)
                    Result = Encoding.BigEndianUnicode;
                else if (Buffer[0] == 0 && Buffer[1] == 0 && Buffer[2] == 0xfe && Buffer[3] == 0xff)
                    Result = new UTF32Encoding(true, true);
                else if (Buffer[0] == 0xff && Buffer[1] == 0xfe && Buffer[2] == 0 && Buffer[3] == 0)
                    Result = Encoding.UTF32;
                else if (Buffer[0] == 0xff && Buffer[1] == 0xfe)
                    Result = Encoding.Unicode;
                else if (Buffer[0] == 0x2b && Buffer[1] == 0x2f && Buffer[2] == 0x76)
                    Result = Encoding.UTF7;
            }
            catch
            {
            }
            return Result;
        }

        public static int TimeFromString(string rTime)
        {
            // Parses "H:M:S,mmm" into milliseconds, e.g. "01:02:03,450": H=3600, M=3720,
            // S=3723000, result 3723450. The part after the comma is taken as a plain number, so
            // ",45" adds 45, not 450, and a missing part throws.
            int H = Convert.ToInt32(rTime.Split(':')[0])*3600;
            int M = H + Convert.ToInt32(rTime.Split(':')[1])*60;
            string Seconds = rTime.Split(':')[2].Split(',')[0];
            int S = (M + Convert.ToInt32(Seconds))*1000;
            return S + Convert.ToInt32((rTime.Split(':')[2]).Split(',')[1]);
        }

        public static string SecondsToTime(double time)
        {
            // E.g. 3725.5 gives Hours 1, then 125.5 leaves Minutes 2 and Seconds 5.5, joined as
            // "01:02:05.5" with the decimal separator of the current culture. Fractions are kept,
            // and parts of 10 or more get no padding.
            double Hours = (int) (time/3600.0);
            time = time%3600.0;
            double Minutes = (int) (time/60.0);
            double Seconds = time%60.0;

            string H = Hours.ToString();
            if (Hours < 10)
                H = "0" + Hours.ToString();

            string M = Minutes.ToString();
            if (Minutes < 10)
                M = "0" + Minutes.ToString();

            string S = Seconds.ToString();
            if (Seconds < 10)
                S = "0" + Seconds.ToString();

            return H + ":" + M + ":" + S;
        }

        public SubtitleType GetSubtitleType(int FilterIndex)
        {
            // After the decrement, passing 2 gives SubViewer2 and 20 gives ViPlaySubtitleFile.
            // Passing 1, or anything outside 2 to 20, falls through to SubRip.
            FilterIndex--;

            if (FilterIndex == 1)
                return SubtitleType.SubViewer2;
            if (FilterIndex == 2)
                return SubtitleType.AQTitle;
            if (FilterIndex == 3)
                return SubtitleType.DKSSubtitleFormat;
            if (FilterIndex == 4)
                return SubtitleType.KaraokeLyricsLRC;
            if (FilterIndex == 5)
                return SubtitleType.KaraokeLyricsVKT;
            if (FilterIndex == 6)
                return SubtitleType.MacSUB;
            if (FilterIndex == 7)
                return SubtitleType.MicroDVD;
            if (FilterIndex == 8)
                return SubtitleType.MPlayer;
            if (FilterIndex == 9)
                return SubtitleType.MPlayer2;
            if (FilterIndex == 10)
                return SubtitleType.MPSub;
            if (FilterIndex == 11)
                return SubtitleType.Panimator;
            if (FilterIndex == 12)
                return SubtitleType.PhoenixJapanimationSociety;
            if (FilterIndex == 13)
                return SubtitleType.PowerDivX;
            if (FilterIndex == 14)
                return SubtitleType.Sofni;
            if (FilterIndex == 15)
                return SubtitleType.SubCreator1x;
            if (FilterIndex == 16)
                return SubtitleType.SubViewer1;
            if (FilterIndex == 17)
                return SubtitleType.SubStationAlpha;
            if (FilterIndex == 18)
                return SubtitleType.AdvancedSubStationAlpha;
            if (FilterIndex == 19)
                return SubtitleType.ViPlaySubtitleFile;
            return SubtitleType.SubRip;
        }

        public void Export(string FileName, int FilterIndex)
        {
            // UTF-8 is kept when the setting names none of the four cases or Settings.Get throws.
            Encoding EncodingF = Encoding.UTF8;

            try
            {
                string EncodingS = Settings.Get("OutputFileEncoding");

                switch (EncodingS)
                {
                    case "UTF-32":
                        EncodingF = Encoding.UTF32;
                        break;
                    case "UTF-8":
                        EncodingF = Encoding.UTF8;
                        break;
                    case "Unicode":
                        EncodingF = Encoding.Unicode;
                        break;
                    case "ASCII":
                        EncodingF = Encoding.ASCII;
                        break;
                }
            }
            catch
            {
            }

            var Saver = new SubtitleSaver();
            SubtitleType Type = GetSubtitleType(FilterIndex);
            var NewSubs = new SubtitleFactory().New();

            for (int i = 0; i < List.Count; i++)
            {
                Subtitle _Sub = List[i];
                // start and length are in milliseconds. For example, start 1000 with length 2500
                // becomes a span from 1 s to 3.5 s.
                var NewSub = new SubLib.Core.Domain.Subtitle(new SubtitleProperties(),
                                                 new TimeSpan(0, 0, 0, 0, _Sub.start),
                                                 new TimeSpan(0, 0, 0, 0, _Sub.start + _Sub.length));
                NewSub.Text = new SubtitleText(_Sub.Text);
                NewSubs.Collection.Add(NewSub);
            }
            // Timing mode and Unix newlines are fixed; only the encoding and format vary.
            Saver.Save(NewSubs, new FileProperties(FileName, EncodingF, Type, TimingMode.Frames, NewlineType.Unix),
                       SubtitleTextType.Text);
        }

        public void Clear()
        {
            List.Clear();
            // The server's copy is cleared too, so Load with offset 0 resets both sides.
            Client.ClearSubtitles();
        }

        public void CheckForErrors()
        {
            // Every subtitle's flag is recomputed on each call, comparing each pair, so the work
            // grows with the square of the count.
            foreach (Subtitle Sub in List)
            {
                bool hasError = false;

                // Any line of 40 or more characters flags the subtitle, and the overlap search
                // below is then skipped.
                foreach (string line in Sub.Text.Split('\n'))
                    if (line.Length >= 40)
                        hasError = true;

                if (!hasError)
                    foreach (Subtitle Sub2 in List)
                        if (Sub2 != Sub)
                            if (Sub2.start + Sub2.length >= Sub.start && Sub2.start <= Sub.start + Sub.length)
                            {
                                hasError = true;
                                break;
                            }

                if (hasError)
                    Sub.error = true;
                else
                    Sub.error = false;
            }
        }

        public void Add(string FileName)
        {
            // Finds the latest end time so the appended file follows it. If the last subtitle ends
            // at 12000, the new file's subtitle at 0 ms lands at 12500.
            int HighestTime = 0;
            foreach (Subtitle Sub in List)
                if (Sub.start + Sub.length > HighestTime)
                    HighestTime = Sub.start + Sub.length;

            Load(FileName, HighestTime + 500);
        }

        public void Load(string FileName)
        {
            // Offset 0 makes Load clear the current subtitles first.
            Load(FileName, 0);
        }

        public void Load(string FileName, int Offset)
        {
            // An offset of zero means a fresh load and replaces the list, here and on the server.
            // When the current list is empty, Add also passes 500, so nothing is cleared.
            if (Offset == 0)
                Clear();

            try
            {
                // Any failure while opening or converting shows the message box; subtitles already
                // added by then stay in List and have already been sent to Client.
                var Factory = new SubtitleFactory();
                SubLib.Core.Domain.Subtitles Subs = Factory.Open(FileName);

                foreach (SubLib.Core.Domain.Subtitle Sub in Subs.Collection)
                {
                    // SubLib ends each line with a newline, so the last is trimmed before the split.
                    string[] Text = Sub.Text.ToString().TrimEnd('\n').Split('\n');

                    for (int i = 0; i < Text.Length; i++)
                    {
                        var SplittedString = Text[i];
                        SplittedString = SplittedString.TrimStart();
                        // SubLib's text starts each line with its number, as "\t1. ": everything up to
                        // and including the first '.' is that number.
                        SplittedString = SplittedString.Remove(0, SplittedString.IndexOf('.') + 1);
                        // A line with no '.' gives IndexOf -1, so Remove takes nothing and the
                        // line is kept whole.
                        SplittedString = SplittedString.TrimStart();
                        Text[i] = SplittedString;
                    }

                    // Only the start is shifted by Offset; the duration is kept. The int casts
                    // drop fractions of a millisecond.
                    var NSub = new Subtitle(String.Join("\n", Text),
                                            (int) Sub.Times.Start.TotalMilliseconds + Offset,
                                            (int) Sub.Times.Duration.TotalMilliseconds);

                    List.Add(NSub);
                    // Each subtitle goes to the server one by one as it is added.
                    Client.AddSubtitle(NSub);
                }
            }
            catch
            {
                MessageBox.Show(
                    "An error occured while opening the subtitle file.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs even after a failed load, so flags match whatever the list now holds.
            CheckForErrors();
        }
    }
}
