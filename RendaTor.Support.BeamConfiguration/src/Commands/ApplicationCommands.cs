/*
 * Holds one shared Prism CompositeCommand; executing it runs every child command registered with
 * it.
 */
using Prism.Commands;

namespace RendaTor.Support.BeamConfiguration.Commands
{
    public class ApplicationCommands : IApplicationCommands
    {
        public CompositeCommand SaveAllCommand { get; } = new CompositeCommand();
    }
}
