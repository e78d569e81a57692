// Stand-in for the device's imaging library (the COM interfaces of Windows CE's imaging
// API). There is no COM here: ImagingFactory decodes with System.Drawing and IImage draws
// onto a device context through Graphics.FromHdc. Only the members GameForm calls.
using System;
using System.Drawing;
using System.IO;

namespace Dog_Whistle
{
    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone
    }

    public interface IImage
    {
        void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);
    }

    public interface IImagingFactory
    {
        void CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image);
    }

    public class ImagingFactory : IImagingFactory
    {
        public void CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image)
        {
            using (MemoryStream stream = new MemoryStream(buffer, 0, (int)size))
            using (Image decoded = Image.FromStream(stream))
            {
                image = new DecodedImage(new Bitmap(decoded));
            }
        }

        class DecodedImage : IImage
        {
            Bitmap mBitmap;

            public DecodedImage(Bitmap bitmap)
            {
                mBitmap = bitmap;
            }

            public void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect)
            {
                using (Graphics g = Graphics.FromHdc(hdc))
                {
                    g.DrawImage(mBitmap, dstRect);
                }
            }
        }
    }
}
