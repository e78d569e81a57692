using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
    /// <summary>
    /// A button drawn from two images: UpImage, and DownImage while it is held down. Click is
    /// raised when it is pressed and released on it.
    /// </summary>
    public class ImageButton : Control
    {
        private bool mPressed = false;

        public Bitmap UpImage { get; set; }
        public Bitmap DownImage { get; set; }

        public ImageButton()
        {
            // Click is raised from OnMouseUp below, only for a press that began on the button.
            SetStyle(ControlStyles.StandardClick, false);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mPressed = true;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            bool click = mPressed && ClientRectangle.Contains(e.Location);
            mPressed = false;
            Invalidate();
            if (click)
            {
                OnClick(EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Bitmap image = mPressed ? DownImage : UpImage;
            if (image != null)
            {
                e.Graphics.DrawImage(image, 0, 0);
            }
        }
    }
}
