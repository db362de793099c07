/*
 * Drives the timeline control and the main form without showing a window and checks the edits they
 * make to the shared subtitle list. MouseTimeLine paints into an off-screen bitmap and calls the
 * protected mouse handlers directly, pumping messages between press and release so timers can run.
 * The tests add a subtitle with a right drag, then select, move, edit and delete one with a left
 * click. A last test builds a waveform from a clip generated by ffmpeg.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TimeLine;
using Xunit;

namespace Evrilix.Tests
{
    /// <summary>
    /// Raises the mouse events and the paint that the timeline gets from Windows Forms.
    /// </summary>
    class MouseTimeLine : TimeLineControl
    {
        /// <summary>
        /// The editors are wired to EditorChanged so that changing the text box or a picker writes
        /// back to the selected subtitle, which the second test relies on.
        /// </summary>
        public MouseTimeLine()
        {
            Size = new Size(600, 150);
            TextBox = new RichTextBox();
            LocationPicker = new TimePicker();
            LengthPicker = new TimePicker();
            TextBox.TextChanged += EditorChanged;
            LocationPicker.picker.ValueChanged += EditorChanged;
            LengthPicker.picker.ValueChanged += EditorChanged;
        }

        public void Press(MouseButtons Button, int X, int Y)
        {
            // Paints once before the mouse events, so the subtitle blocks have been drawn at the
            // current size when the move and press are handled.
            using (var Picture = new Bitmap(Width, Height))
            using (var Graphics = System.Drawing.Graphics.FromImage(Picture))
                OnPaint(new PaintEventArgs(Graphics, ClientRectangle));
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, X, Y, 0));
            OnMouseDown(new MouseEventArgs(Button, 1, X, Y, 0));
        }

        /// <summary>
        /// Moves the mouse, lets the drag timer tick for a while, and releases the button.
        /// </summary>
        public void Release(MouseButtons Button, int X, int Y)
        {
            // The move carries the held button so it counts as a drag. Application.DoEvents runs
            // for 500 ms so pending timer messages, such as the drag timer's ticks, are processed
            // before the button is released.
            OnMouseMove(new MouseEventArgs(Button, 0, X, Y, 0));
            var Clock = Stopwatch.StartNew();
            while (Clock.ElapsedMilliseconds < 500)
                Application.DoEvents();
            OnMouseUp(new MouseEventArgs(Button, 1, X, Y, 0));
        }
    }

    public class TimeLineTests
    {
        [Fact]
        public void RightDragAddsASubtitle()
        {
            // The list is shared with other tests, so it is emptied first for Assert.Single to
            // hold.
            Subtitles.Primary.List.Clear();
            var TimeLine = new MouseTimeLine();

            TimeLine.Press(MouseButtons.Right, 200, 40);
            TimeLine.Release(MouseButtons.Right, 202, 40);

            Subtitle Added = Assert.Single(Subtitles.Primary.List);
            // At 25 ms a pixel, x 200 gives 5000 ms; the 2-pixel drag is only 50 ms, yet the
            // length must still reach the minimum.
            Assert.Equal(200 * 25, Added.start);
            Assert.True(Added.length >= Subtitle.MinimumSubtitleLength);
        }

        [Fact]
        public void ClickSelectsDragMovesEditorsWriteBackAndDeleteRemoves()
        {
            Subtitles.Primary.Load(SubtitlesTests.WriteTemp("in.srt", Encoding.UTF8.GetBytes(SubtitlesTests.Srt)));
            Subtitle First = Subtitles.Primary.List[0];
            var TimeLine = new MouseTimeLine();

            // The first block is drawn from x 40 to 140, 25 ms a pixel.
            TimeLine.Press(MouseButtons.Left, 90, 35);
            Assert.Equal("Hello there", TimeLine.TextBox.Text);
            Assert.Equal(1000, TimeLine.LocationPicker.Value);
            // Dragging 20 pixels left is 20 × 25 = 500 ms, moving the start from 1000 to 500.
            TimeLine.Release(MouseButtons.Left, 70, 35);
            Assert.Equal(500, First.start);

            TimeLine.TextBox.Text = "Changed";
            // Changing the length through the picker must leave the start unchanged.
            TimeLine.LengthPicker.Value = 3000;
            Assert.Equal("Changed", First.Text);
            Assert.Equal(3000, First.length);
            Assert.Equal(500, First.start);

            TimeLine.DeleteSelection();
            Assert.DoesNotContain(First, Subtitles.Primary.List);
            // Only the selected cue is removed, leaving the second cue from the file.
            Assert.Single(Subtitles.Primary.List);
        }

        [Fact]
        public void OpenedVideoGetsItsWaveform()
        {
            // The empty file only provides a fresh folder, and the clip name contains an equals
            // sign; the path is quoted on the ffmpeg command line.
            string Clip = Path.Combine(Path.GetDirectoryName(SubtitlesTests.WriteTemp("x", new byte[0])), "time=lapse.avi");
            // ffmpeg must be on the PATH; it writes a 2-second test picture with a sine tone.
            Process.Start("ffmpeg", "-v error -f lavfi -i testsrc=duration=2:size=64x48:rate=10 -f lavfi -i sine=duration=2 -shortest \"" + Clip + "\"").WaitForExit();
            Program.frm = new MainForm();
            WaveBuilder Builder = Program.frm.timeLine.WaveBuilder;
            // Under the test host, StartupPath is the test runner's folder: the paths point at the
            // program's own output folder, where the build links plugins/ffmpeg.exe.
            string Folder = AppDomain.CurrentDomain.BaseDirectory.Replace("/tests/Evrilix.Tests/", "/src/").TrimEnd('/');
            // The private paths are replaced through reflection so that extraction uses the
            // program's output folder.
            var Fields = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(WaveBuilder).GetField("FFMPEGPath", Fields).SetValue(Builder, Folder + @"\plugins\ffmpeg.exe");
            typeof(WaveBuilder).GetField("TempPath", Fields).SetValue(Builder, Folder + @"\TempSound.wav");

            Program.frm.vlcUserControl1.Open(Clip);
            // The same video is opened twice, the second time at half the sample rate over the
            // first one's temp file.
            for (int Quality = 5000; Quality >= 2500; Quality /= 2)
            {
                Builder.SoundQuality = Quality;
                // Reset before each pass so the wait loop does not end early on the previous
                // pass's 100.
                Program.frm.timeLine.BuildingPeaksPercentageDone = 0;
                Builder.ExtractWave(Clip);
                var Clock = Stopwatch.StartNew();
                while (Program.frm.timeLine.BuildingPeaksPercentageDone < 100 && Clock.ElapsedMilliseconds < 30000)
                    System.Threading.Thread.Sleep(50);
            }

            Assert.Equal(2, Program.frm.vlcUserControl1.Length);
            Assert.Equal(100, Program.frm.timeLine.BuildingPeaksPercentageDone);
            Assert.False(Program.frm.timeLine.BuildingPeaks);
            // With the final SoundQuality of 2500, 2 seconds of audio should give about 5000
            // peaks, checked within 4750 to 5250.
            Assert.InRange(Builder.Peaks.Length, 1.9 * Builder.SoundQuality, 2.1 * Builder.SoundQuality);
            Assert.True(Builder.MaxRatio > 0);
        }
    }
}
