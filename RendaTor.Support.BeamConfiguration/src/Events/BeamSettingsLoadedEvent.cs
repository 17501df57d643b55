/*
 * Prism event that carries the freshly loaded BeamSettings to subscribers.
 */
using Prism.Events;
using RendaTor.Support.BeamConfiguration.Data;

namespace RendaTor.Support.BeamConfiguration.Events
{
    public class BeamSettingsLoadedEvent : PubSubEvent<BeamSettings> {}
}
