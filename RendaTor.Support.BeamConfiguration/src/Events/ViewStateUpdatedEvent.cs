/*
 * Payload-free Prism event; when it fires, the main window rechecks whether Save can run.
 */
using Prism.Events;


namespace RendaTor.Support.BeamConfiguration.Events
{
    public class ViewStateUpdatedEvent : PubSubEvent {}
}
