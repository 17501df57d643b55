namespace RendaTor.WinAPI
{
    /// <summary>
    /// A screen rectangle given by its edges, as Win32 RECT.
    /// </summary>
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public int Width => right - left;
        public int Height => bottom - top;
    }

    /// <summary>
    /// One captured frame: raw pixels, row after row of Rect.Width pixels.
    /// </summary>
    public class ImageData
    {
        public RECT Rect { get; set; }
        public int BitsPerPixel { get; set; }
        public byte[] BitmapBytes { get; set; }
        public long TimeStamp { get; set; }
    }
}
