/*
 * Defines a timing event source registered under the name "ElvaVio.Common.Timing" and reached
 * through one shared instance. It writes start and completion events for operations and their
 * sub-operations. Each started and completed pair carries the same arguments, so a listener can
 * match them by event type and the type-specific id.
 */
using System;
using System.Diagnostics.Tracing;

namespace ElvaVio.Common
{
    // See https://msdn.microsoft.com/en-us/magazine/mt775196.aspx for background, must be public
    [EventSource(Name = "ElvaVio.Common.Timing")]
    public class CommonTimingEventSource : EventSource
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so concurrent first reads of Log still
        /// construct only one source; the private constructor prevents any other instance.
        /// </summary>
        private static Lazy<CommonTimingEventSource> instance = new Lazy<CommonTimingEventSource>(() => new CommonTimingEventSource());

        private CommonTimingEventSource()
        {
        }

        public static CommonTimingEventSource Log
        {
            get { return instance.Value; }
        }

        [Event(400, Message = "Event {0} started")]
        public void EventStarted(TimingEventType eventType, string eventTypeSpecificId)
        {
            // The id passed to WriteEvent must equal the id in the Event attribute above, and the
            // arguments must follow the method's parameter order, or the event source's manifest
            // and the written payload disagree.
            this.WriteEvent(400, eventType, eventTypeSpecificId);
        }

        [Event(401, Message = "Event {0} completed")]
        public void EventCompleted(TimingEventType eventType, string eventTypeSpecificId)
        {
            this.WriteEvent(401, eventType, eventTypeSpecificId);
        }

        [Event(402, Message = "Sub event {1} of event {0} started")]
        public void SubEventStarted(TimingEventType eventType, TimingEventType subEventType, string eventTypeSpecificId)
        {
            this.WriteEvent(402, eventType, subEventType, eventTypeSpecificId);
        }

        [Event(403, Message = "Sub event {1} of event {0} completed")]
        public void SubEventCompleted(TimingEventType eventType, TimingEventType subEventType, string eventTypeSpecificId)
        {
            this.WriteEvent(403, eventType, subEventType, eventTypeSpecificId);
        }
    }
}
