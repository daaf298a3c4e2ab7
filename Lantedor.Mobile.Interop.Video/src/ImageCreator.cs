/*
 * Draws a text string centred in white, bold, 12-pixel Arial on a black 24-bit RGB bitmap of the
 * requested size. The bitmap is returned undisposed, so the caller owns it and must dispose it.
 * Each drawing helper is disposed in the finally block. Each disposal is guarded by a null check
 * because an earlier constructor call may have thrown before that helper was created.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Lantedor.Mobile.Interop.Video
{
    static class ImageCreator
    {
        public static Image CreateBitmapImageForString(string text, int width, int height)
        {
            Graphics graphics = null;
            Font font = null;
            SolidBrush solidBrush = null;
            StringFormat stringFormat = null;

            try
            {
                Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                graphics = Graphics.FromImage(bmp);
                font = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);
                graphics.Clear(Color.Black);
                graphics.SmoothingMode = SmoothingMode.HighSpeed;


                // Centring on both axes inside the full-size rectangle places the text in the
                // middle of the image.
                stringFormat = new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center};
                solidBrush = new SolidBrush(Color.White);

                graphics.DrawString(text, font, solidBrush, new Rectangle(0, 0, width, height), stringFormat);
                return bmp;
            }
            finally
            {
                if (graphics != null)
                {
                    graphics.Dispose();
                }
                if (font != null)
                {
                    font.Dispose();
                }
                if (solidBrush != null)
                {
                    solidBrush.Dispose();
                }
                if (stringFormat != null)
                {
                    stringFormat.Dispose();
                }
            }
        }
    }
}
