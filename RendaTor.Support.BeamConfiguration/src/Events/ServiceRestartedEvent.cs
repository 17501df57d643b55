/*
 * Payload-free Prism event that is published once a service restart has finished.
 */
using Prism.Events;

namespace RendaTor.Support.BeamConfiguration.Events
{
    public class ServiceRestartedEvent : PubSubEvent {}
}
