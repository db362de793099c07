/*
 * The main window lays out a video player, a seek bar, a timeline with a text box and two time
 * pickers for the selected block, the networking panel and a status line. Its menus hand subtitle
 * files to Subtitles.Primary, the Delete command to the timeline, and video files to both the
 * player and the timeline's waveform builder. A 50 ms timer pulls the player's position into the
 * timeline and the seek bar. The SeekingFromPlayer flag keeps that update from going back to the
 * player as a seek. The chosen output encoding is saved in the settings and shown as a check mark.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TimeLine;
using VLanControl;

namespace Evrilix
{
    public class MainForm : Form
    {
        private IContainer components;
        private MenuStrip menu;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem openSubtitlesItem;
        private ToolStripMenuItem appendSubtitlesItem;
        private ToolStripMenuItem exportSubtitlesItem;
        private ToolStripMenuItem outputEncodingMenu;
        private ToolStripMenuItem clearSubtitlesItem;
        private ToolStripMenuItem editMenu;
        private ToolStripMenuItem deleteItem;
        private ToolStripMenuItem videoMenu;
        private ToolStripMenuItem openVideoItem;
        private ToolStripMenuItem playPauseItem;
        public VlcUserControl vlcUserControl1;
        public VISTA_Track seekBar;
        public TimeLineControl timeLine;
        public RichTextBox textBox;
        public TimePicker startPicker;
        public TimePicker lengthPicker;
        public NetworkingControls NetworkingControls;
        private StatusStrip status;
        private ToolStripStatusLabel statusLabel;
        private Timer timer;
        /// <summary>
        /// True only while timer_Tick writes seekBar.Value, so that seekBar_ValueChanged can tell
        /// the player's own progress apart from a seek by the user.
        /// </summary>
        private bool SeekingFromPlayer = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each encoding item carries its name as its Text, and that text is both the stored
        /// setting and what CheckOutputEncoding compares. The text box and both pickers report
        /// edits to timeLine.EditorChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menu = new System.Windows.Forms.MenuStrip();
            this.fileMenu = new System.Windows.Forms.ToolStripMenuItem("&File");
            this.openSubtitlesItem = new System.Windows.Forms.ToolStripMenuItem("&Open subtitles...", null, this.openSubtitlesItem_Click);
            this.appendSubtitlesItem = new System.Windows.Forms.ToolStripMenuItem("&Append subtitles...", null, this.appendSubtitlesItem_Click);
            this.exportSubtitlesItem = new System.Windows.Forms.ToolStripMenuItem("&Export subtitles...", null, this.exportSubtitlesItem_Click);
            this.outputEncodingMenu = new System.Windows.Forms.ToolStripMenuItem("Output &encoding");
            this.clearSubtitlesItem = new System.Windows.Forms.ToolStripMenuItem("&Clear subtitles", null, this.clearSubtitlesItem_Click);
            this.editMenu = new System.Windows.Forms.ToolStripMenuItem("&Edit");
            this.deleteItem = new System.Windows.Forms.ToolStripMenuItem("&Delete", null, this.deleteItem_Click);
            this.videoMenu = new System.Windows.Forms.ToolStripMenuItem("&Video");
            this.openVideoItem = new System.Windows.Forms.ToolStripMenuItem("&Open video...", null, this.openVideoItem_Click);
            this.playPauseItem = new System.Windows.Forms.ToolStripMenuItem("&Play/Pause", null, this.playPauseItem_Click);
            this.vlcUserControl1 = new VLanControl.VlcUserControl();
            this.seekBar = new Evrilix.VISTA_Track();
            this.timeLine = new TimeLine.TimeLineControl();
            this.textBox = new System.Windows.Forms.RichTextBox();
            this.startPicker = new Evrilix.TimePicker();
            this.lengthPicker = new Evrilix.TimePicker();
            this.NetworkingControls = new Evrilix.NetworkingControls();
            this.status = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // menu
            this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
            this.openSubtitlesItem, this.appendSubtitlesItem, this.exportSubtitlesItem, this.outputEncodingMenu, this.clearSubtitlesItem});
            foreach (string Encoding in new[] { "UTF-8", "UTF-32", "Unicode", "ASCII" })
                this.outputEncodingMenu.DropDownItems.Add(Encoding, null, this.outputEncodingItem_Click);
            this.deleteItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.editMenu.DropDownItems.Add(this.deleteItem);
            this.videoMenu.DropDownItems.AddRange(new ToolStripItem[] { this.openVideoItem, this.playPauseItem });
            this.menu.Items.AddRange(new ToolStripItem[] { this.fileMenu, this.editMenu, this.videoMenu });
            // vlcUserControl1
            this.vlcUserControl1.Location = new System.Drawing.Point(12, 30);
            this.vlcUserControl1.Size = new System.Drawing.Size(480, 270);
            // NetworkingControls
            this.NetworkingControls.Location = new System.Drawing.Point(500, 30);
            this.NetworkingControls.Size = new System.Drawing.Size(220, 270);
            // seekBar
            this.seekBar.Location = new System.Drawing.Point(12, 306);
            this.seekBar.Size = new System.Drawing.Size(708, 20);
            this.seekBar.ValueChanged += new System.EventHandler(this.seekBar_ValueChanged);
            // timeLine
            this.timeLine.Location = new System.Drawing.Point(12, 330);
            this.timeLine.Size = new System.Drawing.Size(708, 150);
            this.timeLine.vlcUserControl1 = this.vlcUserControl1;
            this.timeLine.ProgressTrack = this.seekBar;
            this.timeLine.TextBox = this.textBox;
            this.timeLine.LocationPicker = this.startPicker;
            this.timeLine.LengthPicker = this.lengthPicker;
            // textBox
            this.textBox.Location = new System.Drawing.Point(12, 486);
            this.textBox.Size = new System.Drawing.Size(440, 60);
            this.textBox.TextChanged += new System.EventHandler(this.timeLine.EditorChanged);
            // startPicker
            this.startPicker.Location = new System.Drawing.Point(460, 486);
            this.startPicker.picker.ValueChanged += new System.EventHandler(this.timeLine.EditorChanged);
            // lengthPicker
            this.lengthPicker.Location = new System.Drawing.Point(593, 486);
            this.lengthPicker.picker.ValueChanged += new System.EventHandler(this.timeLine.EditorChanged);
            // status
            this.status.Items.Add(this.statusLabel);
            // timer
            this.timer.Interval = 50;
            this.timer.Enabled = true;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // MainForm
            this.ClientSize = new System.Drawing.Size(760, 576);
            this.Controls.AddRange(new Control[] {
            this.vlcUserControl1, this.NetworkingControls, this.seekBar, this.timeLine, this.textBox, this.startPicker, this.lengthPicker, this.status, this.menu});
            this.MainMenuStrip = this.menu;
            this.Text = "Evrilix";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public MainForm()
        {
            InitializeComponent();
            // A stored value that matches none of the four item texts leaves every encoding item
            // unchecked.
            CheckOutputEncoding(Settings.Get("OutputFileEncoding"));
        }

        private void openSubtitlesItem_Click(object sender, EventArgs e)
        {
            string FileName = AskSubtitleFile();
            if (FileName != null)
                Subtitles.Primary.Load(FileName);
        }

        private void appendSubtitlesItem_Click(object sender, EventArgs e)
        {
            string FileName = AskSubtitleFile();
            if (FileName != null)
                Subtitles.Primary.Add(FileName);
        }

        private string AskSubtitleFile()
        {
            var Dialog = new OpenFileDialog();
            // If SupportedExtension held ".srt" and ".sub", the filter would read
            // "Subtitles|*.srt;*.sub|All files|*.*".
            Dialog.Filter = "Subtitles|*" + String.Join(";*", Subtitles.SupportedExtension) + "|All files|*.*";
            // Null on cancel, which both callers take as "do nothing".
            return Dialog.ShowDialog(this) == DialogResult.OK ? Dialog.FileName : null;
        }

        /// <summary>
        /// The filters stand in the order of Subtitles.GetSubtitleType, which reads FilterIndex.
        /// </summary>
        private void exportSubtitlesItem_Click(object sender, EventArgs e)
        {
            var Dialog = new SaveFileDialog();
            // FilterIndex is 1-based, so choosing MicroDVD, the eighth entry, passes 8. Several
            // entries share *.sub or *.mpl, so only the index tells the formats apart and not the
            // file's extension.
            Dialog.Filter = "SubRip|*.srt|SubViewer 2|*.sub|AQTitle|*.aqt|DKS|*.dks|Karaoke Lyrics LRC|*.lrc|" +
                            "Karaoke Lyrics VKT|*.vkt|MacSUB|*.scr|MicroDVD|*.sub|MPlayer|*.mpl|MPlayer 2|*.mpl|" +
                            "MPSub|*.sub|Panimator|*.pan|Phoenix Japanimation Society|*.pjs|PowerDivX|*.psb|" +
                            "Sofni|*.sub|SubCreator 1.x|*.txt|SubViewer 1|*.sub|SubStation Alpha|*.ssa|" +
                            "Advanced SubStation Alpha|*.ass|ViPlay|*.vsf";
            if (Dialog.ShowDialog(this) == DialogResult.OK)
                Subtitles.Primary.Export(Dialog.FileName, Dialog.FilterIndex);
        }

        private void outputEncodingItem_Click(object sender, EventArgs e)
        {
            // The clicked item's text is the encoding name itself, so it can be stored and
            // compared as it is.
            string Encoding = ((ToolStripItem) sender).Text;
            Settings.Set("OutputFileEncoding", Encoding);
            CheckOutputEncoding(Encoding);
        }

        private void CheckOutputEncoding(string Encoding)
        {
            // Works like a radio group: the item whose text equals Encoding is checked and all
            // others are cleared.
            foreach (ToolStripMenuItem Item in outputEncodingMenu.DropDownItems)
                Item.Checked = Item.Text == Encoding;
        }

        private void clearSubtitlesItem_Click(object sender, EventArgs e)
        {
            Subtitles.Primary.Clear();
        }

        private void deleteItem_Click(object sender, EventArgs e)
        {
            timeLine.DeleteSelection();
        }

        /// <summary>
        /// The Del key deletes subtitles only from the timeline; in the editors it edits the text.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning false keeps the Delete shortcut of deleteItem from firing, so the key goes
            // on to the focused text box or picker as an ordinary key.
            if (keyData == Keys.Delete && ActiveControl != timeLine)
                return false;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void openVideoItem_Click(object sender, EventArgs e)
        {
            var Dialog = new OpenFileDialog();
            if (Dialog.ShowDialog(this) != DialogResult.OK)
                return;
            vlcUserControl1.Open(Dialog.FileName);
            // Set before extraction starts so that timer_Tick shows the build percentage in the
            // status line.
            timeLine.BuildingPeaks = true;
            timeLine.WaveBuilder.ExtractWave(Dialog.FileName);
        }

        private void playPauseItem_Click(object sender, EventArgs e)
        {
            vlcUserControl1.TogglePause();
        }

        /// <summary>
        /// Follows the player: the timeline's time, the seek bar and the waveform's progress.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Position is in milliseconds, while the seek bar and Length are in seconds. For
            // example, 83500 ms puts the seek bar at 83.5.
            int Position = vlcUserControl1.Position;
            timeLine.Time = Position;
            seekBar.Maximum = vlcUserControl1.Length;
            // Value's setter raises ValueChanged at once, so the flag must already be up when it
            // runs and down again right after.
            SeekingFromPlayer = true;
            seekBar.Value = Position / 1000.0;
            SeekingFromPlayer = false;
            statusLabel.Text = timeLine.BuildingPeaks ? "Building the waveform: " + timeLine.BuildingPeaksPercentageDone + "%" : "";
            // Repaints the timeline on every tick so that its position line follows playback.
            timeLine.Invalidate();
        }

        private void seekBar_ValueChanged(object sender, EventArgs e)
        {
            // A seek by the user to 12.25 s sets the player to 12250 ms. Updates made by the timer
            // are skipped.
            if (!SeekingFromPlayer)
                vlcUserControl1.Position = (int) (seekBar.Value * 1000);
        }
    }
}
