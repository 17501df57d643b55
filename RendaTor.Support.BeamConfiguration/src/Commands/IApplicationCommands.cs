/*
 * Declares access to a single Prism composite command for saving everything at once.
 */
using Prism.Commands;

namespace RendaTor.Support.BeamConfiguration.Commands
{
    public interface IApplicationCommands
    {
        CompositeCommand SaveAllCommand { get; }
    }
}
