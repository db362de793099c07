/*
 * Draws a scrolling timeline of the primary subtitle list and lets the user select, move, resize
 * and create subtitles with the mouse. Paint works out a scroll offset from Time and the zoom,
 * then draws half-second ticks, a playback line, the background and the visible subtitles. The
 * OffsetX and milliseconds-per-pixel ratio it stores are what the mouse code uses to turn pixels
 * into milliseconds. MouseDown records start values and mode flags and starts a 50 ms timer,
 * MouseMove only stores the cursor, the timer applies the drag on each tick, and MouseUp commits
 * the result through Client and resets the flags. EditorChanged and UpdateSelectionData keep a
 * text box and two pickers in step with a single selected subtitle, and every change is followed
 * by CheckForErrors on Subtitles.Primary.
 */
namespace TimeLine
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using VLanControl;
    using System.Xml.Serialization;
    using Evrilix;
    using Evrilix.Networking;
    using System.Threading;

    partial class TimeLineControl: UserControl
    {
        public string startup_path = "";
        string project_path = "";
        public bool PreviousPaused = true;
        public bool PauseAfterNewSubtitle = false;
        public bool SavingTemporaryFile = false;
        public WaveBuilder WaveBuilder = new WaveBuilder();
        public bool BuildingPeaks = false;
        public int BuildingPeaksPercentageDone = 0;
        public string TemporaryFileName = "\\~TemporaryBackupFile.temp";
        /// <summary>
        /// Counts timer ticks during a drag. When it equals MouseDownTicksMax, the pickers are
        /// refreshed, edge scrolling runs and the count restarts at 0. With the 50 ms timer and a
        /// maximum of 5, this happens every sixth tick, about every 300 ms.
        /// </summary>
        public int MouseDownTicks = 0;
        public int MouseDownTicksMax = 5;
        /// <summary>
        /// Counts up to MouseDownNetworkingTicksMax and then stops; the periodic block in
        /// mouse_down_timer_Tick sets it back to 0.
        /// </summary>
        public int MouseDownNetworkingTicks = 0;
        public int MouseDownNetworkingTicksMax = 20;
        public bool startup_load = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        List<TimeLineObject> CurrentSelection = new List<TimeLineObject>();
        List<Label> DrawLabels = new List<Label>();
        bool SubtitleLineTooLong = false;
        bool VideoOpened = false;
        int TimeLineY;
       
        int FPS;
        bool OpenedProject = false;


        private System.Windows.Forms.Timer mouse_down_timer;
        int OffsetX = 0;
        int Y = 15;

        System.Drawing.SolidBrush current_brush = new SolidBrush(Color.FromArgb(185, Color.Red.R, 0, 0));
        System.Drawing.SolidBrush not_set_brush = new SolidBrush(Color.FromArgb(185, Color.YellowGreen.R, Color.YellowGreen.G, Color.YellowGreen.B));

        System.Drawing.SolidBrush main_brush = new SolidBrush(Color.FromArgb(155, Color.Maroon.R, Color.Maroon.G, Color.Maroon.B));
        System.Drawing.SolidBrush secondary_brush = new SolidBrush(Color.FromArgb(130, Color.Orange.R, Color.Orange.G, Color.Orange.B));
        System.Drawing.SolidBrush locked_brush = new SolidBrush(Color.FromArgb(155, Color.Gray.R, Color.Gray.G, Color.Gray.B));
        System.Drawing.SolidBrush selection_brush = new SolidBrush(Color.FromArgb(155, Color.LightBlue.R, Color.LightBlue.G, Color.LightBlue.B));
        System.Drawing.SolidBrush error_brush = new SolidBrush(Color.FromArgb(155, Color.Yellow.R, Color.Yellow.G, Color.Yellow.B));

        /// <summary>
        /// Pixels per second and per half second. SetZoom keeps these two, TimeToPixelsRatio and
        /// Zoom consistent with each other.
        /// </summary>
        int TimeLineSecondSize = 20;
        int TimeLineHalfSecondSize = 10;
        
        /// <summary>
        /// Milliseconds per pixel, from the integer division 1000 / pixels-per-second: 40 gives 25,
        /// while 30 gives 33, so pixel-to-time conversions are truncated.
        /// </summary>
        int TimeToPixelsRatio = 50;
        /// <summary>
        /// Location and length of the pressed subtitle when the button went down, or the cursor
        /// time and 10 ms for a rubber band. The timer measures each drag from these values, not
        /// from the previous tick.
        /// </summary>
        int MouseDownSubtitleStart = 0;
        int MouseDownSubtitleLength = 0;
        bool MouseDownVideoPaused = false;
        /// <summary>
        /// Last cursor position in control coordinates, written only by MouseMove and read by
        /// GetObject, CurrentMouseTime and the timer.
        /// </summary>
        System.Drawing.Point Mouse = new System.Drawing.Point();
        int MouseDownMouseX = 0;
        /// <summary>
        /// OffsetX at the moment a right click started a new subtitle, used to lengthen it by the
        /// distance the view has scrolled since then.
        /// </summary>
        int MouseDownOffset = 0;
        /// <summary>
        /// Scroll position in milliseconds (-OffsetX * TimeToPixelsRatio) at mouse down;
        /// subtracting it from the current value gives how far the view scrolled during the drag.
        /// </summary>
        int MouseDownMultiSelectionOffset = 0;
        bool ResizingRight = false;
        bool ResizingLeft = false;
        bool AddingNewSubtitle = false;
        System.Drawing.Rectangle SelectionRectangle = new System.Drawing.Rectangle();
        bool MultiSelecting = false;
        bool TimeLineIgnoreVideoPosition = false;

        System.DateTime MouseDownTime = new DateTime();
        /// <summary>
        /// Rubber-band range in milliseconds, kept in a Subtitle for its start and length fields;
        /// it is never added to Objects.
        /// </summary>
        Subtitle MultiSelection = new Subtitle("", 0, 0);

        int Zoom = 40;

        bool SecondarySubtitlesEnabled = true;
        string SecondarySubtitlesPath = "";

        /// <summary>
        /// The subtitle clicked to start a move; its saved location anchors the offset applied to
        /// the whole selection.
        /// </summary>
        TimeLineObject MainSelection;

        /// <summary>
        /// Set on every left press and cleared on release, so EditorChanged ignores picker events
        /// while the timer writes drag values into the pickers.
        /// </summary>
        bool PauseNumericUpDownUpdating = false;

        int SleepTimeInterval = 5;
        /// <summary>
        /// Stops a second MouseDown from restarting a drag until MouseUp clears it.
        /// </summary>
        bool IsMouseDown = false;
        bool IgnoreLastRightClick = false;

        int SubtitlesCurrentIndex;
        public bool SubtitlesChanged = false;

        /// <summary>
        /// The blocks are the subtitles of Subtitles.Primary.
        /// </summary>
        List<Subtitle> Objects
        {
            get { return Evrilix.Subtitles.Primary.List; }
        }
        /// <summary>
        /// Player whose pause state the mouse handlers read and toggle around a drag.
        /// </summary>
        public VlcUserControl vlcUserControl1 = new VlcUserControl();

        bool SubtitleViewerPanelVisible = false;

        /// <summary>
        /// Current size in MS of the interval while refreshing the timeline
        /// </summary>
        int SleepTimeIntervalCurrent = 0;
        /// <summary>
        /// Last time the timelines Time variable was updated
        /// </summary>
        int LastTime;

        /// <summary>
        /// The current time in milliseconds
        /// </summary>
        public int Time = 0;

        public TimeLineBackground Background;

        #region Public Properties

        public bool IgnoreVideoPosition = false;

        #endregion

        #region Controls

        public Evrilix.VISTA_Track ProgressTrack;
        public System.Windows.Forms.RichTextBox TextBox;
        public TimePicker LocationPicker;
        public TimePicker LengthPicker;

        #endregion

        /// <summary>
        /// The designer container owns mouse_down_timer, so disposing it also releases the timer
        /// before the base control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.mouse_down_timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(261, 121);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 10;
            this.label1.Text = "label1";
            this.label1.Visible = false;
            // 
            // mouse_down_timer
            // 
            this.mouse_down_timer.Interval = 50;
            this.mouse_down_timer.Tick += new System.EventHandler(this.mouse_down_timer_Tick);
            // 
            // TimeLineControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.Name = "TimeLineControl";
            this.Size = new System.Drawing.Size(516, 223);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TimeLineControl_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TimeLineControl_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TimeLineControl_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TimeLineControl_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

    public partial class TimeLineControl : UserControl
    {
        public TimeLineControl()
        {
            // Builds the designer controls first, then gives Background the same WaveBuilder whose
            // progress this control tracks, and sets the zoom to 40 pixels per second, which is 25
            // ms per pixel.
            InitializeComponent();
            this.Background = new TimeLineBackground();
            this.Background.WaveBuilder = this.WaveBuilder;
            this.WaveBuilder.OnProgressChanged += new ProgressChangedEventHandler(this.WaveBuilder_OnProgressChanged);
            this.SetZoom(40);
        }

        private void WaveBuilder_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The peaks are loaded before 100 is kept, so that a reader who sees 100 finds them.
            if (e.ProgressPercentage >= 100)
            {
                this.WaveBuilder.LoadWave();
            }
            this.BuildingPeaksPercentageDone = e.ProgressPercentage;
            // BuildingPeaks stays true for every report below 100 and turns false only at
            // completion.
            this.BuildingPeaks = e.ProgressPercentage < 100;
        }

        /// <summary>
        /// Writes a change in the text box or in a picker back to the single selected subtitle.
        /// The pickers are not read while a drag sets them.
        /// </summary>
        public void EditorChanged(object sender, EventArgs e)
        {
            // With zero or several subtitles selected, nothing is written back.
            if (this.CurrentSelection.Count != 1)
            {
                return;
            }
            Subtitle sub = (Subtitle)this.CurrentSelection[0];
            bool changed = false;
            // The else-if chain writes at most one field per event, and each branch runs only when
            // the value differs, so writing a subtitle's own values into an editor, as
            // UpdateSelectionData does, changes nothing. Editing the text also sets IsSet, which a
            // subtitle created by right click starts without.
            if (sender == this.TextBox && this.TextBox.Text != sub.Text)
            {
                sub.Text = this.TextBox.Text;
                sub.IsSet = true;
                changed = true;
            }
            else if (!this.PauseNumericUpDownUpdating && sender == this.LocationPicker.picker && this.LocationPicker.Value != sub.Location)
            {
                sub.Location = this.LocationPicker.Value;
                changed = true;
            }
            else if (!this.PauseNumericUpDownUpdating && sender == this.LengthPicker.picker && this.LengthPicker.Value != sub.Length)
            {
                sub.Length = this.LengthPicker.Value;
                changed = true;
            }
            // Only a real change is checked for errors, sent to the client and repainted.
            if (changed)
            {
                Evrilix.Subtitles.Primary.CheckForErrors();
                Client.UpdateSubtitle(sub);
                this.Refresh();
            }
        }

        /// <summary>
        /// Removes the selected subtitles from Subtitles.Primary.
        /// </summary>
        public void DeleteSelection()
        {
            // CurrentSelection is a separate list from Objects, so removing from Objects inside
            // this loop does not disturb the iteration; each removal is also sent to the client.
            foreach (Subtitle sub in this.CurrentSelection)
            {
                this.Objects.Remove(sub);
                Client.DeleteSubtitle(sub);
            }
            // Clearing after the loop also resets the Selected flag on the remaining subtitles.
            this.ClearSelection();
            Evrilix.Subtitles.Primary.CheckForErrors();
            this.Refresh();
        }

        private void ShadowRectangle(System.Drawing.Graphics grp, System.Drawing.Rectangle orig)
        {
            // Draws three outlines, each one pixel further out than the last: the inner two at
            // alpha 140 and the outermost at 50, which gives a fading edge around orig.
            for (int i = 0; i < 3; i++)
            {
                System.Drawing.Rectangle rc = new System.Drawing.Rectangle(orig.X - i, orig.Y - i, orig.Width + i * 2, orig.Height + i * 2);
                int intensity = 140;
                if (i == 2)
                {
                    intensity = 50;
                }
                using (Pen pen = new Pen(Color.FromArgb(intensity, 0, 0, 0)))
                    grp.DrawRectangle(pen, rc);
            }
        }

        TimeLineObject GetObject(bool IgnoreLocked)
        {
            // A 1x1 rectangle at the cursor is tested against each subtitle's ObjectRectangle, and
            // the first match in list order wins.
            Rectangle mouse_rect = new Rectangle(Mouse.X, Mouse.Y, 1, 1);
            foreach (TimeLineObject obj in Objects)
            {
                // Zero-width rectangles cannot be hit, and neither can locked subtitles unless
                // IgnoreLocked is true.
                if (obj.ObjectRectangle.Width > 0 && (!obj.Locked || IgnoreLocked))
                {
                    // Strips ResizePartWidth wide at the right and left ends of the subtitle act
                    // as resize handles.
                    Rectangle small_rect = new Rectangle(obj.ObjectRectangle.X + obj.ObjectRectangle.Width - TimeLineObject.ResizePartWidth, obj.ObjectRectangle.Y, TimeLineObject.ResizePartWidth, obj.ObjectRectangle.Height);
                    Rectangle small_rect_start = new Rectangle(obj.ObjectRectangle.X, obj.ObjectRectangle.Y, TimeLineObject.ResizePartWidth, obj.ObjectRectangle.Height);
                    if (mouse_rect.IntersectsWith(obj.ObjectRectangle))
                    {
                        // Holding Shift alone turns the handles off, so the subtitle can be
                        // grabbed by its edge and moved. These flags are only ever set here and
                        // cleared in MouseUp. On a subtitle narrower than two handles both flags
                        // can become true, and the timer then tests ResizingLeft first.
                        if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift)
                        {
                            if (mouse_rect.IntersectsWith(small_rect))
                            {
                                this.ResizingRight = true;
                            }
                            if (mouse_rect.IntersectsWith(small_rect_start))
                            {
                                this.ResizingLeft = true;
                            }
                        }
                        return obj;
                    }
                }
            }
            // No hit returns null, which MouseDown treats as the start of a rubber-band selection.
            return null;
        }

        public void ClearSelection()
        {
            // The list and the per-subtitle Selected flags are kept separately, so both are reset.
            this.CurrentSelection.Clear();
            foreach (TimeLineObject obj in Objects)
            {
                obj.Selected = false;
            }
        }

        public void UpdateSelectionData()
        {
            // Fills the editors only for a single selection, and skips any editor that is null.
            if (CurrentSelection.Count == 1)
            {
                if (this.TextBox != null)
                {
                    this.TextBox.Text = this.CurrentSelection[0].Text;
                }
                if (this.LocationPicker != null)
                {
                    this.LocationPicker.Value = this.CurrentSelection[0].Location;
                }
                if (this.LengthPicker != null)
                {
                    this.LengthPicker.Value = this.CurrentSelection[0].Length;
                }
            }
        }

        void SetZoom(int second_val)
        {
            // Example: SetZoom(40) gives 40 pixels per second, 20 per half second and 25 ms per
            // pixel.
            TimeLineSecondSize = second_val;
            TimeLineHalfSecondSize = second_val / 2;
            TimeToPixelsRatio = 1000 / second_val;
            Zoom = second_val;
        }

        bool Playing
        {
            get
            {
                return false;
            }
        }

        int CurrentMouseTime()
        {
            // Converts the cursor X to milliseconds: the scrolled-off part (-OffsetX pixels times
            // ms per pixel) plus the cursor's own distance from the left edge. With OffsetX -160,
            // zoom 40, ratio 25 and Mouse.X 100, this is 4000 + 2500 = 6500 ms.
            return -OffsetX * TimeToPixelsRatio + (int)(((double)Mouse.X / TimeLineSecondSize) * 1000);
        }

        private void TimeLineControl_Paint(object sender, PaintEventArgs e)
        {
            System.Drawing.Graphics grp = e.Graphics;
            // total is the number of half-second steps that fit the width, so total / 4 is the
            // number of seconds in half the width.
            int total = this.Width / TimeLineHalfSecondSize;
            int pos_x = 0;
            // Until Time passes that half-width point, the view stays at 0. After that it scrolls
            // so the current time sits total / 2 half-steps from the left. Example: width 516 at
            // zoom 40 gives total 25, so scrolling starts at 6 s; at Time 10000, 400 - 12 * 20 =
            // 160, and pos_x becomes -160.
            if (total / 4 <= Time / 1000)
            {
                pos_x -= (Time / TimeToPixelsRatio) - ((total / 2) * TimeLineHalfSecondSize);
            }
            // OffsetX is recomputed on every paint and read by the mouse handlers and the timer,
            // so a drag always uses the scroll from the last repaint.
            this.OffsetX = pos_x;
            double time_secs = 0;
            int count = 0;
            // Walks half-second steps from a start that may be negative and draws only the ticks
            // on screen. Every tenth step (5 s) gets a time label and a full-height line, other
            // even steps (whole seconds) get a 15-pixel tick, and half seconds get an 8-pixel
            // tick.
            while (pos_x < this.Width)
            {
                if (pos_x > -1)
                {
                    int line_hei = 8;
                    if (count % 10 == 0)
                    {
                        grp.DrawString(Subtitles.SecondsToTime(time_secs), label1.Font, Brushes.Black, new PointF(pos_x + 4, Y - 15));
                        line_hei = this.Height;
                        grp.DrawLine(Pens.LightGray, new Point(pos_x, Y - 15), new Point(pos_x, Y));
                    }
                    else if (count % 2 == 0)
                    {
                        line_hei = 15;
                    }
                    grp.DrawLine(Pens.Black, new Point(pos_x, Y), new Point(pos_x, Y + line_hei));
                    grp.DrawLine(Pens.LightGray, new Point(pos_x, Y + line_hei), new Point(pos_x, Y + this.Height));
                }
                // time_secs advances on every step, including off-screen ones, so the labels stay
                // aligned with the scroll.
                time_secs += 0.5;
                pos_x += TimeLineHalfSecondSize;
                count++;
            }

            //draw position
            if (total / 4 > Time / 1000)
            {
                // Before scrolling starts, the playback line follows Time. After that it stays at
                // total / 4 seconds, the same point the scroll keeps the current time at (240 px
                // in the example above).
                pos_x = (Time / TimeToPixelsRatio);
            }
            else
            {
                pos_x = (total / 4) * TimeLineSecondSize;
            }

            //draw position line
            Pen p = new Pen(Color.FromArgb(100, Color.Green.R, Color.Green.G, Color.Green.B), 1);
            // A fully opaque line between two translucent ones forms the 3-pixel playback marker;
            // both pens are created for each paint and disposed below.
            Pen p2 = new Pen(Color.FromArgb(250, Color.Green.R, Color.Green.G, Color.Green.B), 1);
            grp.DrawLine(p, new Point(pos_x + 1, Y), new Point(pos_x + 1, Y + this.Height));
            grp.DrawLine(p2, new Point(pos_x + 2, Y), new Point(pos_x + 2, Y + this.Height));
            grp.DrawLine(p, new Point(pos_x + 3, Y), new Point(pos_x + 3, Y + this.Height));
            p.Dispose();
            p2.Dispose();

            if (Background != null)
            {
                // Background gets the same offset and zoom so that its drawing lines up with the
                // ticks and subtitles.
                Background.Draw(grp, 0, Y, this.Height, this.Width, OffsetX, Zoom);
            }

            // The client changes the subtitles on its own threads, under this lock.
            lock (Evrilix.Subtitles.Primary)
            foreach (TimeLineObject obj in Objects)
            {
                // Location and length in milliseconds become pixels through the same ratio, and
                // subtitles wholly outside the width are skipped.
                int dr_pos = (obj.Location / TimeToPixelsRatio) + OffsetX;
                int dr_len = (obj.Length / TimeToPixelsRatio);
                if (dr_pos + dr_len > 0 && dr_pos < this.Width)
                {
                    obj.Draw(grp, dr_pos, Y, this.Height, dr_len, this.OffsetX, this.Zoom, this.Time);
                }
            }

            if (this.MultiSelecting)
            {
                // The rubber band is drawn only once it is wider than 2 pixels, and
                // SelectionRectangle keeps its last drawn bounds.
                int sel_ofs = (MultiSelection.start / TimeToPixelsRatio) + OffsetX;
                int sel_len = (MultiSelection.length / TimeToPixelsRatio);

                if (sel_len > 2)
                {
                    this.SelectionRectangle = new Rectangle(sel_ofs, this.TimeLineY + 3, sel_len, 67);
                    grp.FillRectangle(selection_brush, this.SelectionRectangle);
                    this.ShadowRectangle(grp, this.SelectionRectangle);
                }
            }
        }

        private void TimeLineControl_MouseDown(object sender, MouseEventArgs e)
        {
            // IsMouseDown stays set until MouseUp, even if an exception is caught and shown in the
            // message box below.
            if (IsMouseDown == false)
            {
                IsMouseDown = true;
                try
                {
                    MouseDownTime = System.DateTime.Now;
                    if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        // GetObject may set ResizingLeft or ResizingRight as a side effect, and
                        // the tests below depend on those flags.
                        TimeLineObject found_obj = this.GetObject(false);
                        bool result = false;
                        // Pressing a subtitle that is already part of a multiple selection, away
                        // from its handles, keeps the whole selection for a group move. Any other
                        // hit replaces the selection with that one subtitle. Either way, result is
                        // true exactly when something was hit.
                        if (found_obj != null && this.CurrentSelection.Contains(found_obj) && this.CurrentSelection.Count > 1 && this.ResizingLeft == false && this.ResizingRight == false)
                        {
                            result = true; found_obj.SavedLocation = found_obj.Location;
                        }
                        else if (found_obj != null)
                        {
                            this.ClearSelection();
                            this.CurrentSelection.Add(found_obj);
                            found_obj.Selected = true;
                            this.UpdateSelectionData();
                            found_obj.SavedLocation = found_obj.Location;
                            result = true;
                        }

                        this.SubtitlesChanged = true;
                        if (result && found_obj != null)
                        {
                            // The video is paused for the drag. Whether it was already paused is
                            // remembered, so MouseUp resumes it only if it had been playing.
                            MouseDownVideoPaused = vlcUserControl1.IsPaused;
                            if (MouseDownVideoPaused == false)
                            {
                                vlcUserControl1.TogglePause();
                            }
                            // Every selected subtitle's start is saved, because the timer places
                            // each one at its saved location plus one shared offset.
                            foreach (var obj in this.CurrentSelection)
                            {
                                obj.SavedLocation = obj.Location;
                            }
                            this.MouseDownSubtitleStart = found_obj.Location;
                            this.MouseDownSubtitleLength = found_obj.Length;
                            this.MainSelection = found_obj;
                            // Records the scroll position in milliseconds and the cursor X; the
                            // timer measures scroll and mouse travel from these.
                            this.MouseDownMultiSelectionOffset = (-(this.OffsetX * this.TimeToPixelsRatio));
                            this.MouseDownMouseX = Mouse.X;
                            mouse_down_timer.Enabled = true;
                            TimeLineIgnoreVideoPosition = true;
                        }
                        else
                        {
                            // Empty space starts a rubber band at the cursor time with a 10 ms
                            // length, and clears the editors since nothing is selected.
                            TimeLineIgnoreVideoPosition = true;
                            this.ClearSelection();
                            this.MouseDownMouseX = Mouse.X;
                            mouse_down_timer.Enabled = true;
                            this.MouseDownMultiSelectionOffset = (-(this.OffsetX * this.TimeToPixelsRatio));
                            this.MouseDownSubtitleStart = CurrentMouseTime();
                            this.MouseDownSubtitleLength = 10;
                            this.MultiSelecting = true;
                            if (this.TextBox != null)
                            {
                                this.TextBox.Text = "";
                            }
                            if (this.LocationPicker != null)
                            {
                                this.LocationPicker.Value = 0;
                            }
                            if (this.LengthPicker != null)
                            {
                                this.LengthPicker.Value = 0;
                            }
                        }
                        this.PauseNumericUpDownUpdating = true;
                    }
                    else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        // A right click creates a subtitle only if no existing one covers the
                        // cursor time, with both ends counting as covered.
                        bool has_subs = false;
                        int mil = CurrentMouseTime();
                        foreach (TimeLineObject obj in this.Objects)
                        {
                            if (obj.Location <= mil && obj.Location + obj.Length >= mil)
                            {
                                has_subs = true;
                                break;
                            }
                        }
                        if (has_subs == false)
                        {
                            this.SubtitlesChanged = true;
                            // The new subtitle starts at the cursor with length 0 and IsSet false.
                            // While the button is held, the right-resize path of the timer grows
                            // it.
                            Subtitle new_tlo = new Subtitle("New subtitle", this.CurrentMouseTime(), 0);
                            new_tlo.IsSet = false;
                            new_tlo.Selected = true;
                            this.Objects.Add(new_tlo);
                            // MouseDownOffset lets the timer add the distance scrolled since this
                            // press to the new subtitle's length.
                            this.MouseDownOffset = this.OffsetX;
                            this.MouseDownSubtitleStart = new_tlo.Location;
                            this.MouseDownSubtitleLength = 0;
                            this.MouseDownMouseX = Mouse.X;
                            this.ResizingRight = true;
                            this.IgnoreLastRightClick = true;
                            this.AddingNewSubtitle = true;
                            // ClearSelection runs after the subtitle is added to Objects, so it
                            // also resets the Selected flag set above; MouseUp sets it again.
                            this.ClearSelection();
                            this.CurrentSelection.Add(new_tlo);
                            mouse_down_timer.Enabled = true;
                            this.Refresh();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        private void TimeLineControl_MouseUp(object sender, MouseEventArgs e)
        {
            // The guard is released on every button release, including ones the code below does
            // not process.
            IsMouseDown = false;
            try
            {
                // Only a left release, or the right release that ends adding a subtitle, commits
                // anything.
                if (e.Button == System.Windows.Forms.MouseButtons.Left || (AddingNewSubtitle && e.Button == System.Windows.Forms.MouseButtons.Right))
                {
                    // A new subtitle shorter than Subtitle.MinimumSubtitleLength, including one
                    // that was never dragged, is raised to that minimum.
                    if (this.AddingNewSubtitle && this.CurrentSelection[0].Length < Subtitle.MinimumSubtitleLength)
                    {
                        this.CurrentSelection[0].Length = Subtitle.MinimumSubtitleLength;
                    }
                    this.PauseNumericUpDownUpdating = false;
                    if (this.ResizingLeft || this.ResizingRight)
                    {
                        // After a resize, the hit rectangle of the first selected subtitle is
                        // rebuilt from its new time values at the current OffsetX, so GetObject
                        // matches the new size.
                        int x = this.CurrentSelection[0].Location / TimeToPixelsRatio + this.OffsetX;
                        int x2 = this.CurrentSelection[0].Length/ TimeToPixelsRatio;
                        Rectangle r = new Rectangle(x, this.TimeLineY + 45, x2 + 1, 21);
                        this.CurrentSelection[0].ObjectRectangle = r;
                    }
                    // A rubber band wider than 2 pixels selects every unlocked subtitle that
                    // touches its range, boundaries included. A narrower one leaves the selection
                    // empty, as MouseDown already cleared it.
                    if (this.MultiSelecting && MultiSelection.length / TimeToPixelsRatio > 2 && this.AddingNewSubtitle == false)
                    {
                        this.ClearSelection();
                        foreach (TimeLineObject obj in this.Objects)
                        {
                            if (!obj.Locked && obj.Location + obj.Length >= this.MultiSelection.start && this.MultiSelection.start + this.MultiSelection.length >= obj.Location)
                            {
                                this.CurrentSelection.Add(obj);
                                obj.Selected = true;
                            }
                        }
                    }
                    if (this.AddingNewSubtitle)
                    {
                        // With PauseAfterNewSubtitle set, the video is paused once the new
                        // subtitle is finished; the subtitle is then sent to the client with
                        // AddSubtitle.
                        if (this.PauseAfterNewSubtitle && this.vlcUserControl1.IsPaused == false)
                        {
                            this.vlcUserControl1.TogglePause();
                        }
                        if (this.CurrentSelection.Count > 0)
                        {
                            this.CurrentSelection[0].Selected = true;
                            Client.AddSubtitle((Subtitle)this.CurrentSelection[0]);
                        }
                    }
                    else
                    {
                        // The video is resumed only after a drag on a selection, and only if it
                        // was playing at mouse down. The moved or resized values are then sent to
                        // the client one subtitle at a time.
                        if (this.CurrentSelection.Count > 0 && this.MultiSelecting == false && this.MouseDownVideoPaused == false)
                        {
                            this.vlcUserControl1.TogglePause();
                        }
                        if (this.MultiSelecting == false)
                        {
                            foreach (Subtitle sub in this.CurrentSelection)
                            {
                                Client.UpdateSubtitleValues(sub);
                            }
                        }
                    }
                    // All drag flags are reset and the timer is stopped, so nothing carries over
                    // into the next press.
                    this.AddingNewSubtitle = false;
                    this.TimeLineIgnoreVideoPosition = false;
                    this.mouse_down_timer.Enabled = false;
                    this.ResizingLeft = false;
                    this.ResizingRight = false;
                    this.MultiSelecting = false;

                    Evrilix.Subtitles.Primary.CheckForErrors();

                    this.Refresh();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void TimeLineControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Only stores the cursor; all dragging happens in mouse_down_timer_Tick, which reads
            // this value every 50 ms.
            Mouse = new System.Drawing.Point(e.X, e.Y);
        }

        private void mouse_down_timer_Tick(object sender, EventArgs e)
        {
            // Any exception in a tick is caught and dropped, and the next tick starts again from
            // the same stored start values.
            try
            {
                if (this.ResizingLeft)
                {
                    // A left-handle resize keeps the end fixed. With dx = MouseDownMouseX -
                    // Mouse.X, the start moves by -dx * ratio and the length grows by the same
                    // amount. Moving 8 px left at 25 ms per pixel makes the start 200 ms earlier
                    // and the length 200 ms longer. A length not above the minimum leaves the
                    // subtitle unchanged.
                    int future_loc = this.MouseDownSubtitleStart - ((this.MouseDownMouseX - Mouse.X) * TimeToPixelsRatio);
                    int future_length = this.MouseDownSubtitleLength + ((this.MouseDownMouseX - Mouse.X) * TimeToPixelsRatio);
                    if (future_length > Subtitle.MinimumSubtitleLength)
                    {
                        this.CurrentSelection[0].Location = future_loc;
                        this.CurrentSelection[0].Length = future_length;
                    }

                    Evrilix.Subtitles.Primary.CheckForErrors();
                }
                else if (this.ResizingRight)
                {
                    // A right-handle resize changes only the length. While a new subtitle is being
                    // added, scrolling counts too: OffsetX dropping by 10 px at ratio 25 adds 250
                    // ms. New subtitles skip the minimum check here, and MouseUp enforces it
                    // instead.
                    int future_length = this.MouseDownSubtitleLength - ((this.MouseDownMouseX - Mouse.X) * TimeToPixelsRatio);
                    if (AddingNewSubtitle)
                    {
                        future_length += ((this.MouseDownOffset - this.OffsetX) * TimeToPixelsRatio);
                    }
                    if (future_length > Subtitle.MinimumSubtitleLength || AddingNewSubtitle)
                    {
                        this.CurrentSelection[0].Length = future_length;
                    }

                    Evrilix.Subtitles.Primary.CheckForErrors();
                }
                else if (this.MultiSelecting)
                {
                    // mul_ofs is the scroll in milliseconds since mouse down. A negative length
                    // means the drag went left of the start, so the range is flipped. Example: a
                    // start of 15000 dragged 20 px left at ratio 25 gives length 10 - 500 = -490,
                    // stored as start 14510 and length 490.
                    int mul_ofs = (-(this.OffsetX * this.TimeToPixelsRatio)) - this.MouseDownMultiSelectionOffset;
                    this.MultiSelection.start = this.MouseDownSubtitleStart;
                    this.MultiSelection.length = mul_ofs + this.MouseDownSubtitleLength - ((this.MouseDownMouseX - Mouse.X) * TimeToPixelsRatio);
                    if (this.MultiSelection.length < 0)
                    {
                        this.MultiSelection.start = this.MouseDownSubtitleStart + this.MultiSelection.length;
                        this.MultiSelection.length = -this.MultiSelection.length;
                    }
                }
                else
                {
                    int mul_ofs = (-(this.OffsetX * this.TimeToPixelsRatio)) - this.MouseDownMultiSelectionOffset;
                    // MainSelection.SavedLocation equals MouseDownSubtitleStart, so the offset
                    // comes down to scroll plus mouse travel. Every selected subtitle is placed at
                    // its own saved location plus this offset.
                    int offset_amount = mul_ofs + this.MainSelection.SavedLocation - this.MouseDownSubtitleStart - ((this.MouseDownMouseX - Mouse.X) * TimeToPixelsRatio);
                    foreach (TimeLineObject obj in this.CurrentSelection)
                    {                        
                        // old_loc is the position from the previous tick, used as the fallback
                        // when the new position still collides.
                        int old_loc = obj.Location;
                        obj.Location = obj.SavedLocation + offset_amount;
                        // First pass: if another subtitle's end lies strictly inside this one,
                        // this one is pushed to start 100 ms after that end.
                        foreach (TimeLineObject obj_c in this.Objects)
                        {
                            if (obj != obj_c)
                            {
                                if (obj_c.Location + obj_c.Length > obj.Location && obj_c.Location + obj_c.Length < obj.Location + obj.Length)
                                {
                                    obj.Location = obj_c.Location + obj_c.Length + 100;
                                }
                            }
                        }
                        // Second pass: if this subtitle's end lies strictly inside another, it is
                        // moved to end 100 ms before that one starts.
                        foreach (TimeLineObject obj_c in this.Objects)
                        {
                            if (obj != obj_c)
                            {
                                if (obj.Location + obj.Length > obj_c.Location && obj.Location + obj.Length < obj_c.Location + obj_c.Length)
                                {
                                    obj.Location = obj_c.Location - obj.Length - 100;
                                }
                            }
                        }
                        // Final check: if either end-inside overlap remains with any subtitle, the
                        // move is undone for this tick. Only end points are tested, and the other
                        // selected subtitles count as obstacles too.
                        foreach (TimeLineObject obj_c in this.Objects)
                        {
                            if (obj != obj_c)
                            {
                                if ((obj.Location + obj.Length > obj_c.Location && obj.Location + obj.Length < obj_c.Location + obj_c.Length) ||
                                    (obj_c.Location + obj_c.Length > obj.Location && obj_c.Location + obj_c.Length < obj.Location + obj.Length))
                                {
                                    obj.Location = old_loc;
                                }
                            }
                        }
                    }
                }
                // On every sixth tick the pickers show the first selected subtitle's values,
                // except during a rubber band.
                if (this.MouseDownTicks == this.MouseDownTicksMax)
                {
                    if (this.MultiSelecting == false)
                    {
                        if (this.LocationPicker != null)
                        {
                            this.LocationPicker.Value = this.CurrentSelection[0].Location;
                        }
                        if (this.LengthPicker != null)
                        {
                            this.LengthPicker.Value = this.CurrentSelection[0].Length;
                        }
                    }
                    // When moving or rubber-banding rather than resizing, holding the cursor
                    // within 50 px of an edge changes ProgressTrack by the depth into that margin
                    // divided by 7. For example, 35 px in gives a step of 5. The left side stops
                    // at 0.
                    if (this.ResizingRight == false && this.ResizingLeft == false)
                    {
                        if (this.ProgressTrack != null)
                        {
                            if (Mouse.X > this.Width - 50)
                            {
                                this.ProgressTrack.Value += Math.Max(0, (Mouse.X - this.Width + 50) / 7);
                            }
                            if (Mouse.X < 50)
                            {
                                int val = Math.Max(0, (50 - Mouse.X) / 7);
                                if (this.ProgressTrack.Value - val > 0)
                                {
                                    this.ProgressTrack.Value = this.ProgressTrack.Value - val;
                                }
                                else
                                {
                                    this.ProgressTrack.Value = 0;
                                }
                            }
                        }
                    }
                    this.MouseDownNetworkingTicks = 0; this.MouseDownTicks = 0;
                }
                else
                {
                    this.MouseDownTicks++;
                }
                if (this.MouseDownNetworkingTicks != this.MouseDownNetworkingTicksMax)
                {
                    this.MouseDownNetworkingTicks++;
                }
                // Repaints on every tick, which also recomputes OffsetX for the next tick.
                this.Refresh();
            }
            catch 
            {
            }
        }
    }
}
