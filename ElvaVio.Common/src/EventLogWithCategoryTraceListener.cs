/*
 * Writes trace output to the Windows event log with a fixed category through a native ReportEvent
 * call. Setup parses the initialization string or takes the values directly, then registers the
 * event source handle once and caches the process id, session id and user SID. The Trace and Write
 * overloads pass through the optional Filter and end in WriteEvent. WriteEvent clamps the id, maps
 * the trace level to an event log type, and builds the insertion strings. It always appends
 * "ProcessId=" and "SessionId=" strings after the message. Close releases the handle, and Dispose
 * calls Close.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.Permissions;
using System.Security.Principal;

namespace ElvaVio.Common
{
    // Derived from https://github.com/Microsoft/Microsoft.Diagnostics.FixIt/blob/master/SRC/EventLogWithCategoryTraceListener.cs

    [HostProtection(Synchronization = true)]
    public sealed class EventLogWithCategoryTraceListener : TraceListener
    {
        private int processId;
        private int sessionId;
        private SafeEventLogHandle eventSourceHandle;
        private byte[] userSid;

        public EventLogWithCategoryTraceListener(string initializeData)
        {
            if (string.IsNullOrEmpty(initializeData))
            {
                throw new ArgumentException("Value can't be null or empty.", "initializeData");
            }

            string sourceName = null;
            int categoryId = 0;

            // The expected form is "SourceName=MyApp;CategoryId=3". Components whose key is
            // neither name are ignored, including the empty component left by a trailing ';'. Only
            // the text between the first and second '=' becomes the value.
            var components = initializeData.Split(';');

            foreach (var component in components)
            {
                var keyValuePair = component.Split('=');

                // Keys match case-insensitively, and when a key repeats, the last occurrence wins.
                if (string.Equals("SourceName", keyValuePair[0], StringComparison.OrdinalIgnoreCase))
                {
                    if (keyValuePair.Length == 1)
                    {
                        throw new ArgumentException("SourceName key must have a value (for example, SourceName=MyApp).", "initializeData");
                    }

                    sourceName = keyValuePair[1];
                }
                else if (string.Equals("CategoryId", keyValuePair[0], StringComparison.OrdinalIgnoreCase))
                {
                    if (keyValuePair.Length == 1)
                    {
                        throw new ArgumentException("CategoryId key must have a value (for example, CategoryId=1).", "initializeData");
                    }

                    // TryParse only checks that the value is an integer. For example,
                    // "CategoryId=70000" parses here and is then rejected by the range check in
                    // Initialize.
                    if (!int.TryParse(keyValuePair[1], out categoryId))
                    {
                        throw new ArgumentException("CategoryId value must be an integer with a value between 0 and 65535.", "initializeData");
                    }
                }
            }

            // If no SourceName component was present, sourceName is still null and Initialize
            // throws ArgumentException.
            this.Initialize(sourceName, categoryId);
        }

        public EventLogWithCategoryTraceListener(string sourceName, int categoryId)
        {
            this.Initialize(sourceName, categoryId);
        }

        private void Initialize(string sourceName, int categoryId)
        {
            if (string.IsNullOrEmpty(sourceName))
            {
                throw new ArgumentException("Value can't be null or empty.", "sourceName");
            }

            // The category is later cast to ushort for ReportEvent, so it must fit in 0 to 65535.
            if (categoryId < 0 || categoryId > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("categoryId", "Value must be within the range of an unsigned short (0-65535).");
            }

            this.Name = sourceName;
            this.CategoryId = categoryId;

            // While the application is running it won't change
            var currentProcess = Process.GetCurrentProcess();
            // These are read once here and repeated in every event's insertion strings.
            this.processId = currentProcess.Id;
            this.sessionId = currentProcess.SessionId;

            // Get a handle we can use to write to the event log insted of calling WriteEntry on the 
            // EventLog each time since that will register, write to, and deregister each time.
            this.eventSourceHandle = SafeEventLogHandle.RegisterEventSource(sourceName);

            // Without a valid handle no write could succeed, so construction fails early instead.
            if (this.eventSourceHandle.IsInvalid)
            {
                throw new ArgumentException("Unable to open an event log source with the specified name.", "sourceName");
            }

            // Convert this once insted of each time we call ReportEvent
            var securityIdentifier = WindowsIdentity.GetCurrent().User;

            // This is the binary form of the current Windows user's SID, passed as the user
            // identity on each ReportEvent.
            this.userSid = new byte[securityIdentifier.BinaryLength];
            securityIdentifier.GetBinaryForm(this.userSid, 0);
        }

        public int CategoryId { get; set; }

        public override string Name { get; set; }

        public override void Close()
        {
            if (this.eventSourceHandle != null)
            {
                this.eventSourceHandle.Close();
                // Clearing the field makes a second Close, or Close followed by Dispose, do
                // nothing.
                this.eventSourceHandle = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                this.Close();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void Write(string message)
        {
            // With null args, WriteEvent writes the message text literally, even if it contains
            // "{0}". The event id is always 0 and the type is always Information.
            this.WriteEvent(TraceEventType.Information, 0, message, null);
        }

        public override void WriteLine(string message)
        {
            // No line break is added, so WriteLine and Write produce identical entries.
            this.Write(message);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
            {
                return;
            }

            // When args is non-null and format is non-empty, WriteEvent runs string.Format with
            // the invariant culture. When args is null, the format text is written unchanged.
            this.WriteEvent(eventType, id, format, args);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                return;
            }

            this.WriteEvent(eventType, id, message, null);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
            {
                return;
            }

            // Because data has static type object, the params parameter receives a new one-element
            // array holding it, even when data is null. WriteEvent then takes the empty-format
            // branch and writes data.ToString(), or an empty string.
            this.WriteEvent(eventType, id, null, data);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
            {
                return;
            }

            // Write event expects objects but to do structured logging we want a string with key/value pairs so we need to convert it.
            var stringBuilder = new System.Text.StringBuilder();

            if (data != null)
            {
                // Items are joined with ", " and null items leave an empty slot; for example {1,
                // null, "x"} gives "1, , x". The resulting single string then goes through the
                // empty-format branch as one insertion string.
                for (var i = 0; i < data.Length; ++i)
                {
                    if (i != 0)
                    {
                        stringBuilder.Append(", ");
                    }

                    if (data[i] != null)
                    {
                        stringBuilder.Append(data[i].ToString());
                    }
                }
            }

            this.WriteEvent(eventType, id, null, stringBuilder.ToString());
        }

        private void WriteEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            // The id is clamped into the ushort range before the uint cast; for example 70000
            // becomes 65535 and -5 becomes 0.
            if (id > ushort.MaxValue)
            {
                id = ushort.MaxValue;
            }

            if (id < 0)
            {
                id = 0;
            }

            EventType eventLogEntryType;

            // Every other level, including Verbose and the activity levels such as Start and Stop,
            // is logged as Information.
            if (eventType == TraceEventType.Error || eventType == TraceEventType.Critical)
            {
                eventLogEntryType = EventType.Error;
            }
            else if (eventType == TraceEventType.Warning)
            {
                eventLogEntryType = EventType.Warning;
            }
            else
            {
                eventLogEntryType = EventType.Information;
            }

            string[] strings = null;

            // In every branch the last two strings are the process and session ids. The message
            // strings come first, so an event log message template sees them as the leading
            // insertion strings.
            if (args == null)
            {
                strings = new[] { format, "ProcessId=" + this.processId.ToString(CultureInfo.InvariantCulture), "SessionId=" + this.sessionId.ToString(CultureInfo.InvariantCulture) };
            }
            else if (string.IsNullOrEmpty(format))
            {
                // Each argument becomes its own insertion string, with null written as empty. For
                // example, args {a, b} give {a, b, ProcessId=…, SessionId=…}.
                strings = new string[args.Length + 2];

                for (var i = 0; i < args.Length; ++i)
                {
                    strings[i] = args[i] == null ? string.Empty : args[i].ToString();
                }

                strings[args.Length] = "ProcessId=" + this.processId.ToString(CultureInfo.InvariantCulture);
                strings[args.Length + 1] = "SessionId=" + this.sessionId.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                strings = new[] { string.Format(CultureInfo.InvariantCulture, format, args), "ProcessId=" + this.processId.ToString(CultureInfo.InvariantCulture), "SessionId=" + this.sessionId.ToString(CultureInfo.InvariantCulture) };
            }

            // The category cast is safe only while CategoryId stays within 0 to 65535; Initialize
            // checks this, but the property setter does not.
            this.ReportEvent(eventLogEntryType, (ushort)this.CategoryId, (uint)id, strings);
        }

        private bool ReportEvent(EventType eventType, ushort category, uint eventId, string[] strings)
        {
            // No binary data is attached, so the size is 0 and an empty array is passed. The
            // string count is cast unchecked to fit the native ushort parameter.
            return NativeMethods.ReportEvent(
                this.eventSourceHandle,           // A handle returned by RegisterEventSource.
                eventType,                        // The event type to be logged 
                category,                         // Event category
                eventId,                          // Event identifier
                this.userSid,                     // Security identifier (auto-prepend the process SID)
                unchecked((ushort)strings.Length),// Number of strings to merge with message.
                0,                                // Size of binary data, in bytes.
                strings,                          // Array of strings to merge with message.
                new byte[0]);                     // Address of binary data.
        }
    }
}
