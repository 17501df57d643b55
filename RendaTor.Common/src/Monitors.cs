/*
 * Lists each screen's bounds with a display scale. The scale comes once from the DPI of a desktop
 * Graphics, so every monitor gets the same value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RendaTor.Common
{
    public class Monitor
    {
        public Rectangle Rect { get; set; }

        /// <summary>
        /// Display scale in percent, 100 for 96 DPI.
        /// </summary>
        public int Scale { get; set; }
    }

    public static class Monitors
    {
        public static List<Monitor> All
        {
            get
            {
                using (var graphics = Graphics.FromHwnd(System.IntPtr.Zero))
                {
                    // At 144 DPI, 144*100/96 gives 150; any fraction is truncated by the int cast.
                    var scale = (int)(graphics.DpiX * 100 / 96);
                    return Screen.AllScreens.Select(s => new Monitor { Rect = s.Bounds, Scale = scale }).ToList();
                }
            }
        }
    }
}
