using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using RendaTor.Common;

namespace RendaTor.WinAPI
{
    /// <summary>
    /// Captures the primary screen while sharing runs and queues the frames for sending. The
    /// queue holds only the newest frame, so it does not grow while nobody takes frames.
    /// </summary>
    public static class CaptureEngine
    {
        public static ConcurrentQueue<ImageData> SharingDataQueue { get; } = new ConcurrentQueue<ImageData>();

        private static readonly System.Timers.Timer CaptureTimer = new System.Timers.Timer(200);

        static CaptureEngine()
        {
            CaptureTimer.Elapsed += (sender, e) =>
            {
                var image = CaptureScreen();
                while (SharingDataQueue.TryDequeue(out _)) { }
                SharingDataQueue.Enqueue(image);
            };
        }

        public static void Start() => CaptureTimer.Start();

        public static void Stop()
        {
            CaptureTimer.Stop();
            while (SharingDataQueue.TryDequeue(out _)) { }
        }

        public static ImageData CaptureScreen()
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);

                var bits = bitmap.LockBits(new Rectangle(Point.Empty, bounds.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var bytes = new byte[bounds.Width * bounds.Height * 4];
                for (int row = 0; row < bounds.Height; row++)
                    Marshal.Copy(bits.Scan0 + row * bits.Stride, bytes, row * bounds.Width * 4, bounds.Width * 4);
                bitmap.UnlockBits(bits);

                return new ImageData
                {
                    Rect = new RECT { left = bounds.Left, top = bounds.Top, right = bounds.Right, bottom = bounds.Bottom },
                    BitsPerPixel = 32,
                    BitmapBytes = bytes,
                    TimeStamp = Utils.GetTimeStamp()
                };
            }
        }

        /// <summary>
        /// The cursor's position in screen pixels, or null when it is outside the rectangle. No
        /// icon image is taken.
        /// </summary>
        public static CursorData GetCursorData(Rectangle rect)
        {
            var position = Cursor.Position;
            if (!rect.Contains(position))
                return null;
            return new CursorData { PositionX = position.X, PositionY = position.Y };
        }
    }
}
