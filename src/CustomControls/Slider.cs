/*
 * Turns a horizontal mouse position into an integer value and draws a bar with a thumb at it.
 * OnMouseDown sets mThumbDown and captures the mouse, OnMouseMove updates Value through ValueAt
 * only while that flag is set, and OnMouseUp clears it. OnPaint reads mValue and mThumbDown to
 * place and colour the thumb.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
    /// <summary>
    /// A horizontal bar with a thumb. Pressing on the bar or dragging the thumb sets Value
    /// between Minimum and Maximum; with AdjustToNearest it lands on the nearest Step.
    /// </summary>
    public class Slider : Control
    {
        private int mMinimum = 0;
        private int mMaximum = 100;
        private int mValue = 0;
        private bool mThumbDown = false;

        public event EventHandler ValueChanged;

        public bool AdjustToNearest { get; set; }
        public int Step { get; set; } = 1;
        public int ThumbSize { get; set; } = 20;
        public Color BarInnerColor { get; set; }
        public Color BarOuterColor { get; set; }
        public Color BarPenColor { get; set; }
        public Color ThumbUpColor { get; set; }
        public Color ThumbDownColor { get; set; }

        /// <summary>
        /// The parent's background; the slice under the slider's bounds is painted behind it.
        /// </summary>
        public Bitmap ParentBackground { get; set; }

        public Slider()
        {
            DoubleBuffered = true;
        }

        public int Minimum
        {
            get { return mMinimum; }
            set { mMinimum = value; Invalidate(); }
        }

        public int Maximum
        {
            get { return mMaximum; }
            set { mMaximum = value; Invalidate(); }
        }

        public int Value
        {
            get { return mValue; }
            set
            {
                // An unchanged value returns early, so a drag within one step raises no
                // ValueChanged.
                if (mValue == value)
                {
                    return;
                }
                mValue = value;
                Invalidate();
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        private int ValueAt(int x)
        {
            // The thumb's centre spans Width - ThumbSize pixels starting at x = ThumbSize / 2.
            // With Width 220, ThumbSize 20 and range 0..100, x = 110 gives 100 * 100 / 200 = 50.
            double value = mMinimum + (double)(x - ThumbSize / 2) * (mMaximum - mMinimum) / (Width - ThumbSize);
            if (AdjustToNearest)
            {
                // With Step 10, 53 becomes Math.Round(5.3) * 10 = 50 above Minimum.
                value = mMinimum + Math.Round((value - mMinimum) / Step) * Step;
            }
            // Presses past either end clamp to Minimum or Maximum.
            return (int)Math.Max(mMinimum, Math.Min(mMaximum, value));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mThumbDown = true;
            // Capture keeps moves and the release arriving while the drag goes outside the
            // control.
            Capture = true;
            Value = ValueAt(e.X);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mThumbDown)
            {
                Value = ValueAt(e.X);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            mThumbDown = false;
            Capture = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (ParentBackground != null)
            {
                // Bounds is in parent coordinates, so this copies the part of the parent's
                // background lying under the slider.
                g.DrawImage(ParentBackground, ClientRectangle, Bounds, GraphicsUnit.Pixel);
            }

            // The bar is 8 pixels tall, centred, and inset half a thumb at each end.
            Rectangle bar = new Rectangle(ThumbSize / 2, Height / 2 - 4, Width - ThumbSize, 8);
            using (SolidBrush outer = new SolidBrush(BarOuterColor))
            using (SolidBrush inner = new SolidBrush(BarInnerColor))
            using (Pen pen = new Pen(BarPenColor))
            {
                g.FillRectangle(outer, bar);
                g.FillRectangle(inner, Rectangle.Inflate(bar, 0, -2));
                g.DrawRectangle(pen, bar);

                // This is the inverse of ValueAt: the left edge is 0 at Minimum and Width -
                // ThumbSize at Maximum. The - 1 sizes keep DrawRectangle's outline inside the
                // control.
                Rectangle thumb = new Rectangle((mValue - mMinimum) * (Width - ThumbSize) / (mMaximum - mMinimum), 0,
                    ThumbSize - 1, Height - 1);
                using (SolidBrush thumbBrush = new SolidBrush(mThumbDown ? ThumbDownColor : ThumbUpColor))
                {
                    g.FillRectangle(thumbBrush, thumb);
                }
                g.DrawRectangle(pen, thumb);
            }
        }
    }
}
