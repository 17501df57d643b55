using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using RendaTor.API.EventObjects;
using RendaTor.Common;

namespace RendaTor.API
{
    /// <summary>
    /// Queues tracking events in memory and posts them in one batch each timer tick or on Flush.
    /// </summary>
    public static class EventCollector
    {
        /// <summary>
        /// Time between event sendss.
        /// </summary>
        private static readonly Timer FlusingTimer = new Timer(60000);

        /// <summary>
        /// Events collected but not sent yet.
        /// </summary>
        private static readonly ConcurrentQueue<TrackingEvent> EventQueue = new ConcurrentQueue<TrackingEvent>();

        /// <summary>
        /// Starts event collection
        /// </summary>
        public static void Start()
        {
            // Each call adds one more handler, so calling Start twice makes every tick flush
            // twice.
            FlusingTimer.Elapsed += FlusingTimerElapsed;
            FlusingTimer.Start();
        }

        /// <summary>
        /// On timer ticks triggers sending events over API to the CMS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void FlusingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread, which is why the queue is concurrent.
            Flush();
        }


        /// <summary>
        /// Immediately flushes all collected events to the CMS
        /// </summary>
        public static void Flush()
        {
            try
            {
                TrackingEvent trakingEvent;
                var eventsArray = new List<TrackingEvent>();

                // Drain first, then post: events enqueued during the post wait for the next flush.
                while (EventQueue.TryDequeue(out trakingEvent))
                    eventsArray.Add(trakingEvent);

                // Skip the network call when nothing was collected.
                if (!eventsArray.Any()) return;

                // A failed post drops the drained batch; those events are not requeued.
                using (var api = new ApiClient())
                    api.PostTrackingEvents(eventsArray.ToArray(), UserContext.Current.UserInfo?.bearer);
            }
            catch
            {
                // just ignore collected events if fialed to send
            }
        }

        /// <summary>
        /// Adds event of type "application" to the collection of events to be sent to the server
        /// </summary>
        /// <param name="eventName"></param>
        public static void TrackApplicationEvent(string eventName)
        {
            // Tracking must never throw into callers, so any failure while building the event only
            // loses that event.
            try
            {
                TrackingEvent trakingEvent = new TrackingEvent
                {
                    TimeStamp = Utils.GetTimeStamp(),
                    ClientId = ApplicationSettings.ApplicationId,
                    EventName = eventName,
                    App = new ApplicationEventObject(),
                    State = new StateEventObject(),
                    System = new SystemEventObject(),
                    User = UserContext.Current.UserInfo,
                    Group = UserContext.Current.AccountInfo?.group,
                    Plan = UserContext.Current.AccountInfo?.plan,
                    Marketing = new MarketingEventObject()
                };

                EventQueue.Enqueue(trakingEvent);
            }
            catch
            {
                // just ignore event if exeption occured
            }
        }

        /// <summary>
        /// Same as an application event, but with a fixed name "ux-interaction" and the element and
        /// interaction attached.
        /// </summary>
        public static void TrackUIEvent(string element, string interaction = "click")
        {
            try
            {
                TrackingEvent trakingEvent = new TrackingEvent
                {
                    TimeStamp = Utils.GetTimeStamp(),
                    ClientId = ApplicationSettings.ApplicationId,
                    EventName = TrackingEvents.UxInteraction,
                    App = new ApplicationEventObject(),
                    State = new StateEventObject(),
                    System = new SystemEventObject(),
                    User = UserContext.Current.UserInfo,
                    Group = UserContext.Current.AccountInfo?.group,
                    Plan = UserContext.Current.AccountInfo?.plan,
                    Marketing = new MarketingEventObject(),
                    UiAction = new UiActionEventObject
                    {
                        Element = element,
                        Interaction = interaction
                    }
                };

                EventQueue.Enqueue(trakingEvent);
            }
            catch
            {
                // just ignore event if exeption occured
            }
        }
    }
}
