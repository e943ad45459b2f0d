using System.Collections.Generic;
using System.Diagnostics;

namespace WordAddIn.Tests
{
    /// <summary>Keeps what the add-in writes to its trace (App.config adds it to the product's trace source).</summary>
    public sealed class RecordingTraceListener : TraceListener
    {
        private static readonly List<string> messages = new List<string>();

        public static string[] Messages
        {
            get
            {
                lock (messages)
                {
                    return messages.ToArray();
                }
            }
        }

        public override void Write(string message) => WriteLine(message);

        public override void WriteLine(string message)
        {
            lock (messages)
            {
                messages.Add(message);
            }
        }
    }
}
