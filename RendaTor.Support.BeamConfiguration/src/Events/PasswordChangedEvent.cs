/*
 * Prism pub-sub event that carries a SecureString payload to its subscribers.
 */
using System.Security;
using Prism.Events;

namespace RendaTor.Support.BeamConfiguration.Events
{
    public class PasswordChangedEvent : PubSubEvent<SecureString> {}
}
