namespace RendaTor.Common
{
    /// <summary>
    /// Cursor position in screen pixels and its icon image, when one was taken.
    /// </summary>
    public class CursorData
    {
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public byte[] IconData { get; set; }
    }
}
