/*
 * A user control for picking a millisecond count with a numeric spinner, shown beneath it as
 * hours:minutes:seconds:milliseconds. Spinner edits and the Value setter both reformat the label
 * and re-centre it horizontally.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evrilix
{
	public class TimePicker : UserControl
	{
		private IContainer components;
		private Label label;
		public NumericUpDown picker;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.picker = new System.Windows.Forms.NumericUpDown();
			this.label = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.picker)).BeginInit();
			this.SuspendLayout();
			// picker
			this.picker.Location = new System.Drawing.Point(3, 3);
			this.picker.Maximum = new decimal(new int[] {
            2147438647,
            0,
            0,
            0});
			this.picker.Name = "picker";
			this.picker.Size = new System.Drawing.Size(120, 20);
			this.picker.TabIndex = 0;
			this.picker.ValueChanged += new System.EventHandler(this.picker_ValueChanged);
			// label
			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point(26, 26);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(70, 13);
			this.label.TabIndex = 1;
			this.label.Text = "00:00:00:000";
			// TimePicker
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label);
			this.Controls.Add(this.picker);
			this.Name = "TimePicker";
			this.Size = new System.Drawing.Size(127, 43);
			((System.ComponentModel.ISupportInitialize)(this.picker)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		public TimePicker()
		{
			InitializeComponent();
		}

		private void TimePicker_Load(object sender, EventArgs e)
		{

		}

		public int Value
		{
			get
			{
				return (int)picker.Value;
			}
			set
			{
				picker.Value = value;
				UpdateLabel();
			}
		}

		private String TimeToString(int time)
		{
			// Days are dropped and Hours wraps at 24, so 3723004 ms gives 1 h, 2 min, 3 s, 4 ms
			// and formats as "01:02:03:004".
			TimeSpan span = new TimeSpan(0, 0, 0, 0, time);

			String hours = span.Hours.ToString();
			if (hours.Length < 2) hours = "0" + hours;

			String minutes = span.Minutes.ToString();
			if (minutes.Length < 2) minutes = "0" + minutes;

			String seconds = span.Seconds.ToString();
			if (seconds.Length < 2) seconds = "0" + seconds;

			// Milliseconds are left-padded to three digits, so 4 becomes "004".
			String milliseconds = span.Milliseconds.ToString();
			while (milliseconds.Length < 3) milliseconds = "0" + milliseconds;

			return hours + ":" + minutes + ":" + seconds + ":" + milliseconds;
		}

		private void UpdateLabel()
		{
			label.Text = TimeToString((int)picker.Value);

			// This runs after the text is set because AutoSize updates the label width first. A
			// 127-wide control with a 70-wide label gives x = 63 - 35 = 28.
			label.Location = new Point(Size.Width / 2 - (label.Width / 2), label.Location.Y);
		}
		private void picker_ValueChanged(object sender, EventArgs e)
		{
			UpdateLabel();
		}
	}
}
