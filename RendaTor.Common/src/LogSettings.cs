using System;
using System.IO;

namespace RendaTor.Logging
{
    public static class LogSettings
    {
        /// <summary>
        /// The Beam program's folder for its data and logs.
        /// </summary>
        public static string ApplicationFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RendaTor", "Beam");
    }
}
