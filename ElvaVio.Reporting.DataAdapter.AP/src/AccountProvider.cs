/*
 * Builds the accounts branch of the classification tree from one account request to the planning
 * service. GetElementTree fetches the account hierarchy without attributes or formulas and hangs
 * it under a typed Accounts root. It then hands each kept top-level account to AddChildAccounts,
 * which walks the hierarchy recursively. Depending on its code, depth and children, each account
 * becomes either a group node (the shared GL Accounts group, a folder, or a top-level coded
 * account with children) or an AccountElement node.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.DataAccess;

    /// <summary>
    /// Provides accounts to the classification tree.
    /// </summary>
    public class AccountProvider : PlanningElementProvider
    {
        /// <summary>
        /// Together with the two names below, this identifies the top-level general ledger account
        /// in IsGeneralLedgerNode. Any one of the three can match, but only for an account without
        /// a code.
        /// </summary>
        private const int GeneralLedgerNodeId = 2147483645;
        private const string GeneralLedgerNodeName = "GL";
        private const string GeneralLedgerAccountsNodeName = "GL Accounts";

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountProvider"/> class.
        /// </summary>
        /// <param name="provider"><see cref="PlanningDataProvider"/> which will be used to fetch planning data.</param>
        /// <param name="sortOrder">The order of this provider's nodes in the resulting classification tree.</param>
        public AccountProvider(PlanningDataProvider provider, int sortOrder)
            : base(provider, sortOrder)
        {
        }

        /// <summary>
        /// Fetches all accounts and returns it as a tree, where group nodes denote folders and
        /// accounts are leaves.
        /// </summary>
        /// <param name="dataInstance">Planning instance which will be used to fetch data.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The root node of a group node tree with all accounts.</returns>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "The nodes are not disposed on purpose. They must stay alive while the report is rendering.")]
        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            // Attributes and formulas are left out because the tree only needs the hierarchy,
            // names, codes and types.
            var request = new AccountRequest
            {
                Include = new AccountInclude
                {
                    IncludeAttributes = false,
                    IncludeFormulas = false,
                },
            };

            var response = await
                this.PlanningDataProvider
                .SubmitAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            // A missing response or an empty account list yields null rather than an empty root,
            // so callers must cope with a missing accounts branch.
            if (response == null || response.Output.Accounts.IsNullOrEmpty())
            {
                return null;
            }

            var rootGroup = new ReportElementTypeGroup(new PlanningElementTypeIdentity(EntityType.Account), Strings.AccountsGroupName);
            var rootNode = new ReportElementNode(rootGroup);

            foreach (Account account in response.Output.Accounts)
            {
                // A NotInUseType account is kept only when it has child accounts. Every other type
                // is always kept, so an unused root without children adds no empty branch.
                if (account.AccountType != AccountType.NotInUseType // system root accounts like (Operational metrics, Statistics etc)
                    || account.Accounts.Any())
                {
                    this.AddChildAccounts(rootNode, account, IsGeneralLedgerNode(account), isFirstLevelNode: true);
                }
            }

            return rootNode;
        }

        private static bool IsGeneralLedgerNode(Account account)
        {
            // An account with a code is never treated as the GL node, even when it is named GL.
            // Names are compared ignoring case, so "gl accounts" also matches.
            return string.IsNullOrEmpty(account.Code) &&
                   (account.Id.Equals(GeneralLedgerNodeId) ||
                    account.Name.Equals(GeneralLedgerNodeName, StringComparison.OrdinalIgnoreCase) ||
                    account.Name.Equals(GeneralLedgerAccountsNodeName, StringComparison.OrdinalIgnoreCase));
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "The nodes are not disposed on purpose. They must stay alive while the report is rendering.")]
        private void AddChildAccounts(ReportElementNode parentNode, Account parentResponseAccount, bool isGeneralLedgerNode, bool isFirstLevelNode)
        {
            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }

            if (parentResponseAccount == null)
            {
                throw new ArgumentNullException("parentResponseAccount");
            }

            if (string.IsNullOrEmpty(parentResponseAccount.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "parentResponseAccount");
            }

            ReportElementNode newNode;

            // The GL account is replaced by a shared group with a fixed identity and a localized
            // name. Its own Id and Name are not used for the node, but its children are still
            // added beneath it.
            if (isGeneralLedgerNode)
            {
                var glAccountsGroup = new ReportElementGroup(new StringEntityIdentity("GLAccounts.GroupId"), Strings.GLAccountsGroupName)
                {
                    CanAddToTheReport = true,
                };

                newNode = this.AppendChild(parentNode, glAccountsGroup);
            }
            else if (string.IsNullOrEmpty(parentResponseAccount.Code))
            {
                // Only folders below the first level that have children can be added to the
                // report. For example, a top-level folder with children gives false, a
                // second-level folder with three children gives true, and a second-level folder
                // with none gives false.
                bool canAddToTheReport = !isFirstLevelNode && parentResponseAccount.Accounts != null && parentResponseAccount.Accounts.Any();
                var folder = new ReportElementGroup(new StringEntityIdentity(parentResponseAccount.Id.ToString(CultureInfo.InvariantCulture)), parentResponseAccount.Name)
                {
                    CanAddToTheReport = canAddToTheReport,
                };

                newNode = this.AppendChild(parentNode, folder);
            }
            else
            {
                // Coded accounts with children at the top level become non-addable groups. Deeper
                // coded accounts become AccountElement nodes even when they have children, and
                // those children are then appended under the element.
                if (isFirstLevelNode && parentResponseAccount.Accounts?.Any() == true)
                {
                    var accountGroup = new ReportElementGroup(new StringEntityIdentity(parentResponseAccount.Id.ToString(CultureInfo.InvariantCulture)), parentResponseAccount.Name)
                    {
                        CanAddToTheReport = false,
                    };

                    newNode = this.AppendChild(parentNode, accountGroup);
                }
                else
                {
                    var childNode = new AccountElement(parentResponseAccount);
                    newNode = this.AppendChild(parentNode, childNode);
                }
            }

            // Only the first level can be the GL node or a first-level node, so every deeper call
            // passes false for both flags.
            foreach (Account childResponseAccount in parentResponseAccount.Accounts)
            {
                this.AddChildAccounts(newNode, childResponseAccount, isGeneralLedgerNode: false, isFirstLevelNode: false);
            }
        }
    }
}
