/*
 * Implements IServiceRestart without touching any service: Restart blocks for two seconds and then
 * publishes ServiceRestartedEvent.
 */
using System.Threading.Tasks;
using Prism.Events;
using RendaTor.Support.BeamConfiguration.Events;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public class TestServiceRestart : IServiceRestart
    {
        private IEventAggregator EventAggregator { get; }

        public TestServiceRestart(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        public void Restart()
        {
            Task.Delay(2000).Wait();
            EventAggregator.GetEvent<ServiceRestartedEvent>().Publish();
        }
    }
}
