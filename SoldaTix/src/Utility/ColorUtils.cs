using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SoldaTix.Utility
{
    public static class ColorUtils
    {
        /// <summary>
        ///     Converts a Windows Color Value to a Media Color Value
        /// </summary>
        public static Color ToMediaColor(this System.Drawing.Color color)
        {
            // Copies all four channels byte for byte, alpha included.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        ///     Converts a Windows Color Value to a SolidColorBrush Value
        /// </summary>
        public static SolidColorBrush ToSolidColorBrush(this System.Drawing.Color color)
        {
            return new SolidColorBrush(color.ToMediaColor());
        }

        /// <summary>
        ///     Converts an array of Bytes to a BitmapImage (which can be displayed in WPF)
        /// </summary>
        public static ImageSource BytesToImage(byte[] imgBytes)
        {
            if (imgBytes == null)
            {
                return null;
            }

            Stream imageStream = new MemoryStream(imgBytes);
            var result = new BitmapImage();
            try
            {
                result.BeginInit();
                result.StreamSource = imageStream;
                result.EndInit();
                result.Freeze(); // Needed for cross-thread operation!
            }
            catch (System.Exception ex)
            {
                // On a decode failure the error goes only to the console, and the uninitialised
                // BitmapImage is still returned rather than null.
                System.Console.WriteLine(ex);
            }
            return result;
        }

        /// <summary>
        ///     Converts an array of Bytes to a square, cropped image.
        /// </summary>
        public static ImageSource BytesToPreviewImage(byte[] imgBytes)
        {
            var fullImage = (BitmapImage)BytesToImage(imgBytes);
            if (fullImage == null)
            {
                return null;
            }
            // Centres the square horizontally and reuses the same offset for y, kept inside the
            // image; width 500 gives (500 - 328) / 2 = 86, a 328x328 crop at (86, 86). An image
            // under 328 pixels on a side gets a square the size of its shorter side. The stored
            // value reflects only the last preview built.
            var size = System.Math.Min(_croppedSize, System.Math.Min(fullImage.PixelWidth, fullImage.PixelHeight));
            _xyOffset = System.Math.Min((fullImage.PixelWidth - size) / 2, fullImage.PixelHeight - size);

            return new CroppedBitmap(fullImage, new Int32Rect(_xyOffset, _xyOffset, size, size));
        }

        /// <summary>
        ///     Returns the amount that the picture was cropped
        /// </summary>
        public static int GetXYOffset()
        {
            return _xyOffset;
        }

        /// <summary>
        /// Side length, in pixels, of the square preview.
        /// </summary>
        private static int _croppedSize = 328;
        private static int _xyOffset;
    }
}
