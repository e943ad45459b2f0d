namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;

    /// <summary>
    /// Planning element based on an account.
    /// </summary>
    public class AccountElement : PlanningElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountElement"/> class.
        /// </summary>
        /// <param name="responseAccount">Account information.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reliable Value properties can't be null or empty.")]
        public AccountElement(Account responseAccount)
            : base(GeneralUtility.CheckNotNull(responseAccount, "responseAccount").Id.ParseAsInt(), PlanningElementType.AccountElementType, responseAccount.Name, responseAccount.Description)
        {
            // This check runs only after the base initializer has already read Id, Name and
            // Description from responseAccount.
            if (responseAccount == null)
            {
                throw new ArgumentNullException("responseAccount");
            }

            // The base constructor has already received the name by this point, but an account
            // with a null or empty name is still rejected.
            if (string.IsNullOrEmpty(responseAccount.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "responseAccount");
            }

            // The class comes from the client account type. Types the mapping does not list become
            // None.
            this.AccountClass = TranslateAccountCode(responseAccount.AccountType);
            this.Code = responseAccount.Code;
        }

        /// <summary>
        /// Specifies account type.
        /// </summary>
        public enum AccountClassType
        {
            /// <summary>
            /// Default type (unknown).
            /// </summary>
            None,

            /// <summary>
            /// The account is just a container.
            /// </summary>
            Folder,

            /// <summary>
            /// The account is a general ledger account.
            /// </summary>
            GeneralLedger,

            /// <summary>
            /// The account is a calculated cube account.
            /// </summary>
            Cube,

            /// <summary>
            /// The account is a system account.
            /// </summary>
            System,

            /// <summary>
            /// The account is an assumption account.
            /// </summary>
            Assumption,

            /// <summary>
            /// The account is a modeled account.
            /// </summary>
            Modeled,

            /// <summary>
            /// The account is a custom account.
            /// </summary>
            Custom,

            /// <summary>
            /// The account is a Cumulative Translation Adjustment account.
            /// </summary>
            CumulativeTranslationAdjustment,

            /// <summary>
            /// The account is a metric account.
            /// </summary>
            Metric,

            /// <summary>
            /// The account is a predefined account.
            /// </summary>
            Predefined,
        }

        /// <summary>
        /// Gets or sets the account type which may be: Folder, GeneralLedger, Cube
        /// or other values declared in AccounType enum.
        /// </summary>
        public AccountClassType AccountClass { get; private set; }

        /// <summary>
        /// Gets or sets the code of the account which will be displayed in the
        /// classification tree after the name (in optional brackets).
        /// </summary>
        public string Code { get; private set; }

        /// <inheritdoc />
        public override string GetLabelValue(int labelId)
        {
            // Label 1 is the account code. Every other label id is resolved by the base class.
            if (labelId == 1)
            {
                return this.Code;
            }

            return base.GetLabelValue(labelId);
        }

        /// <summary>
        /// Gets a value indicating the account name which will be displayed in the
        /// classification tree.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Name "Revenue" with Code "4000" gives "Revenue (4000)". A null code gives just
                // "Revenue".
                string codeName = this.Code == null ? string.Empty : " (" + this.Code + ")";
                return base.Name + codeName;
            }
        }

        /// <summary>
        /// Maps the client account type onto the coarser class shown in the tree. Many client types
        /// share one class.
        /// </summary>
        private static AccountClassType TranslateAccountCode(AccountType accountType)
        {
            switch (accountType)
            {
                case AccountType.AccountsType:
                    return AccountClassType.Folder;
                // Every balance sheet, income, statistical, flag and cash flow type counts as a
                // general ledger account.
                case AccountType.AccountType:
                case AccountType.AssetType:
                case AccountType.ExpenseType:
                case AccountType.LiabilityType:
                case AccountType.NonmonetaryRevenueType:
                case AccountType.StatisticalType:
                case AccountType.SystemFlagType:
                case AccountType.UserFlagType:
                case AccountType.RevenueType:
                case AccountType.EquityType:
                case AccountType.OwnerEquityType:
                case AccountType.ShareholdersEquityType:
                case AccountType.StatisticType:
                case AccountType.ResultsOfOperationsType:
                case AccountType.CashFlowIndirectType:
                case AccountType.CashFlowDirectType:
                case AccountType.IntegratedIncomeStatement:
                    return AccountClassType.GeneralLedger;
                case AccountType.CalculatedType:
                    return AccountClassType.Cube;
                case AccountType.CumulativeTranslationAdjustmentType:
                    return AccountClassType.CumulativeTranslationAdjustment;
                // CustomFlagType and NotInUseType both map to Predefined.
                case AccountType.CustomFlagType:
                    return AccountClassType.Predefined;
                case AccountType.MetricsType:
                    return AccountClassType.Metric;
                // ModeledType maps to Assumption, while ModeledFlagType maps to Modeled.
                case AccountType.ModeledType:
                    return AccountClassType.Assumption;
                case AccountType.ModeledFlagType:
                    return AccountClassType.Modeled;
                case AccountType.NotInUseType:
                    return AccountClassType.Predefined;
                case AccountType.UserDefinedType:
                    return AccountClassType.Custom;
                // Any account type not listed above, including values added to the enum later,
                // falls back to None.
                default:
                    return AccountClassType.None;
            }
        }
    }
}
