/*
 * Publishes report-generation timing as EventSource events under one provider name, through a
 * single process-wide instance reached via Log. Events 1–12 come in Started/Completed pairs for
 * report phases such as sheets, mapping, locations, labels and cache refresh. Each pair takes the
 * same report name and Guid, so a listener can match a start to its completion. Events 300–303 are
 * a generic start/complete family keyed by an EventType and a caller-chosen string id, with
 * sub-events that also name their parent type.
 */
using System;
using System.Diagnostics.Tracing;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Listeners must enable this exact provider name to receive any of the events declared below.
    /// </summary>
    [EventSourceAttribute(Name = "ElvaVio.OfficeConnect.Timing")]
    public class TimingEventSource : EventSource
    {
        public static TimingEventSource Log => instance.Value;

        /// <summary>
        /// Lazy in its default mode builds the source only once, even when threads race on Log;
        /// with the private constructor this keeps a single instance.
        /// </summary>
        private static Lazy<TimingEventSource> instance = new Lazy<TimingEventSource>(() => { return new TimingEventSource(); });

        private TimingEventSource() { }

        /// <summary>
        /// Each method passes its own Event id to WriteEvent and its arguments in parameter order,
        /// because EventSource maps payloads by position; Message placeholders index that payload,
        /// so {0} here is reportName.
        /// </summary>
        [Event(1, Message = "Started report {0}")]
        public void ReportStarted(string reportName, Guid id)
        {
            WriteEvent(1, reportName, id);
        }

        [Event(2, Message = "Completed report {0}")]
        public void ReportCompleted(string reportName, Guid id)
        {
            WriteEvent(2, reportName, id);
        }

        [Event(3, Message = "Started sheet {0} for report {1}")]
        public void SheetGenerateStarted(string sheetName, string reportName, Guid id)
        {
           WriteEvent(3, sheetName, reportName, id);
        }

        [Event(4, Message = "Completed sheet {0} for report {1}")]
        public void SheetGenerateCompleted(string sheetName, string reportName, Guid id, int requestCount)
        {
            WriteEvent(4, sheetName, reportName, id, requestCount);
        }

        [Event(5, Message = "Started sheet result mapping for sheet {0} for report {1}")]
        public void SheetMappingStarted(string sheetName, string reportName, Guid id)
        {
            WriteEvent(5, sheetName, reportName, id);
        }

        [Event(6, Message = "Completed sheet result mapping for sheet {0} for report {1}")]
        public void SheetMappingCompleted(string sheetName, string reportName, Guid id)
        {
            WriteEvent(6, sheetName, reportName, id);
        }

        [Event(7, Message = "Started updating locations for report {0}")]
        public void UpdateLocationStarted(string reportName, Guid id)
        {
            WriteEvent(7, reportName, id);
        }

        [Event(8, Message = "Completed updating locations for report {0}")]
        public void UpdateLocationCompleted(string reportName, Guid id)
        {
            WriteEvent(8, reportName, id);
        }

        [Event(9, Message = "Started label refresh for report {0}")]
        public void LabelRefreshStarted(string reportName, Guid id)
        {
            WriteEvent(9, reportName, id);
        }

        [Event(10, Message = "Completed label refresh for for report {0}")]
        public void LabelRefreshCompleted(string reportName, Guid id)
        {
            WriteEvent(10, reportName, id);
        }

        [Event(11, Message = "Started refresh cache for report {0}")]
        public void RefreshWorksheetCacheStarted(string reportName, Guid id)
        {
            WriteEvent(11, reportName, id);
        }

        [Event(12, Message = "Completed refresh cache for report {0}")]
        public void RefreshWorksheetCacheCompleted(string reportName, Guid id)
        {
            WriteEvent(12, reportName, id);
        }

        /// <summary>
        /// Here the key is an EventType plus a free-form string id rather than a report name and
        /// Guid.
        /// </summary>
        [Event(300, Message = "Event {0} started")]
        public void EventStarted(EventType eventType, string eventTypeSpecificId)
        {
            WriteEvent(300, eventType, eventTypeSpecificId);
        }

        [Event(301, Message="Event {0} completed")]
        public void EventCompleted(EventType eventType, string eventTypeSpecificId)
        {
            WriteEvent(301, eventType, eventTypeSpecificId);
        }

        /// <summary>
        /// {0} is the parent eventType and {1} is subEventType; a listener pairing 302 with 303
        /// needs all three arguments to match.
        /// </summary>
        [Event(302, Message = "Sub event {1} of event {0} started")]
        public void SubEventStarted(EventType eventType, EventType subEventType, string eventTypeSpecificId)
        {
            WriteEvent(302, eventType, subEventType, eventTypeSpecificId);
        }

        [Event(303, Message = "Sub event {1} of event {0} completed")]
        public void SubEventCompleted(EventType eventType, EventType subEventType, string eventTypeSpecificId)
        {
            WriteEvent(303, eventType, subEventType, eventTypeSpecificId);
        } 
    }
}
