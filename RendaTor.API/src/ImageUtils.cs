/*
 * Encodes images to bytes: any Image in a chosen format, and a captured frame's raw 32-bit pixels
 * as JPEG at a given quality. The JPEG path wraps the frame's own array in a Bitmap, so the array
 * stays pinned for the whole encode and is unpinned afterwards.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using RendaTor.WinAPI;

namespace RendaTor.ImageUtils
{
    public static class ImageExtensions
    {
        public static byte[] ToByteArray(this Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }

        public static byte[] ToJpegBytes(this ImageData data, long quality)
        {
            var handle = GCHandle.Alloc(data.BitmapBytes, GCHandleType.Pinned);
            try
            {
                // The stride is Width*4, which matches the 32bpp row-after-row layout of
                // BitmapBytes; a 1920x1080 frame therefore needs 8,294,400 bytes.
                using (var bitmap = new Bitmap(data.Rect.Width, data.Rect.Height, data.Rect.Width * 4, PixelFormat.Format32bppArgb, handle.AddrOfPinnedObject()))
                using (var stream = new MemoryStream())
                {
                    var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    var parameters = new EncoderParameters(1) { Param = { [0] = new EncoderParameter(Encoder.Quality, quality) } };
                    bitmap.Save(stream, encoder, parameters);
                    return stream.ToArray();
                }
            }
            finally
            {
                // The finally block runs after both using blocks have disposed the Bitmap, so the
                // pinned memory outlives every read of it.
                handle.Free();
            }
        }
    }
}
