/*
 * Writes update status to the console instead of a window. Show runs the update action
 * synchronously on the calling thread. Report prints each new status message on its own line;
 * later reports with the same text rewrite a percentage after it.
 */
using System;
using System.Globalization;
using System.Threading;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    internal class ConsoleProgressReporter : MarshalByRefObject, IProgressReporter
    {
        private readonly object syncObject = new object();
        private string currentMessage;

        public string ApplicationName { get; set; }

        public void Close()
        {
        }

        public void DisplayMessage(string text)
        {
            Console.WriteLine(text);
        }

        public bool DisplayYesNoMessage(string text)
        {
            Console.WriteLine(text);

            // Only the Y key counts as yes; any other key returns false.
            return Console.ReadKey().Key == ConsoleKey.Y;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// False makes UpdateManager pass its blocking update routine to Show, so the download and
        /// install finish before Show returns.
        /// </summary>
        public bool IsAsyncSupported => false;

        public void Report(ProgressStatus value)
        {
            if (value is null)
            {
                return;
            }

            // TryEnter drops a report that arrives while another is being written, instead of
            // waiting for it.
            if (Monitor.TryEnter(this.syncObject))
            {
                try
                {
                    if (!string.Equals(this.currentMessage, value.Message, StringComparison.Ordinal))
                    {
                        Console.WriteLine();
                        Console.Write(value.Message);

                        this.currentMessage = value.Message;
                    }
                    else
                    {
                        // Moves the cursor one column past the message, where a report of 45
                        // becomes 0.45 and prints with format P0 as a whole percent, overwriting
                        // the previous figure.
                        Console.CursorLeft = this.currentMessage.Length + 1;
                        Console.Write((value.ProgressPercentage / 100f).ToString("P0", CultureInfo.CurrentCulture));
                    }
                }
                finally
                {
                    Monitor.Exit(this.syncObject);
                }
            }
        }

        public void Show(Action startUpdate)
        {
            startUpdate?.Invoke();
        }

        public void OnUpdateCompleted()
        {
        }
    }
}
