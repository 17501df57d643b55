/*
 * Prism pub-sub event that carries a plain string payload to its subscribers.
 */
using System.Security;
using Prism.Events;

namespace RendaTor.Support.BeamConfiguration.Events
{
    public class SetFakePasswordEvent : PubSubEvent<string> {}
}
