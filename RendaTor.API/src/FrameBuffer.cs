using System.Collections.Generic;

namespace RendaTor.API
{
    public class Frame
    {
        public byte[] Image { get; set; }
        public long TimeStamp { get; set; }
    }

    /// <summary>
    /// The frames kept of the shared screen, the newest last; the oldest go beyond Capacity.
    /// </summary>
    public class FrameBuffer
    {
        public const int Capacity = 100;

        public static FrameBuffer Instance { get; } = new FrameBuffer();

        public List<Frame> Buffer { get; } = new List<Frame>();

        public void Add(Frame frame)
        {
            lock (Buffer)
            {
                Buffer.Add(frame);
                if (Buffer.Count > Capacity)
                    Buffer.RemoveAt(0);
            }
        }
    }
}
