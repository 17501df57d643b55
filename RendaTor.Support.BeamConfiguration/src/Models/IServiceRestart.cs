/*
 * Puts one parameterless Restart action behind an interface so callers need not know its
 * implementation.
 */
namespace RendaTor.Support.BeamConfiguration.Models
{
    public interface IServiceRestart
    {
        void Restart();
    }
}
