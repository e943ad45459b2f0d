using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides a cache container for asynchronous tasks.
    /// </summary>
    /// <typeparam name="TKey">The type used for accessing and storing queries.</typeparam>
    /// <typeparam name="TValue">The result of the query.</typeparam>
    public sealed class KeyedTaskCache<TKey, TValue> : IDisposable
    {
        /// <summary>
        /// Lazy ensures that the runner for a key is built once even when GetOrAdd races, so the
        /// task factory runs at most once per stored entry.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, Lazy<TaskRunner>> cache = new ConcurrentDictionary<TKey, Lazy<TaskRunner>>();

        /// <summary>
        /// Gets the cached entries.
        /// </summary>
        /// <value>All cached entries.</value>
        public IEnumerable<TKey> Keys
        {
            get { return this.cache.Keys; }
        }

        /// <summary>
        /// Gets or sets the <typeparamref name="TValue"/> with the specified key.
        /// </summary>
        /// <value>
        /// The <typeparamref name="TValue"/>.
        /// </value>
        /// <param name="key">The key.</param>
        public TValue this[TKey key]
        {
            // Returns the stored value, or default(TValue) while the task is still running; the
            // key must exist or the dictionary throws.
            get { return this.cache[key].Value.GetFromResult().Result; }
            // Overwrites any entry for the key, running or not, without cancelling or disposing
            // the previous runner.
            set { this.cache[key] = new Lazy<TaskRunner>(() => new TaskRunner(value)); }
        }

        /// <summary>
        /// Gets the or adds.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="task">The task.</param>
        /// <returns>The task that completes with the cached value.</returns>
        /// <exception cref="ArgumentNullException">task</exception>
        public Task<TValue> GetOrAdd(TKey key, Task<TValue> task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // The given task is shared as is, and with no token this caller cannot cancel its own
            // wait.
            return this.GetOrAdd(key, CancellationToken.None, _ => task);
        }

        /// <summary>
        /// Gets the or adds.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="taskCreateFunc">The task creation function.</param>
        /// <returns>The task that completes with the cached value.</returns>
        /// <exception cref="ArgumentNullException">taskCreateFunc</exception>
        public Task<TValue> GetOrAdd(TKey key, CancellationToken cancellationToken, Func<CancellationToken, Task<TValue>> taskCreateFunc)
        {
            if (taskCreateFunc == null)
            {
                throw new ArgumentNullException(nameof(taskCreateFunc));
            }

            // Only runners already created are checked, so checking an entry never starts its
            // task.
            if (this.cache.TryGetValue(key, out var queryRunner) && queryRunner.IsValueCreated)
            {
                if (queryRunner.Value.IsInvalid)
                {
                    // In case all callers cancel calls a token, then the callback goes wrong.
                    // As soon as we find that the reponse is invalid, we move on.
                    this.cache.TryRemove(key, out _);
                }
                else if (queryRunner.Value.HasResult)
                {
                    // In case somebody calls again after it's completed, without the cache cleared.
                    return queryRunner.Value.GetFromResult();
                }
            }

            // Every caller that reaches this line shares one runner and gets its own waiting task,
            // which completes with the shared result.
            var newQueryRunner = this.cache.GetOrAdd(key, new Lazy<TaskRunner>(() => new TaskRunner(taskCreateFunc)));
            return newQueryRunner.Value.GetNewTask(cancellationToken);
        }

        /// <summary>
        /// Determines whether the key is present in the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True - if the key is cached; false otherwise.</returns>
        public bool ContainsKey(TKey key)
        {
            return this.cache.ContainsKey(key);
        }

        /// <summary>
        /// Removes an entry from the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(TKey key)
        {
            if (this.cache.TryRemove(key, out var runner) && runner.IsValueCreated)
            {
                GeneralUtility.TryDispose(runner.Value);
            }
        }

        /// <summary>
        /// Cancels any running tasks and clears the cache.
        /// </summary>
        public void CancelAndClear()
        {
            // Only created runners own a source and a semaphore; forcing an uncreated Lazy here
            // would start its task just to cancel it.
            foreach (var queryRunner in this.cache.Values
                .Where(v => v.IsValueCreated))
            {
                queryRunner.Value.Cancel();
                GeneralUtility.TryDispose(queryRunner.Value);
            }

            // The queryrunner callback holds an instance of KeyTaskCache.
            // Make sure the tasks are cancelled before clearing the cache.
            this.cache.Clear();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, resetting or clearing unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.CancelAndClear();
        }

        /// <summary>
        /// Runs one underlying task for a key and gives each caller a separate
        /// TaskCompletionSource, so callers can cancel alone; the shared task is cancelled only
        /// when every caller has cancelled, so a caller without a token keeps it running.
        /// </summary>
        private class TaskRunner : IDisposable
        {
            private readonly List<TaskCompletionSource<TValue>> subTasks = new List<TaskCompletionSource<TValue>>();
            private readonly SemaphoreSlim taskSemaphore = new SemaphoreSlim(1, 1);
            private readonly CancellationTokenSource cancellationTokenSource;
            /// <summary>
            /// Counts every waiting caller, including those without a token, who can never cancel
            /// and so keep the shared task running.
            /// </summary>
            private int cancellationTokenCount;
            private int canceledTokens;

            private TValue value;
            private Task<TValue> task;
            private bool isDisposed;

            /// <summary>
            /// A runner built from a plain value has no task, token source or way to be cancelled.
            /// </summary>
            public TaskRunner(TValue result)
            {
                this.value = result;
            }

            public TaskRunner(Func<CancellationToken, Task<TValue>> taskCreateFunc)
            {
                if (taskCreateFunc == null)
                {
                    throw new ArgumentNullException(nameof(taskCreateFunc));
                }

                this.cancellationTokenSource = new CancellationTokenSource();
                this.RegisterTask(taskCreateFunc(this.cancellationTokenSource.Token));
            }

            /// <summary>
            /// A null value counts as no result, so a task that completes with null is never served
            /// from the shortcut in GetOrAdd.
            /// </summary>
            public bool HasResult => this.task == null && this.value != null;

            public bool IsInvalid { get; private set; }

            public Task<TValue> GetNewTask(CancellationToken cancellationToken)
            {
                // Checked again under the semaphore because the continuation may clear task
                // between the two checks.
                if (this.task != null)
                {
                    TaskCompletionSource<TValue> taskCompletetionSource = null;
                    var hasToken = cancellationToken != default(CancellationToken) && !cancellationToken.Equals(CancellationToken.None);
                    try
                    {
                        this.taskSemaphore.Wait();
                        if (this.task != null)
                        {
                            taskCompletetionSource = new TaskCompletionSource<TValue>();
                            this.subTasks.Add(taskCompletetionSource);
                            this.cancellationTokenCount++;
                        }
                    }
                    finally
                    {
                        this.taskSemaphore.Release();
                    }

                    if (taskCompletetionSource != null)
                    {
                        // Registered after the semaphore is released: a token that is already
                        // cancelled runs the callback at once, and the callback takes the semaphore.
                        if (hasToken)
                        {
                            var registration = cancellationToken.Register(() => this.CancelationRegistration(taskCompletetionSource));
                            taskCompletetionSource.Task.ContinueWith(_ => registration.Dispose());
                        }

                        return taskCompletetionSource.Task;
                    }
                }

                // The task has finished, so the stored value is returned at once.
                return Task.FromResult(this.value);
            }

            public Task<TValue> GetFromResult()
            {
                return Task.FromResult(this.value);
            }

            public void Dispose()
            {
                this.cancellationTokenSource?.Dispose();
                this.taskSemaphore?.Dispose();

                this.isDisposed = true;
            }

            public void Cancel()
            {
                if (this.task == null || this.task.IsCompleted)
                {
                    return;
                }

                this.cancellationTokenSource?.Cancel();
            }

            private void CancelationRegistration(TaskCompletionSource<TValue> taskCompletetionSource)
            {
                if (this.isDisposed)
                {
                    return;
                }

                this.taskSemaphore.Wait();
                try
                {
                    if (!taskCompletetionSource.Task.IsCompleted)
                    {
                        // This inner check repeats the outer one and is always true when reached,
                        // since both run under the same semaphore.
                        if (!taskCompletetionSource.Task.IsCompleted)
                        {
                            taskCompletetionSource?.SetCanceled();
                            this.canceledTokens++;
                        }

                        // Reached only when every caller has cancelled, so no caller still waits
                        // on the shared task and it can be stopped.
                        if (this.cancellationTokenCount == this.canceledTokens)
                        {
                            this.cancellationTokenSource.Cancel();

                            // Because we assume that the task we just cancelled is waiting to callop on GetrFromResult.
                            // And that won'ty happen when the task is dead, so we expect an exception to be thrown. Instead,
                            // we simulate the task has been completted, because we are going to remove the exception anyway.
                            this.IsInvalid = true;
                        }
                    }
                }
                finally
                {
                    this.taskSemaphore.Release();
                }
            }

            private void RegisterTask(Task<TValue> task)
            {
                if (task.IsCompleted)
                {
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        // A task that was already complete is stored with no continuation, so task
                        // stays null and GetNewTask returns the value directly.
                        this.value = task.Result;
                    }
                    else
                    {
                        Logger.WriteVerbose("Existing task completed with status: {0}.", task.Status);

                        // Here we don't know the result.
                        // Set the value to be the default T,
                        // in most cases this will be a null
                        // value, which might cause problems.
                        // In the case of string, we would
                        // expect string.Empty.
                        this.value = default(TValue);
                        this.IsInvalid = true;

                        if (task.Exception != null)
                        {
                            Logger.LogException(task.Exception, "Existing task completed with an exception.");
                            // The exception leaves the constructor, so the Lazy fails and GetOrAdd
                            // throws on the calling thread.
                            throw task.Exception;
                        }
                    }
                }
                else
                {
                    this.task = task;
                    this.task.ContinueWith(
                        t =>
                        {
                            // After Dispose the semaphore can no longer be used, so the
                            // continuation runs without the lock.
                            if (!this.isDisposed)
                            {
                                this.taskSemaphore.Wait();
                            }

                            try
                            {
                                // Cleared first, under the lock, so callers that arrive later read
                                // value directly rather than adding a waiter that would never be
                                // completed.
                                this.task = null;
                                if (!t.IsFaulted && !t.IsCanceled)
                                {
                                    this.value = t.Result;
                                }
                                else
                                {
                                    this.value = default(TValue);
                                    this.IsInvalid = true;
                                }

                                // Waiters already cancelled through their own token are skipped;
                                // SetResult on them would throw.
                                foreach (var subwork in this.subTasks.Where(s => !s.Task.IsCanceled && !s.Task.IsFaulted && !s.Task.IsCompleted))
                                {
                                    if (t.IsFaulted)
                                    {
                                        if (t.Exception != null)
                                        {
                                            subwork.SetException(t.Exception.Flatten().InnerExceptions);
                                        }
                                    }
                                    else if (t.IsCanceled)
                                    {
                                        subwork.SetCanceled();
                                    }
                                    else
                                    {
                                        subwork.SetResult(t.Result);
                                    }
                                }
                            }
                            finally
                            {
                                if (!this.isDisposed)
                                {
                                    this.taskSemaphore.Release();
                                }
                            }
                        });
                }
            }
        }
    }
}
