/*
 * Tests subtitle loading, appending, export, error flagging, time conversion, encoding detection
 * from byte order marks and command round-tripping. Most tests act on the shared static
 * Subtitles.Primary list and the static Settings store, which is why test parallelization is
 * turned off for the assembly. Each file the tests read or write sits in its own fresh temp folder
 * made by WriteTemp, which other test classes reuse.
 */
using System.IO;
using System.Text;
using Evrilix;
using Evrilix.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evrilix.Tests
{
    public class SubtitlesTests
    {
        /// <summary>
        /// Two SubRip cues: the first runs from 1000 to 3500 ms (length 2500), the second from 4000
        /// to 6000 ms with a two-line text.
        /// </summary>
        public const string Srt = "1\n00:00:01,000 --> 00:00:03,500\nHello there\n\n2\n00:00:04,000 --> 00:00:06,000\nWait. Second line\nwith two lines\n\n";

        /// <summary>
        /// Creates a new randomly named folder for every call, so callers can write sibling output
        /// files next to the returned path without clashing with other tests.
        /// </summary>
        public static string WriteTemp(string Name, byte[] Data)
        {
            string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Dir);
            string FileName = Path.Combine(Dir, Name);
            File.WriteAllBytes(FileName, Data);
            return FileName;
        }

        [Fact]
        public void LoadAddExportAndClear()
        {
            string FileName = WriteTemp("in.srt", Encoding.UTF8.GetBytes(Srt));
            // Load is expected to replace the list: the count is checked as exactly 2 here.
            Subtitles.Primary.Load(FileName);

            Assert.Equal(2, Subtitles.Primary.Count);
            Subtitle First = Subtitles.Primary.List[0];
            Assert.Equal("Hello there", First.Text);
            Assert.Equal(1000, First.start);
            Assert.Equal(2500, First.length);
            Assert.Equal("Wait. Second line\nwith two lines", Subtitles.Primary.List[1].Text);
            Assert.False(First.error);

            // Adding the same file again appends its cues after the current ones instead of
            // replacing them.
            Subtitles.Primary.Add(FileName);
            Assert.Equal(4, Subtitles.Primary.Count);
            // The appended first cue is expected at 7500 ms: the previous last end of 6000, plus
            // 500, plus the cue's own start of 1000.
            Assert.Equal(6000 + 500 + 1000, Subtitles.Primary.List[2].start);

            string Out = Path.Combine(Path.GetDirectoryName(FileName), "out");
            // Format 1 writes SubRip; the appended copy should come out as 00:00:07,500 to
            // 00:00:10,000, which is 7500 plus its length of 2500.
            Subtitles.Primary.Export(Out + ".srt", 1);
            string SubRip = File.ReadAllText(Out + ".srt");
            Assert.Contains("00:00:01,000 --> 00:00:03,500\nHello there\n", SubRip);
            Assert.Contains("00:00:07,500 --> 00:00:10,000\nHello there\n", SubRip);

            // Format 2 uses dotted centisecond times separated by a comma and writes line breaks
            // inside a cue as [br].
            Subtitles.Primary.Export(Out + ".sub", 2);
            Assert.Contains("00:00:04.00,00:00:06.00\nWait. Second line[br]with two lines", File.ReadAllText(Out + ".sub"));

            // Export reads the OutputFileEncoding setting, and the value is restored before
            // asserting so that a failed assertion cannot leave UTF-16 output on for other tests.
            Settings.Set("OutputFileEncoding", "Unicode");
            Subtitles.Primary.Export(Out + ".utf16.srt", 1);
            Settings.Set("OutputFileEncoding", "UTF-8");
            Assert.Contains("Hello there", File.ReadAllText(Out + ".utf16.srt", Encoding.Unicode));

            Subtitles.Primary.Clear();
            Assert.Equal(0, Subtitles.Primary.Count);
        }

        [Fact]
        public void CheckForErrorsFlagsLongLinesAndOverlaps()
        {
            var Subs = new Subtitles();
            var Long = new Subtitle("short\n" + new string('x', 40), 0, 1000);
            var Overlapping = new Subtitle("a", 5000, 2000);
            var Overlapped = new Subtitle("b", 6000, 2000);
            var Clean = new Subtitle("c", 10000, 1000);
            var CleanToo = new Subtitle("d", 11500, 1000);
            // Long has a 40-character second line; Overlapping ends at 7000, after Overlapped
            // starts at 6000; Clean ends at 11000, and CleanToo starts 500 ms later, so that gap
            // must not be flagged.
            Subs.List.AddRange(new[] { Long, Overlapping, Overlapped, Clean, CleanToo });

            Subs.CheckForErrors();

            Assert.True(Long.error);
            Assert.True(Overlapping.error);
            Assert.True(Overlapped.error);
            Assert.False(Clean.error);
            Assert.False(CleanToo.error);
        }

        [Fact]
        public void TimesParseAndFormat()
        {
            // 1 h (3600000) plus 2 min (120000) plus 3 s (3000) plus 400 ms gives 3723400.
            Assert.Equal(3723400, Subtitles.TimeFromString("01:02:03,400"));
            // 3725 s is 3600 + 120 + 5, so 1 h 2 min 5 s.
            Assert.Equal("01:02:05", Subtitles.SecondsToTime(3725));
        }

        [Fact]
        public void GetEncodingReadsByteOrderMarks()
        {
            // Each file starts with a different byte order mark. The two that begin with ff fe
            // differ only in the following bytes, so detection has to look past the first two
            // bytes before choosing UTF-16 or UTF-32; a file with no mark falls back to
            // Encoding.Default.
            Assert.Equal(Encoding.UTF8.CodePage, Subtitles.GetEncoding(WriteTemp("a", new byte[] { 0xef, 0xbb, 0xbf, 0x41, 0x41 })).CodePage);
            Assert.Equal(Encoding.BigEndianUnicode.CodePage, Subtitles.GetEncoding(WriteTemp("b", new byte[] { 0xfe, 0xff, 0, 0x41, 0 })).CodePage);
            Assert.Equal(12001, Subtitles.GetEncoding(WriteTemp("c", new byte[] { 0, 0, 0xfe, 0xff, 0 })).CodePage);
            Assert.Equal(Encoding.Unicode.CodePage, Subtitles.GetEncoding(WriteTemp("e", new byte[] { 0xff, 0xfe, 0x41, 0, 0 })).CodePage);
            Assert.Equal(Encoding.UTF32.CodePage, Subtitles.GetEncoding(WriteTemp("f", new byte[] { 0xff, 0xfe, 0, 0, 0x41 })).CodePage);
            Assert.Equal(Encoding.Default.CodePage, Subtitles.GetEncoding(WriteTemp("d", Encoding.ASCII.GetBytes("1\n00:"))).CodePage);
        }

        [Fact]
        public void CommandsRoundTripAndRejectUnknownActions()
        {
            // The parameters contain the pipe separator and a newline on purpose, so the round
            // trip only passes if Get encodes each part.
            var Parsed = new Command(Command.Get(Command.Actions.UpdateSubtitle, new[] { "a|b\nc", "1000" }));
            Assert.Equal(Command.Actions.UpdateSubtitle, Parsed.Action);
            Assert.Equal(new[] { "a|b\nc", "1000" }, Parsed.Parameters);

            // Action number 42 is expected to map to Unknown, and its parameters are dropped.
            var Unknown = new Command(Networking.Encoder.Encode("42") + "|" + Networking.Encoder.Encode("x"));
            Assert.Equal(Command.Actions.Unknown, Unknown.Action);
            Assert.Empty(Unknown.Parameters);
        }
    }
}
