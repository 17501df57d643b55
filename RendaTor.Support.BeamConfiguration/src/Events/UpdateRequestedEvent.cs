/*
 * Payload-free Prism event that asks subscribers to install an available update.
 */
using Prism.Events;

namespace RendaTor.Support.BeamConfiguration.Events
{
    public class UpdateRequestedEvent : PubSubEvent
    {
    }
}
