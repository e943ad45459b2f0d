/*
 * Implements a data adapter that answers from fixed in-memory data, with credential checks driven
 * by special user names. ValidateCredentialInternal picks a behavior by user name: throwing a
 * given exception, allowing a single use, failing a set number of times before succeeding, or
 * switching the element order. A successful check fills dataInstances from MockUtilities, choosing
 * the session test set by connection URI. GetDataInstancesInternal runs validation on demand while
 * no instances are loaded. Element requests build a new MockReportElementAggregator each time and
 * attach an organization hierarchy, and calendars are regrouped from CalendarProvider output. The
 * counters and the alternate-order flag persist for the life of the adapter instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    [DataAdapter(MockUtilities.DataAdapterId, MockUtilities.DataAdapterName)]
    public class MockDataAdapter : DataAdapter
    {
        /// <summary>
        /// ValidateCredentialInternal switches on these user names. BadUserName matches no case, so
        /// it falls to the default branch and fails.
        /// </summary>
        public const string ValidUserName = "MockUser";
        public const string ValidUserPassword = "TopSecret";
        public const string BadUserName = "WrongUser";
        public const string BadUserPassword = "WrongPassword";
        public const string AuthenticationExceptionUserName = "AuthenticationExceptionUser";
        public const string AuthorizationExceptionUserName = "AuthorizationExceptionUser";
        public const string SessionTimeoutExceptionUserName = "SessionTimeoutExceptionUser";
        public const string SingleUseCredentialUserName = "SingleUseCredential";
        public const string InvalidToken = "InvalidMockToken";
        public const string ParallelUserName = "ParallelUser";
        public const string ParallelPassword = "ParallelPassword";
        public const string AlternateElementsOrderUserName = "SpecialElementsOrderUserName";

        /// <summary>
        /// The parallel user throws AuthenticationException this many times, counted per adapter
        /// instance, before it succeeds.
        /// </summary>
        private const int ParallelRetries = 2;
        /// <summary>
        /// Stays null until a validation succeeds. The single-use case clears it, and
        /// GetDataInstancesInternal validates again while it is null.
        /// </summary>
        private IEnumerable<DataInstance> dataInstances;
        /// <summary>
        /// Counts every call to ValidateCredentialInternal, including ones that fail or throw. Only
        /// the single-use user reads this count.
        /// </summary>
        private int validateCalls;
        private int parallelCounter;
        /// <summary>
        /// Set by the alternate-order user and never cleared. Every later aggregator built by this
        /// adapter uses the alternate provider order.
        /// </summary>
        private bool useElementsAlternateOrder;

        public override int Id => MockUtilities.DataAdapterId;

        private void IncrementParallelCounter()
        {
            Interlocked.Increment(ref this.parallelCounter);
        }

        public override bool ValidateCredential()
        {
            return ValidateCredentialInternal(Credential);
        }

        protected override bool ValidateCredentialInternal(ICredential credential)
        {
            // The count rises before the null check, so even a null credential counts toward the
            // single-use limit.
            this.validateCalls++;

            if (credential == null)
            {
                return false;
            }

            var userCredential = credential as UserCredential;
            // Non-user credentials keep this value unless their token equals InvalidToken. The
            // single-use case also keeps it.
            var result = credential.IsValid();
            if (userCredential != null)
            {
                // A null password fails before the name switch, so the exception-throwing users
                // return false instead of throwing.
                if (userCredential.Password == null)
                {
                    return false;
                }

                switch (userCredential.UserName)
                {
                    case AuthenticationExceptionUserName:
                        throw new AuthenticationException();
                    case AuthorizationExceptionUserName:
                        throw new AuthorizationException();
                    case SessionTimeoutExceptionUserName:
                        throw new SessionTimeoutException();
                    case SingleUseCredentialUserName:
                        // Succeeds only on the first validation made on this adapter. On that call
                        // it clears dataInstances, which the success branch below refills if
                        // IsValid() returned true.
                        if (this.validateCalls > 1)
                        {
                            throw new AuthenticationException();
                        }

                        this.dataInstances = null;
                        break;
                    case ValidUserName:
                        // Ordinal comparison, so the password must match exactly, including case.
                        result = userCredential.Password.Equals(ValidUserPassword, StringComparison.Ordinal);
                        break;
                    case ParallelUserName:
                        result = this.ValidateParallelUser(userCredential);
                        break;
                    case AlternateElementsOrderUserName:
                        // The password is not checked for this user; any non-null password passes.
                        this.useElementsAlternateOrder = true;
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            else
            {
                var tokenCredential = credential as TokenCredential;
                // For a credential that is neither a user nor a token credential, ?. yields null,
                // which never equals InvalidToken, so the IsValid() result stands.
                if (tokenCredential?.Token == InvalidToken)
                {
                    return false;
                }
            }

            if (result)
            {
                // The choice is made again on each successful validation. A connection whose URI
                // has the session test prefix gets instances with a 150 ms timeout.
                this.dataInstances = ConnectionInfo.IsSessionTestConnection() ? MockUtilities.SessionTestDataInstances : MockUtilities.DataInstances;
            }

            return result;
        }

        private bool ValidateParallelUser(UserCredential userCredential)
        {
            if (!userCredential.Password.Equals(ParallelPassword, StringComparison.Ordinal))
            {
                return false;
            }

            // Worked example with the right password: counter 0 increments to 1 and throws; 1
            // increments to 2 and throws; at 2 the check fails and the call returns true. So the
            // third attempt succeeds.
            if (this.parallelCounter < ParallelRetries)
            {
                IncrementParallelCounter();
                throw new AuthenticationException();
            }

            return true;
        }

        protected override IEnumerable<DataInstance> GetDataInstancesInternal()
        {
            // If validation fails, dataInstances stays null and null is returned. Exceptions
            // thrown by validation propagate to the caller.
            if (this.dataInstances == null)
            {
                this.ValidateCredential();
            }

            return this.dataInstances;
        }

        protected override ReportElementResult GetReportElements(DataInstance dataInstance)
        {
            return this.GetReportElements(dataInstance, false);
        }

        protected override Task<ReportElementResult> GetReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken)
        {
            // Runs the synchronous overload on a thread-pool thread.
            return Task.Run(() => this.GetReportElements(dataInstance, forceRefresh));
        }

        protected override ReportElementResult GetReportElements(DataInstance dataInstance, bool forceRefresh)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // A fresh aggregator is created for each request, using the current alternate-order
            // flag and the providers that opt out of caching.
            var reportElementAggregator = new MockReportElementAggregator(Credential, ConnectionInfo, this.useElementsAlternateOrder);
            var elementResult = reportElementAggregator.GetElements(dataInstance);
            elementResult.HierarchyResult = CreateHierarchyResult(elementResult);
            // Completion is raised before the result is returned to the caller.
            OnReportElementResultCompleted(dataInstance, dataInstance.Id, false, true, elementResult, true, null);

            return elementResult;
        }

        /// <summary>
        /// The organization hierarchy handed on with the elements: the levels, each reporting in
        /// the first currency, which is also the corporate currency.
        /// </summary>
        private static HierarchyResult CreateHierarchyResult(ReportElementResult elements)
        {
            // The type identity (Currency, 7) selects the node filled by CurrencyProvider. Its
            // first child's value is cast to ReportElement and used for every level.
            var currency = (ReportElement)elements.GetElementTypeNode(new MockReportElementTypeIdentity(EntityType.Currency, 7)).FirstChild.Value;
            // Every descendant of the (Level, 2) node, which holds the six elements from
            // LevelsProvider.
            var levels = elements.GetElementTypeNode(new MockReportElementTypeIdentity(EntityType.Level, 2)).Descendants.Select(n => (ReportElement)n.Value);
            // Each level's key is rebuilt from its Id and element type, and all keys map to the
            // same currency object.
            return new HierarchyResult(currency, levels.ToDictionary(l => (IOrganizationHierarchyIdentity)MockReportElementIdentity.Create(((MockReportElementIdentity)l.Id).Id, l.ElementType), l => currency));
        }

        protected override ReportValueResult GetValuesInternal(DataInstance dataInstance, ReportValueRequest request,
            CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // No values are computed. The result comes from a builder seeded only with the request
            // properties, and dataInstance, calendarResult and the token go unused.
            return new ReportValueResultBuilder(request.RequestProperties).Result;
        }

        public override Identity CreateIdentity(XElement element)
        {
            GeneralUtility.CheckNotNull(element, nameof(element));

            // The XML element's local name picks the identity type. An unrecognized name returns
            // null rather than throwing.
            switch (element.Name.LocalName)
            {
                case "mockElement":
                    return MockReportElementIdentity.FromXml(element);
                case "group":
                    return MockReportElementGroupIdentity.FromXml(element);
                case "instance":
                    return DataInstanceIdentity.FromXml(element);
                case "type":
                    return MockReportElementTypeIdentity.FromXml(element);
                case "calendarId":
                    return SimpleCalendarIdentity.FromXml(element);
                case "calendarElement":
                    return MockCalendarElementIdentity.FromXml(element);
                default:
                    return null;
            }
        }

        public override ConnectionInfo CreateConnectionInfo()
        {
            return new ConnectionInfo();
        }

        protected override CalendarResult GetCalendarsInternal(DataInstance instance)
        {
            // Built with the default apiCallOrder 0; only ReportCalendarElement values from the
            // tree are kept.
            var calendarElements = new CalendarProvider(Credential, ConnectionInfo)
                                       .GetElementTree(instance)
                                       .Select(n => n.Value)
                                       .OfType<ReportCalendarElement>();
            // Groups by CalendarId. With the fixed data this gives two groups, cal1 and cal2, with
            // five elements each, and therefore two SourceCalendars. A session test connection
            // gives none.
            var calendarGroups = calendarElements.GroupBy(e => (e.Id as CalendarElementIdentity).CalendarId);
            List<SourceCalendar> sourceCalendars = new List<SourceCalendar>();
            foreach(var calendars in calendarGroups)
            {
                sourceCalendars.Add(new SourceCalendar(calendars.Key, null, null, calendars));
            }

            return new CalendarResult(sourceCalendars);
        }

        protected override IReportSettings GetReportSettings()
        {
            // A new settings object is created on each call, so UseLevelCurrency starts at its
            // default of true.
            return new MockReportSettings(MockUtilities.DataAdapterId);
        }

        /// <summary>
        /// Gets the mock report element tree.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        public ReportElementResult GetMockReportElementTree(DataInstance dataInstance)
        {
            // Public entry point that gives the same result as GetReportElements with forceRefresh
            // false.
            return GetReportElements(dataInstance, false);
        }
    }
}
