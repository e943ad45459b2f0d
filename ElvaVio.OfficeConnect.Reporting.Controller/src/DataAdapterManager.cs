/*
 * Manages one data adapter and its login on behalf of an IDataAdapterClient. Every data call goes
 * through the ExecuteAction overloads, which all end in ExecuteActionAsync. That method checks
 * whether a login is needed, asks the client for a credential, creates a data adapter when the
 * connection changed, validates the credential, runs the call and retries after authentication,
 * connection or session errors. A SharedSessionService built from the two stores holds the
 * last-active time, and the adapter's own time is moved forward to it so activity elsewhere
 * counts. After each attempt CheckOnAfterAuthentication notifies the client and raises
 * CredentialsUpdated or clears credentials.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Shared by calls that belong together. Canceled is set when the client returns no credential
    /// or no adapter can be created, and ExceptionThrown when a data adapter error is rethrown.
    /// Either one makes a later call with the same token that still needs a login return the
    /// default value instead of prompting again.
    /// </summary>
    public sealed class DataAdapterOperationToken
    {
        public bool Canceled { get; internal set; }

        public bool ExceptionThrown { get; internal set; }
    }

    /// <summary>
    ///     Wraps the data adapter and manages its credentials and session state on behalf of
    ///     an IDataAdapterClient.
    /// </summary>
    public class DataAdapterManager
    {
        /// <summary>
        /// Caps the retries after failed credential validation: the loop stops when validation
        /// fails on the fiftieth pass.
        /// </summary>
        private const int CredentialValidationRetryLimit = 50;

        /// <summary>
        /// The shared session service that provides access to credentials and state of the
        /// last access time
        /// instance.
        /// </summary>
        private readonly SharedSessionService sharedSessionService;

        /// <summary>
        /// Data adapter client that handles the user interaction events.
        /// </summary>
        private IDataAdapterClient client;

        /// <summary>
        /// Created in GetClientCredential when none exists or the connection is not compatible, and
        /// set to null by CleanUp.
        /// </summary>
        private DataAdapter dataAdapter;

        /// <summary>
        /// Backs RequiresValidation, where 1 means true; it is stored as an int so Interlocked can
        /// read and write it.
        /// </summary>
        private int requiresValidation;

        /// <summary>
        /// Completed the first time any adapter created here reports an element result.
        /// </summary>
        private readonly TaskCompletionSource<bool> getElementsTaskCompletionSource = new TaskCompletionSource<bool>();

        /// <summary>
        /// When false, authorization, connection, authentication and session-timeout errors are
        /// rethrown instead of retried.
        /// </summary>
        public bool RetryAfterCredentialValidationError { get; set; } = true;

        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        public event EventHandler<CalendarResultCompletedEventArgs> CalendarResultCompleted;

        public event EventHandler<DataInstanceEventArgs> GetElementsStarted;

        public event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

        /// <summary>
        /// Throws on any null argument, then hands the client the supported adapters and the shared
        /// session service.
        /// </summary>
        public DataAdapterManager(IDataAdapterClient client, IDataStore credentialStore, IDataStore lastActiveStore)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));

            if (credentialStore == null)
            {
                throw new ArgumentNullException(nameof(credentialStore));
            }

            if (lastActiveStore == null)
            {
                throw new ArgumentNullException(nameof(lastActiveStore));
            }

            this.sharedSessionService = new SharedSessionService(credentialStore, lastActiveStore);

            this.client.SetSupportedDataAdapters(ElvaVio.Reporting.DataAdapter.DataAdapter.GetDataAdapters());
            this.client.SetSharedSessionService(this.sharedSessionService);
        }

        /// <summary>
        /// Drops the data adapter entirely, so the next call must create a new one, and reports
        /// credentials as not valid.
        /// </summary>
        public void CleanUp(bool clearSharedCredentials)
        {
            this.CleanUpInternal(clearSharedCredentials, true);
            this.CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(false));
        }

        /// <summary>
        /// With resetDataAdapter false the adapter object is kept and only its credentials are
        /// cleared.
        /// </summary>
        private void CleanUpInternal(bool clearSharedCredentials, bool resetDataAdapter)
        {
            if (clearSharedCredentials)
            {
                this.client.CleanUp();
            }

            if (resetDataAdapter)
            {
                this.dataAdapter = null;
            }
            else
            {
                this.dataAdapter?.ClearCredentials();
            }
        }

        /// <summary>
        ///     Gets Data Adapter instances.
        /// </summary>
        public IEnumerable<DataInstance> GetInstances()
        {
            Logger.WriteVerbose("Obtaining instances from the data adapter");

            // Data adapter errors here are shown to the client and end the loop, so the result can
            // be the default value rather than an exception.
            IEnumerable<DataInstance> instances = this.ExecuteAction(d => d.GetDataInstances(), false);

            this.sharedSessionService.SetLastActive();

            return instances;
        }

        public ReportValueResult GetValues(DataInstance dataInstance, ReportValueRequest reportValueRequest,
            CalendarResult calendarResult,
            CancellationToken cancellationToken, DataAdapterOperationToken operationToken)
        {
            if (reportValueRequest == null)
            {
                throw new ArgumentNullException(nameof(reportValueRequest));
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // Cancellation ends the call with the default result instead of throwing, while other
            // data adapter errors mark the caller's token and are rethrown.
            return this.ExecuteAction(d => d.GetValues(dataInstance, reportValueRequest, calendarResult, cancellationToken), true, throwOnCancellaiton: false, operationToken: operationToken);
        }

        public ReportElementResult GetElements(DataInstance dataInstance,
            GetElementsOption getElementsOption)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // Blocks on the async version with no cancellation.
            return this.GetElementsAsync(dataInstance, getElementsOption,
                CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance,
            GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            var result = await this.GetElementsInternalAsync(dataInstance, getElementsOption, cancellationToken)
                .ConfigureAwait(false);
            return result;
        }

        private async Task<ReportElementResult> GetElementsInternalAsync(DataInstance dataInstance,
            GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            // Raised before any login prompt, so listeners learn of the request even if the login
            // is then cancelled.
            this.GetElementsStarted?.Invoke(this, new DataInstanceEventArgs(dataInstance));

            Logger.WriteVerbose("Obtaining elements from the data adapter.");

            // The single bool selects the two-argument ExecuteActionAsync, so cancellation is
            // rethrown while other data adapter errors are shown and end the call with null. The
            // adapter is asked for the most current elements only for
            // GetElementsOption.MostCurrent.
            ReportElementResult result = await this.ExecuteActionAsync(
                d => d.RetrieveReportElementsAsync(dataInstance,
                    getElementsOption == GetElementsOption.MostCurrent, cancellationToken), true).ConfigureAwait(false);

            // A null result, from a cancelled login or a handled error, becomes
            // ElementAccessException.
            return result ?? throw new ElementAccessException();
        }

        public CalendarResult GetCalendars(DataInstance dataInstance)
        {
            // Data adapter errors here are shown and end the call with the default value.
            CalendarResult calendarResult = this.ExecuteAction(d => d.GetCalendars(dataInstance));

            // CalendarResultCompleted is raised with whatever was returned, including that
            // default.
            this.UpdateCalendarResult(dataInstance, calendarResult);

            return calendarResult;
        }

        public CellExplorerResult GetCellExplorerResult(IEnumerable<ReportElement> elements,
            DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            return this.ExecuteAction(d => d.GetCellExplorerResult(elements, dataInstance));
        }

        /// <summary>
        /// Capability checks ask the static adapter registry by the client's adapter id and need no
        /// login.
        /// </summary>
        public bool IsCellExplorerSupported()
        {
            int dataAdapterId = this.client.GetDataAdapterId();
            return ElvaVio.Reporting.DataAdapter.DataAdapter.IsCellExplorerSupported(dataAdapterId);
        }

        public bool IsLabelSuppressionSupported()
        {
            return ElvaVio.Reporting.DataAdapter.DataAdapter.IsLabelSuppressionSupported(this.client.GetDataAdapterId());
        }

        public bool AreReportGroupsSupported()
        {
            return ElvaVio.Reporting.DataAdapter.DataAdapter.AreReportGroupsSupported(this.client.GetDataAdapterId());
        }

        public bool AreComponentDatesSupported()
        {
            return ElvaVio.Reporting.DataAdapter.DataAdapter.AreComponentDatesSupported(this.client.GetDataAdapterId());
        }

        /// <summary>
        ///     Validates the existing credential.
        /// </summary>
        internal bool ValidateCredential()
        {
            // Throws unless an adapter already holds a credential.
            if (this.dataAdapter?.Credential == null)
            {
                throw new InvalidOperationException("No credential exists.");
            }

            Logger.WriteVerbose("Validating the data adapter's credential.");

            // revalidateCredential makes the adapter re-check its credential even when no login
            // seems needed; the lambda then reports whether one is still needed. Errors are shown
            // rather than thrown.
            return this.ExecuteAction(d => !this.NeedToLogin(), false, true, false, true);
        }

        private T ExecuteAction<T>(Func<DataAdapter, T> action)
        {
            // Errors are shown and swallowed, session time is committed, and cancellation ends the
            // call quietly.
            return this.ExecuteAction(action, false);
        }

        private Task<T> ExecuteActionAsync<T>(Func<DataAdapter, Task<T>> action, bool throwOnCanellation = false)
        {
            // Errors are shown instead of rethrown and session time is committed; only the
            // cancellation handling can be chosen.
            return this.ExecuteActionAsync(action, false, true, throwOnCanellation);
        }

        private T ExecuteAction<T>(Func<DataAdapter, T> action,
            bool handleLoginExceptionsOnly, bool throwOnCancellaiton = false, DataAdapterOperationToken operationToken = null)
        {
            return this.ExecuteAction(action, handleLoginExceptionsOnly, true, throwOnCancellaiton, false, operationToken);
        }

        private T ExecuteAction<T>(Func<DataAdapter, T> action,
            bool handleLoginExceptionsOnly, bool updateSessionTimeout, bool throwOnCancellation, bool revalidateCredential = false, DataAdapterOperationToken operationToken = null)
        {
            // Runs the synchronous action as a task so its exceptions surface at the await inside
            // ExecuteActionAsync and reach the same catch blocks. The caller then blocks until the
            // result is ready.
            Func<DataAdapter, Task<T>> actionWrapper = d => Task.Factory.StartNew(() => action(d));

            return this.ExecuteActionAsync(actionWrapper, handleLoginExceptionsOnly, updateSessionTimeout,
                    throwOnCancellation, revalidateCredential, operationToken)
                .GetAwaiter().GetResult();
        }

        private async Task<T> ExecuteActionAsync<T>(Func<DataAdapter, Task<T>> action,
             bool handleLoginExceptionsOnly, bool updateSessionTimeout, bool throwOnCancellation = false, bool revalidateCredential = false, DataAdapterOperationToken operationToken = null)
        {
            if (this.client == null)
            {
                throw new InvalidOperationException(
                    "Data adapter client value is null. Call the Initialize method first.");
            }

            // Without a caller token each call gets its own, so cancellation is not shared.
            operationToken = operationToken ?? new DataAdapterOperationToken();

            bool stopRetry = false;
            bool authenticationException = false;
            bool requireNewLogin = false;
            int credentialValidationRetryCount = 0;

            // The adapter's last-active time only moves forward to the shared value, so activity
            // recorded by another session counts.
            DateTime lastActive = this.sharedSessionService.LastActive;

            if (this.dataAdapter != null && this.dataAdapter.LastActiveTime < lastActive)
            {
                this.dataAdapter.LastActiveTime = lastActive;
            }

            CredentialResult credentialResult = null;
            // Captured once before the loop; any credential entered later must belong to the same
            // user.
            ICredential existingCredential = this.dataAdapter?.Credential;
            bool validCredential = !this.NeedToLogin();

            while (!stopRetry)
            {
                bool credentialValidated = false;
                bool credentialsRevalidated = false;

                try
                {
                    // Counts every pass, including user-switch retries, but the limit is checked
                    // only after a failed validation.
                    credentialValidationRetryCount++;

                    if (this.dataAdapter != null && this.dataAdapter.LastActiveTime < lastActive)
                    {
                        this.dataAdapter.LastActiveTime = lastActive;
                    }

                    if (!validCredential)
                    {
                        // Locking on the token serialises callers that share it, so only one of
                        // them prompts. The check is repeated inside because another caller may
                        // have logged in meanwhile.
                        lock (operationToken)
                        {
                            validCredential = !this.NeedToLogin();

                            if (!validCredential)
                            {
                                // A cancelled or failed earlier call with the same token ends this
                                // one quietly.
                                if (operationToken.Canceled || operationToken.ExceptionThrown)
                                {
                                    return default(T);
                                }

                                // A timed-out session or a flagged credential makes the client ask
                                // for a new login.
                                if (this.dataAdapter?.HasSessionTimedOut(this.sharedSessionService.LastActive) ==
                                    true || this.RequiresValidation)
                                {
                                    requireNewLogin = true;
                                }

                                // preventLoginChange is true whenever a credential already
                                // existed, telling the client not to let the user change accounts.
                                credentialResult = this.GetClientCredential(operationToken, existingCredential != null,
                                    requireNewLogin);

                                // Cancellation leaves the loop so the method returns the default
                                // value, and listeners learn the credential is not valid.
                                if (operationToken.Canceled)
                                {
                                    validCredential = false;
                                    credentialResult = null;
                                    this.CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(false));
                                    break;
                                }

                                if (existingCredential != null)
                                {
                                    // A different user is rejected with a message and the client
                                    // is asked again.
                                    if (!credentialResult.Credential.UserEquals(existingCredential))
                                    {
                                        validCredential = false;
                                        credentialResult = null;

                                        this.client.HandleMessage(Strings.DataAdapterPreventUserSwitchingMessage);
                                        continue;
                                    }
                                }

                                validCredential = this.ValidateCredential(credentialResult);
                                credentialValidated = true;

                                // Each failed validation asks for a new login on the next pass.
                                if (!validCredential)
                                {
                                    // To break the potentially infinite loop
                                    if (credentialValidationRetryCount == CredentialValidationRetryLimit)
                                    {
                                        break;
                                    }

                                    requireNewLogin = true;
                                    continue;
                                }

                                // A good credential clears the shared flag so other calls stop
                                // asking for a login.
                                this.RequiresValidation = false;
                                UpdateAndCommitLastActive();

                                if (existingCredential != null &&
                                    credentialResult.Credential.UserEquals(existingCredential))
                                {
                                    // The expired credential could have been revalidated
                                    // on another thread.  If so, the existing credential
                                    // will be updated to match the revalidated one, and
                                    // the credentials will appear to be the same.  If we
                                    // explicitly re-validate credentials the CredentialValidated
                                    // event will be raised and the UI will be updated.
                                    credentialsRevalidated = true;
                                }
                            }
                        }
                    }
                    else if (revalidateCredential)
                    {
                        // Checks the adapter's current credential; on failure the next pass goes
                        // through the login branch with a new login required.
                        validCredential = this.dataAdapter.ValidateCredential();
                        credentialValidated = true;

                        if (!validCredential)
                        {
                            requireNewLogin = true;
                            continue;
                        }

                        // Cleared so a retry after a later error does not revalidate again.
                        revalidateCredential = false;
                        this.RequiresValidation = false;
                        UpdateAndCommitLastActive();
                    }

                    UpdateAndCommitLastActive();
                    var result = await action(this.dataAdapter).ConfigureAwait(false);
                    // ExceptionThrown is reset on success so the token can be reused by later
                    // calls.
                    operationToken.ExceptionThrown = false;
                    stopRetry = true;
                    return result;
                }
                catch (AuthorizationException ex)
                {
                    // This may indicate that the SOAP session is in a bad state and needs to be
                    // disposed and recreated (i.e., the user clicked Logout, so a new
                    // SOAP session is created).
                    Logger.LogException(ex);
                    this.client.HandleErrorMessage(ex.Message);
                    // Marks the credential invalid so the next pass prompts, and sets the shared
                    // flag so other calls also need a login.
                    validCredential = false;
                    this.RequiresValidation = true;

                    if (!this.RetryAfterCredentialValidationError)
                    {
                        // Set before rethrowing. When no credential was validated in this pass,
                        // CheckOnAfterAuthentication then clears credentials and raises
                        // CredentialsUpdated with false.
                        authenticationException = true;
                        throw;
                    }
                }
                catch (ConnectionException ex)
                {
                    // Possibly a temporary issue, the SOAP session is still valid so
                    // no need to reestablish a session.
                    Logger.LogException(ex);
                    this.client.HandleErrorMessage(ex.Message);

                    // With retries on, the next pass runs the action again with the credential
                    // state unchanged.
                    if (!this.RetryAfterCredentialValidationError)
                    {
                        throw;
                    }
                }
                catch (AuthenticationException)
                {
                    Logger.WriteVerbose("An authentication exception has occurred.");
                    // Handled like an authorization error, but the client gets no message.
                    validCredential = false;
                    this.RequiresValidation = true;

                    if (!this.RetryAfterCredentialValidationError)
                    {
                        authenticationException = true;
                        throw;
                    }
                }
                catch (SessionTimeoutException)
                {
                    Logger.WriteVerbose("A session timeout exception has occurred.");

                    // Beware of infinite loops.
                    this.client.OnSessionExpired();

                    // validCredential is left as it was, so the next pass goes to the login branch
                    // only if it was already false.
                    if (!this.RetryAfterCredentialValidationError)
                    {
                        throw;
                    }
                }
                catch (DataAdapterException ex) when (ex.InnerException is OperationCanceledException &&
                                                      !throwOnCancellation)
                {
                    break;
                }
                catch (OperationCanceledException) when (!throwOnCancellation) { break; }
                catch (DataAdapterException ex)
                {
                    // When every error is handled here, the message is shown and the loop ends
                    // with the default value. Otherwise the token is marked so later calls sharing
                    // it stop, and the error is rethrown.
                    if (!handleLoginExceptionsOnly)
                    {
                        Logger.LogException(ex);
                        this.client.HandleErrorMessage(ex.Message);
                        break;
                    }

                    operationToken.ExceptionThrown = true;
                    throw;
                }
                finally
                {
                    // Runs after every pass, including returns, continues and rethrows, so the
                    // client and listeners see each validation outcome.
                    this.CheckOnAfterAuthentication(credentialValidated, credentialResult, validCredential,
                        authenticationException, credentialsRevalidated);
                }
            }

            // Reached after a break: a cancellation, a handled error or the retry limit.
            return default(T);

            // Stamps the adapter with the current UTC time and, when updateSessionTimeout is set,
            // the shared session as well.
            void UpdateAndCommitLastActive()
            {
                this.dataAdapter.LastActiveTime = DateTime.UtcNow;

                if (updateSessionTimeout)
                {
                    this.sharedSessionService.SetLastActive();
                }
            }
        }

        /// <summary>
        /// If a credential was validated in this pass and one was obtained, the client gets the
        /// outcome and CredentialsUpdated is raised, unless the same user was revalidated.
        /// Otherwise an invalid credential clears the client's shared credentials and the adapter's
        /// credentials but keeps the adapter. CredentialsUpdated(false) is then raised only after a
        /// rethrown authentication or authorization error.
        /// </summary>
        private void CheckOnAfterAuthentication(bool credentialValidated,
            CredentialResult credentialResult, bool validCredential, bool authenticationException, bool credentialsRevalidated)
        {
            if (credentialValidated && credentialResult != null)
            {
                this.client.OnAfterAuthentication(validCredential, credentialResult.Credential);

                if (!credentialsRevalidated)
                {
                    this.CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(validCredential));
                }
            }
            else if (!validCredential)
            {
                this.CleanUpInternal(true, false);

                if (authenticationException)
                {
                    this.CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(false));
                }
            }
        }

        /// <summary>
        /// Returns null and marks the token cancelled when the client gives no credential or no
        /// adapter can be created.
        /// </summary>
        private CredentialResult GetClientCredential(DataAdapterOperationToken operationToken, bool preventLoginChange, bool requireNewLogin)
        {
            int dataAdapterId = this.client.GetDataAdapterId();

            IEnumerable<LoginProvider> loginProviders =
                    ElvaVio.Reporting.DataAdapter.DataAdapter.GetLoginProviders(dataAdapterId);

            // If authentication failed during the initial data load, prevent the existing credential from being replaced,
            // or cannot delete documents after priviledge changes.
            CredentialResult credentialResult =
               this.client.GetCredential(loginProviders, preventLoginChange, requireNewLogin);

            if (credentialResult?.Credential == null)
            {
                operationToken.Canceled = true;
                return null;
            }

            ConnectionInfo connectionInfo = this.client.GetConnectionInfo();

            // A new adapter is created only when none exists or the client's connection info is
            // not compatible with the current one. The credential captured earlier stays the
            // user-switch reference for the rest of the call.
            if (this.dataAdapter?.IsConnectionCompatible(connectionInfo) != true)
            {
                // CreateDataAdapter returns null on load failure; the operation then ends as
                // cancelled.
                this.dataAdapter = this.CreateDataAdapter(connectionInfo);

                if (this.dataAdapter == null)
                {
                    operationToken.Canceled = true;
                    return null;
                }

                // The handler is attached once, right after each adapter is created here.
                this.dataAdapter.ElementResultCompleted += (sender, e) =>
                {
                    if (!this.getElementsTaskCompletionSource.Task.IsCompleted)
                    {
                        this.getElementsTaskCompletionSource.TrySetResult(true);
                    }

                    if (e.NewResult != null)
                    {
                        // Raise NewCalendarResult only if we are sure that we haven't disposed the Soap client.
                        this.UpdateCalendarResult(e.Instance,
                            CalendarResult.FromElementResult(e.NewResult));

                    }

                    //  Do not raise the Element Result completed event if authentication exception was thrown
                    //  during the background get elements.  The UI will automatically request a new credential 
                    //  when the user requests access to an instance.  We do not want the UI to be bothered when the
                    //  users is not currently working with the instance.
                    if (e.Exception is AuthenticationException)
                    {
                        return;
                    }

                    this.ElementResultCompleted?.Invoke(sender,
                        new ElementResultCompletedEventArgs(e.HasChanges, e.IsDefinitiveResult,
                            e.Instance, e.NewResult, e.Success, e.Exception));
                };
            }

            return credentialResult;
        }

        private bool RequiresValidation
        {
            // CompareExchange with equal value and comparand acts as an atomic read, since it
            // writes 1 only where 1 already is.
            get => Interlocked.CompareExchange(ref this.requiresValidation, 1, 1) == 1;
            set => Interlocked.Exchange(ref this.requiresValidation, value ? 1 : 0);
        }

        private bool NeedToLogin()
        {
            // A login is needed when there is no adapter or client, the flag is set, the adapter
            // lacks credentials, or its session has timed out against the shared last-active time.
            return this.dataAdapter == null || this.client == null ||
                   this.RequiresValidation || this.dataAdapter.RequiresCredentials() ||
                   this.dataAdapter.HasSessionTimedOut(this.sharedSessionService.LastActive);
        }

        private bool ValidateCredential(CredentialResult credentialResult)
        {
            if (this.dataAdapter == null)
            {
                return false;
            }

            bool result = this.dataAdapter.ValidateCredential(credentialResult.Credential);

            // A stored credential fails without a message; the caller then prompts with
            // requireNewLogin set.
            if (!result && !credentialResult.FromPersistentStore)
            {
                this.client.HandleErrorMessage(string.Format(CultureInfo.CurrentCulture,
                    Strings.AuthenticationFailedError));
            }

            return result;
        }

        private DataAdapter CreateDataAdapter(ConnectionInfo connectionInfo)
        {
            int dataAdapterId = this.client.GetDataAdapterId();

            try
            {
                return ElvaVio.Reporting.DataAdapter.DataAdapter.CreateInstance(connectionInfo, dataAdapterId);
            }
            catch (DataAdapterException)
            {
                this.client.HandleErrorMessage(Strings.DataAdapterLoadFailureMessage);
                return null;
            }
        }

        /// <summary>
        /// Raised with this manager as sender, for GetCalendars results and for calendars derived
        /// from background element results.
        /// </summary>
        private void UpdateCalendarResult(DataInstance dataInstance, CalendarResult calendarResult)
        {
            this.CalendarResultCompleted?.Invoke(this, new CalendarResultCompletedEventArgs(calendarResult, dataInstance));
        }
    }
}
