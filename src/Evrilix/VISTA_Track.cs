/*
 * A seek bar drawn by hand: a gray track with an 8-pixel thumb placed by Value over Maximum. A
 * click, or a drag with the left button, maps the mouse x across the width to a value from 0 to
 * Maximum. Setting Value to a new number repaints the bar and raises ValueChanged at once, while
 * setting the same number does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrilix
{
    /// <summary>
    /// The seek bar: Value and Maximum in seconds. A click or a drag sets Value.
    /// </summary>
    public class VISTA_Track : Control
    {
        private double _Value;
        public double Maximum = 0;

        public event EventHandler ValueChanged;

        public VISTA_Track()
        {
            DoubleBuffered = true;
        }

        public double Value
        {
            get { return _Value; }
            set
            {
                if (_Value == value)
                    return;
                _Value = value;
                Invalidate();
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int Middle = Height / 2;
            e.Graphics.FillRectangle(Brushes.Gray, 0, Middle - 2, Width, 4);
            // With no Maximum there is nothing to place the thumb against, so only the track is
            // drawn.
            if (Maximum > 0)
            {
                // Width less the thumb's 8 pixels keeps the thumb inside the control. For example,
                // Width 708, Value 30 and Maximum 120 put it at 0.25 × 700 = 175.
                int X = (int) (Math.Min(Value, Maximum) / Maximum * (Width - 8));
                e.Graphics.FillRectangle(Brushes.SteelBlue, X, 0, 8, Height);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Seek(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
                Seek(e.X);
        }

        private void Seek(int X)
        {
            // The x is clamped to the width first. For example, x 354 of 708 with Maximum 120
            // gives 60.
            Value = Math.Max(0, Math.Min(1, (double) X / Width)) * Maximum;
        }
    }
}
