using System.IO;
using RendaTor.Logging;

namespace RendaTor.Support.BeamConfiguration.Models
{
    /// <summary>
    /// Logs sit in a "Logs" subfolder of the application folder.
    /// </summary>
    public class LogDestinationProvider : ILogDestinationProvider
    {
        public LogDestinationProvider()
        {
            FolderPath = Path.Combine(LogSettings.ApplicationFolder, "Logs");
        }

        public string FolderPath { get; }
    }
}
