using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace GalsaRio.CustomerFiles
{
    public class ImageBytesCompression
    {
        /// <summary>
        /// Input must be image bytes GDI+ can decode, or FromStream throws.
        /// </summary>
        public static byte[] BitmapBytesToJpegBytes(byte[] bitmapBytes)
        {
            var ms = new MemoryStream(bitmapBytes);
            // GDI+ may read from the source stream for the image's whole lifetime, so the first
            // stream is not disposed here.
            var image = Image.FromStream(ms);

            // Get a codec that writes JPEGs.  This should guarantee a 24-bit bitmap with RGB color
            // values, each color is an 8-bit unsigned integer.
            var jpegCodec = ImageCodecInfo.GetImageEncoders().First(enc => enc.FormatID == ImageFormat.Jpeg.Guid);
            // The variable now points at a fresh output stream; the image still holds the original
            // one.
            ms = new MemoryStream();

            // Set the desired JPEG compression ratio, with a value of 100 meaning lossless compression
            // and a value of 1 meaning maximum compression.   We hard-code the value to 6 because we've
            // done testing and determined it offers a good compromise compression ratio (7 is a little
            // better but introduced noticeable compression artifacts).
            var quality = new EncoderParameters(1);
            var encoder = new EncoderParameter(Encoder.Quality, 6L);
            quality.Param[0] = encoder;

            // Clone it to a new Bitmap to guarantee we start with our 24-bit bitmap in a known format.
            var img2 = new Bitmap(image);

            // The copy is saved rather than the decoded image, so the encoder gets an in-memory
            // bitmap.
            img2.Save(ms, jpegCodec, quality);

            return ms.ToArray();
        }
    }
}
