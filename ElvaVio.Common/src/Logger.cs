using System;
using System.Diagnostics;

namespace ElvaVio.Common
{
    /// <summary>
    /// Defines a logger to write trace messages to a tracking source.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Every overload that takes no eventId tags its events with this ID.
        /// </summary>
        private const int DefaultEventId = 20;
        /// <summary>
        /// The source name must match a source entry in the application configuration for listeners
        /// and the switch level to be applied from that file. All methods share this one static
        /// source.
        /// </summary>
        private static readonly TraceSource source = new TraceSource("ProductTraceSource");

        /// <summary>
        /// Gets the current trace source level in the trace log.
        /// </summary>
        /// <value>
        /// The current trace source level in the trace log.
        /// </value>
        public static SourceLevels TraceSourceLevels
        {
            // This reads the switch's live level, including changes made through SetTraceLevel.
            get { return source.Switch.Level; }
        }

        /// <summary>
        /// Sets the specified <see cref="TraceSource"/> enumeration values in the trace log.
        /// </summary>
        /// <param name="level">
        /// The new <see cref="TraceSource"/> enumeration values to traces events sent to
        /// listeners.
        /// </param>
        public static void SetTraceLevel(SourceLevels level)
        {
            // This changes the level for the whole process, because the source is static and
            // shared.
            source.Switch.Level = level;
        }

        /// <summary>
        /// Writes a trace event with specified event type and event content.
        /// </summary>
        /// <param name="eventType">One of the enumeration values that specifies the event type of the trace data.</param>
        /// <param name="content">The object you wish to write to trace log.</param>
        public static void Write(TraceEventType eventType, string content)
        {
            Write(eventType, DefaultEventId, content);
        }

        /// <summary>
        /// Writes a trace event with specified event type, ID and content.
        /// </summary>
        /// <param name="eventType">One of the enumeration values that specifies the event type of the trace data.</param>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="content">The object you wish to write to trace log.</param>
        public static void Write(TraceEventType eventType, int eventId, string content)
        {
            // The null arguments array selects the format overload. Content is then passed as the
            // format string, so braces in it can throw FormatException.
            Write(eventType, eventId, content, null);
        }

        /// <summary>
        /// Writes a trace event with specified event type, and event format specifier.
        /// </summary>
        /// <param name="eventType">One of the enumeration values that specifies the event type of the trace data.</param>
        /// <param name="format">The format to use for writing the trace event.</param>
        /// <param name="arguments">An array of objects to write using format.</param>
        public static void Write(TraceEventType eventType, string format, params object[] arguments)
        {
            Write(eventType, DefaultEventId, format, arguments);
        }

        /// <summary>
        /// Writes a trace event with specified event type, id, and event format specifier.
        /// </summary>
        /// <param name="eventType">One of the enumeration values that specifies the event type of the trace data.</param>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="format">The format to use for writing the trace event.</param>
        /// <param name="arguments">An array of objects to write using format.</param>
        public static void Write(TraceEventType eventType, int eventId, string format, params object[] arguments)
        {
            // TraceSource filters by the switch level before formatting, so suppressed events cost
            // little.
            source.TraceEvent(eventType, eventId, format, arguments);
        }

        /// <summary>
        /// Writes a trace event with specified event type and event content if the
        /// <paramref name="condition"/> parameter value is true.
        /// </summary>
        /// <param name="condition">
        /// <see langword="true" /> to write a trace event; otherwise, <see langword="false" />.
        /// </param>
        /// <param name="eventType">One of the enumeration values that specifies the event
        /// type of the trace data.</param>
        /// <param name="content">The object you wish to write to trace log.</param>
        public static void WriteIf(bool condition, TraceEventType eventType, string content)
        {
            WriteIf(condition, eventType, DefaultEventId, content);
        }

        /// <summary>
        /// Writes a trace event with specified event type, ID and event content if the
        /// <paramref name="condition"/> parameter value is true.
        /// </summary>
        /// <param name="condition">
        /// <see langword="true" /> to write a trace event; otherwise, <see langword="false" />.
        /// </param>
        /// <param name="eventType">One of the enumeration values that specifies the event
        /// type of the trace data.</param>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="content">The object you wish to write to trace log.</param>
        public static void WriteIf(bool condition, TraceEventType eventType, int eventId, string content)
        {
            // The condition is evaluated by the caller, so content is built even when nothing is
            // written.
            if (condition)
                Write(eventType, eventId, content);
        }

        /// <summary>
        /// Writes a trace event with specified event type, and event format specifier if the
        /// <paramref name="condition"/> parameter value is true.
        /// </summary>
        /// <param name="condition">
        /// <see langword="true" /> to write a trace event; otherwise, <see langword="false" />.
        /// </param>
        /// <param name="eventType">One of the enumeration values that specifies the event type of the trace data.</param>
        /// <param name="format">The format to use for writing the trace event.</param>
        /// <param name="arguments">An array of objects to write using format.</param>
        public static void WriteIf(bool condition, TraceEventType eventType, string format, params object[] arguments)
        {
            WriteIf(condition, eventType, DefaultEventId, format, arguments);
        }

        /// <summary>
        /// Writes a trace event with specified event type, id, and event format specifier
        /// if the <paramref name="condition"/> parameter value is true.
        /// </summary>
        /// <param name="condition">
        /// <see langword="true" /> to write a trace event; otherwise, <see langword="false" />.
        /// </param>
        /// <param name="eventType">One of the enumeration values that specifies the event type of the trace data.</param>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="format">The format to use for writing the trace event.</param>
        /// <param name="arguments">An array of objects to write using format.</param>
        public static void WriteIf(bool condition, TraceEventType eventType, int eventId, string format, params object[] arguments)
        {
            if (condition)
                Write(eventType, eventId, format, arguments);
        }

        /// <summary>
        /// Writes an information trace event with specified trace message.
        /// </summary>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteInformation(string content)
        {
            WriteInformation(DefaultEventId, content);
        }

        /// <summary>
        /// Writes an information trace event with specified trace message.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteInformation(int eventId, string content)
        {
            Write(TraceEventType.Information, eventId, content);
        }

        /// <summary>
        /// Writes an information trace data event with specified format specifier.
        /// </summary>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteInformation(string format, params object[] arguments)
        {
            WriteInformation(DefaultEventId, format, arguments);
        }

        /// <summary>
        /// Writes an information trace data event with specified format specifier.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteInformation(int eventId, string format, params object[] arguments)
        {
            Write(TraceEventType.Information, eventId, format, arguments);
        }

        /// <summary>
        /// Writes a verbose trace event with specified trace message.
        /// </summary>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteVerbose(string content)
        {
            WriteVerbose(DefaultEventId, content);
        }

        /// <summary>
        /// Writes a verbose trace event with specified trace message.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteVerbose(int eventId, string content)
        {
            Write(TraceEventType.Verbose, eventId, content);
        }

        /// <summary>
        /// Writes a verbose trace data event with specified format specifier.
        /// </summary>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteVerbose(string format, params object[] arguments)
        {
            WriteVerbose(DefaultEventId, format, arguments);
        }

        /// <summary>
        /// Writes a verbose trace data event with specified format specifier.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteVerbose(int eventId, string format, params object[] arguments)
        {
            Write(TraceEventType.Verbose, eventId, format, arguments);
        }

        /// <summary>
        /// Writes an error trace event with specified trace message.
        /// </summary>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteError(string content)
        {
            WriteError(DefaultEventId, content);
        }

        /// <summary>
        /// Writes an error trace event with specified trace message.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteError(int eventId, string content)
        {
            Write(TraceEventType.Error, eventId, content);
        }

        /// <summary>
        /// Writes an error trace data event with specified format specifier.
        /// </summary>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteError(string format, params object[] arguments)
        {
            WriteError(DefaultEventId, format, arguments);
        }

        /// <summary>
        /// Writes an error trace data event with specified format specifier.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteError(int eventId, string format, params object[] arguments)
        {
            Write(TraceEventType.Error, eventId, format, arguments);
        }

        /// <summary>
        /// Writes a warning trace event with specified trace message.
        /// </summary>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteWarning(string content)
        {
            WriteWarning(DefaultEventId, content);
        }

        /// <summary>
        /// Writes a warning trace event with specified trace message.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="content">A message to write to the trace output.</param>
        public static void WriteWarning(int eventId, string content)
        {
            Write(TraceEventType.Warning, eventId, content);
        }

        /// <summary>
        /// Writes an warning trace data event with specified format specifier.
        /// </summary>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteWarning(string format, params object[] arguments)
        {
            WriteWarning(DefaultEventId, format, arguments);
        }

        /// <summary>
        /// Writes an warning trace data event with specified format specifier.
        /// </summary>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="format">A composite format string that contains text intermixed with zero or more format items,
        /// which correspond to objects in the <paramref name="arguments"/> array.</param>
        /// <param name="arguments">An object array containing zero or more objects to format.</param>
        public static void WriteWarning(int eventId, string format, params object[] arguments)
        {
            Write(TraceEventType.Warning, eventId, format, arguments);
        }

        /// <summary>
        /// Writes an error trace event for an exception.
        /// </summary>
        /// <param name="exception">The exception to write to trace output.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="exception"/> is <see langword="null"/>.
        /// </exception>
        public static void LogException(this Exception exception)
        {
            exception.LogException(DefaultEventId);
        }

        /// <summary>
        /// Writes an error trace event for an exception.
        /// </summary>
        /// <param name="exception">The exception to write to trace output.</param>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="exception"/> is <see langword="null"/>.
        /// </exception>
        public static void LogException(this Exception exception, int eventId)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");

            // ToString includes the stack trace and inner exceptions, not just the message.
            WriteError(eventId, exception.ToString());
        }

        /// <summary>
        /// Writes an error trace event for an exception.
        /// </summary>
        /// <param name="exception">The exception to write to trace output.</param>
        /// <param name="prefixMessage">A message to prefix the exception with.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="exception"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="prefixMessage"/> is <see langword="null"/> or empty.
        /// </exception>
        public static void LogException(this Exception exception, string prefixMessage)
        {
            exception.LogException(DefaultEventId, prefixMessage);
        }

        /// <summary>
        /// Writes an error trace event for an exception.
        /// </summary>
        /// <param name="exception">The exception to write to trace output.</param>
        /// <param name="eventId">A numeric identifier for the event.</param>
        /// <param name="prefixMessage">A message to prefix the exception with.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="exception"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="prefixMessage"/> is <see langword="null"/> or empty.
        /// </exception>
        public static void LogException(this Exception exception, int eventId, string prefixMessage)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");
            // Unlike the overload without a prefix, an empty prefix is rejected rather than
            // written out blank.
            if (String.IsNullOrEmpty(prefixMessage))
                throw new ArgumentException("Value can't be null or empty.", "prefixMessage");

            // The prefix sits on its own line above the full exception text. Because content
            // becomes the format string, braces in the prefix or message can throw.
            WriteError(eventId, prefixMessage + Environment.NewLine + exception.ToString());
        }
    }
}
