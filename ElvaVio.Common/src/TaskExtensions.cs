/*
 * Attaches a continuation that logs a task's exception only if the task faults; the call returns
 * at once and does not wait.
 */
using System;
using System.Threading.Tasks;

namespace ElvaVio.Common
{
    public static class TaskExtensions
    {
        public static void LogTaskException(this Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            task.ContinueWith(t =>
            {
                Logger.LogException(t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
