/*
 * Prism event raised with the BeamSettings instance after a save completes.
 */
using Prism.Events;
using RendaTor.Support.BeamConfiguration.Data;

namespace RendaTor.Support.BeamConfiguration.Events
{
    public class BeamSettingsSavedEvent : PubSubEvent<BeamSettings> {}
}
