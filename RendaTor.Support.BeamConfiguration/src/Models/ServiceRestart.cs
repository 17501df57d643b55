/*
 * Restarts the Windows service named RendaTorRunService through ServiceController. The stop wait
 * and the start wait share one 30-second budget. A successful restart publishes
 * ServiceRestartedEvent, and any failure reaches the caller as a single wrapping exception.
 * Restart blocks the calling thread for as long as the waits take.
 */
using System;
using System.ServiceProcess;
using NLog;
using Prism.Events;
using RendaTor.Support.BeamConfiguration.Events;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public class ServiceRestart : IServiceRestart
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private IEventAggregator EventAggregator { get; }

        public ServiceRestart(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        public void Restart()
        {
            RestartService("RendaTorRunService", 30000);
        }

        /// <summary>
        /// Stops the service if it is running, then starts it, and counts both waits against
        /// timeoutMs.
        /// </summary>
        private void RestartService(string serviceName, int timeoutMs)
        {
            Log.Debug($"Restarting service \"{serviceName}\"");
            var service = new ServiceController(serviceName);
            try
            {
                var millisec1 = Environment.TickCount;
                var timeout = TimeSpan.FromMilliseconds(timeoutMs);

                Log.Debug($"Stopping service \"{serviceName}\"");
                // Stop is requested only when the service is running. In any other status, the
                // code goes straight to Start.
                if(service.Status == ServiceControllerStatus.Running)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    Log.Debug($"Service \"{serviceName}\" stopped");
                }

                // count the rest of the timeout
                var millisec2 = Environment.TickCount;
                // The stop time is subtracted from the budget. For example, with 30000 ms and a
                // stop that takes 12000 ms, the start wait gets 18000 ms.
                timeout = TimeSpan.FromMilliseconds(timeoutMs - (millisec2 - millisec1));

                Log.Debug($"Starting service \"{serviceName}\"");
                service.Start();
                // WaitForStatus throws System.ServiceProcess.TimeoutException if Running is not
                // reached in time, and the catch below wraps that exception.
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                Log.Debug($"Service \"{serviceName}\" started");
                // The event is published only after the service has been confirmed running.
                EventAggregator.GetEvent<ServiceRestartedEvent>().Publish();
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to restart Beam service", ex);
            }
            finally
            {
                // The controller is disposed on every path, including failure.
                service.Dispose();
            }
        }
    }
}
