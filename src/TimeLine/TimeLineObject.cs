/*
 * Holds one timed item on a time line, with its text, start, length and state flags, and paints it
 * as a box. Location and Length use the same units as the Time passed to Draw, which decides
 * whether the item is current. Draw picks one fill by a fixed priority, lays the selection, resize
 * handles and error tint over it, and ends with a black border. It also stores the painted box in
 * ObjectRectangle.
 */
using System.Drawing;

namespace TimeLine
{
    public class TimeLineObject
    {
        #region Global fields

        public string Text = "";

        public int Location;
        public int Length;

        public bool Selected = false;
        public bool Long = false;
        public bool IsSet = false;
        public bool Error = false;
        public bool Locked = false;

        public int SavedLocation;

        #endregion Global fields
        #region Graphics

        /// <summary>
        /// Replaced on each Draw, so it holds the box from the last paint.
        /// </summary>
        public Rectangle ObjectRectangle = new Rectangle();
        public Brush ObjectColor = Brushes.LimeGreen;

        /// <summary>
        /// Width in pixels of the grab area drawn at each end of a selected box.
        /// </summary>
        public static int ResizePartWidth = 8;

        /// <summary>
        /// An alpha of 185 out of 255 leaves these fills partly see-through.
        /// </summary>
        SolidBrush current_brush = new SolidBrush(Color.FromArgb(185, 255, 0, 0));
        SolidBrush not_set_brush = new SolidBrush(Color.FromArgb(185, Color.YellowGreen.R, Color.YellowGreen.G, Color.YellowGreen.B));

        SolidBrush main_brush = new SolidBrush(Color.FromArgb(155, Color.Maroon.R, Color.Maroon.G, Color.Maroon.B));
        SolidBrush secondary_brush = new SolidBrush(Color.FromArgb(130, Color.Orange.R, Color.Orange.G, Color.Orange.B));
        SolidBrush locked_brush = new SolidBrush(Color.FromArgb(155, Color.Gray.R, Color.Gray.G, Color.Gray.B));
        SolidBrush selection_brush = new SolidBrush(Color.FromArgb(155, Color.LightBlue.R, Color.LightBlue.G, Color.LightBlue.B));
        SolidBrush error_brush = new SolidBrush(Color.FromArgb(155, Color.Yellow.R, Color.Yellow.G, Color.Yellow.B));

        #endregion Graphics



        public TimeLineObject(string Text, int Location, int Length)
        {
            this.Text = Text;
            this.Location = Location;
            this.Length = Length;
        }

        /// <summary>
        /// Draws two outlines, 1 and 2 pixels outside the box, with the inner one darker (alpha
        /// 140) and the outer one fainter (alpha 50). For a box at X 10 with width 30, they sit at
        /// X 9 with width 32 and at X 8 with width 34.
        /// </summary>
        void ShadowRectangle(Graphics grp, Rectangle orig)
        {
            for (int i = 1; i < 3; i++)
            {
                Rectangle rect = new Rectangle(orig.X - i, orig.Y - i, orig.Width + i * 2, orig.Height + i * 2);
                int alpha = 140;
                if (i == 2) alpha = 50;
                using (Pen pen = new Pen(Color.FromArgb(alpha, 0, 0, 0)))
                    grp.DrawRectangle(pen, rect);
            }
        }

        public void Draw(Graphics graphics, int X, int Y, int Height, int Width, int Offset, int Zoom, int Time)
        {
            // Width comes from the caller, while the height is fixed at 20 and the top sits 13
            // pixels below Y.
            ObjectRectangle = new Rectangle(X, Y + 13, Width, 20);

            // Being current beats every other state. Both ends are excluded, so with Location 100
            // and Length 50 a Time of 100 or 150 is not current but 120 is.
            if (Location < Time && Location + Length > Time)
            {
                graphics.FillRectangle(current_brush, ObjectRectangle);
                ShadowRectangle(graphics, ObjectRectangle);
            }
            else if (Locked)
            {
                // Otherwise Locked comes before not set, and only a set, unlocked item gets its
                // own ObjectColor.
                graphics.FillRectangle(locked_brush, ObjectRectangle);
                ShadowRectangle(graphics, ObjectRectangle);
            }
            else if (!IsSet)
            {
                graphics.FillRectangle(not_set_brush, ObjectRectangle);
                ShadowRectangle(graphics, ObjectRectangle);
            }
            else
            {
                graphics.FillRectangle(ObjectColor, ObjectRectangle);
                ShadowRectangle(graphics, ObjectRectangle);
            }

            if (Selected)
            {
                // Selection covers the state colour completely, then adds a ForestGreen handle
                // ResizePartWidth wide at each end, with a black line between each handle and the
                // middle.
                graphics.FillRectangle(Brushes.LightGreen, ObjectRectangle);
                graphics.DrawLine(Pens.Black, ObjectRectangle.X + ResizePartWidth, ObjectRectangle.Y, ObjectRectangle.X + ResizePartWidth, ObjectRectangle.Y + ObjectRectangle.Height);
                graphics.FillRectangle(Brushes.ForestGreen, new Rectangle(ObjectRectangle.X, ObjectRectangle.Y, ResizePartWidth, ObjectRectangle.Height));
                graphics.FillRectangle(Brushes.ForestGreen, new Rectangle(ObjectRectangle.X + ObjectRectangle.Width - ResizePartWidth, ObjectRectangle.Y, ResizePartWidth, ObjectRectangle.Height));
                graphics.DrawLine(Pens.Black, ObjectRectangle.X + ObjectRectangle.Width - ResizePartWidth, ObjectRectangle.Y, ObjectRectangle.X + ObjectRectangle.Width - ResizePartWidth, ObjectRectangle.Y + ObjectRectangle.Height);
            }

            if (Error)
            {
                // Drawn after the selection, so the translucent yellow tints even a selected box.
                graphics.FillRectangle(error_brush, ObjectRectangle);
            }

            // The border comes last, so it stays on top of every fill.
            graphics.DrawRectangle(Pens.Black, ObjectRectangle);
        }
    }
}
