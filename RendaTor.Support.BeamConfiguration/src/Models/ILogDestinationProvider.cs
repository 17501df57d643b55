/*
 * Supplies a single read-only folder path, which the interface name ties to log output.
 */
namespace RendaTor.Support.BeamConfiguration.Models
{
    public interface ILogDestinationProvider
    {
        string FolderPath { get; }
    }
}
