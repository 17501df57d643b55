/*
 * Describes the host machine for tracking events: fixed type and OS strings, OS version, memory
 * and CPU from SystemInformation, and each monitor's size and pixel ratio from Monitors. Every
 * member is static except Screens, an instance property that maps each monitor into a Screen.
 */
using System.Linq;
using Newtonsoft.Json;
using RendaTor.Common;

namespace RendaTor.API
{
    [JsonObject("system")]
    public class SystemEventObject
    {
        [JsonProperty("type")]
        public static string Type => "desktop";

        [JsonProperty("os")]
        public static string Os => "Windows";

        [JsonProperty("os-version")]
        public static string OsVersion => SystemInformation.OsVersion;

        [JsonProperty("os-version-minor")]
        public static string OsVersionMinor => SystemInformation.OsVersionMinor;

        [JsonProperty("screen-count")]
        public static int ScreenCount => Monitors.All.Count;

        /// <summary>
        /// Rebuilt from Monitors.All on each read. Scale is divided by 100, so a monitor scale of
        /// 150 gives a pixel ratio of 1.5.
        /// </summary>
        [JsonProperty("screens")]
        public Screen[] Screens => Monitors.All.Select(m => new Screen
        {
            Width = m.Rect.Width,
            Height = m.Rect.Height,
            PixelRatio = m.Scale / 100.0f
        }).ToArray();

        [JsonProperty("ram")]
        public static ulong Ram => SystemInformation.PhysicalMemory;

        [JsonProperty("cpu")]
        public static string Cpu => SystemInformation.CpuInfoString;
    }

    public class Screen
    {
        [JsonProperty("width")]
        public int Width { get; set; }
        [JsonProperty("height")]
        public int Height { get; set; }
        [JsonProperty("pixelRatio")]
        public float PixelRatio { get; set; }
    }
}
