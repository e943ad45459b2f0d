using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Specifies the type of an account.
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// No type has been specified. Ignored by data providers.
        /// </summary>
        [XmlEnum("")]
        None,

        /// <summary>
        /// A leaf account from the chart of accounts.
        /// </summary>
        [XmlEnum("GL")]
        GL,

        /// <summary>
        /// An asset account.
        /// </summary>
        [XmlEnum("A")]
        Asset,

        /// <summary>
        /// A current asset account.
        /// </summary>
        [XmlEnum("B")]
        CurrentAsset,

        /// <summary>
        /// A liability and equity account.
        /// </summary>
        [XmlEnum("C")]
        LiabilityAndEquity,

        /// <summary>
        /// A system-defined account that points to another account.
        /// </summary>
        [XmlEnum("CUBE")]
        Cube,

        /// <summary>
        /// A year-to-date earnings or loss account.
        /// </summary>
        [XmlEnum("EN")]
        YearToDateEarningsLoss,

        /// <summary>
        /// A fixed asset account.
        /// </summary>
        [XmlEnum("F")]
        FixedAsset,

        /// <summary>
        /// Cost of goods sold.
        /// </summary>
        [XmlEnum("G")]
        CostOfGoodsSold,

        /// <summary>
        /// Income.
        /// </summary>
        [XmlEnum("I")]
        Income,

        /// <summary>
        /// A non-operating income account.
        /// </summary>
        [XmlEnum("J")]
        NonOperatingIncome,

        /// <summary>
        /// A cumulative translation adjustment account.
        /// </summary>
        [XmlEnum("K")]
        CumulativeTranslationAdjustment,

        /// <summary>
        /// A liability account.
        /// </summary>
        [XmlEnum("L")]
        Liability,

        /// <summary>
        /// A current liability account.
        /// </summary>
        [XmlEnum("M")]
        CurrentLiability,

        /// <summary>
        /// A consolidation percentage account.
        /// </summary>
        [XmlEnum("MI")]
        ConsolidationPercentages,

        /// <summary>
        /// A metric account.
        /// </summary>
        [XmlEnum("MT")]
        Metric,

        /// <summary>
        /// A net income account.
        /// </summary>
        [XmlEnum("N")]
        NetIncome,

        /// <summary>
        /// An asset account.
        /// </summary>
        [XmlEnum("O")]
        OtherAsset,

        /// <summary>
        /// An equity account.
        /// </summary>
        [XmlEnum("Q")]
        Equity,

        /// <summary>
        /// A long-term asset account.
        /// </summary>
        [XmlEnum("R")]
        LongTermAsset,

        /// <summary>
        /// An assumption account.
        /// </summary>
        [XmlEnum("S")]
        Assumption,

        /// <summary>
        /// A long-term liability account.
        /// </summary>
        [XmlEnum("T")]
        LongTermLiability,

        /// <summary>
        /// A modeled account.
        /// </summary>
        [XmlEnum("W")]
        Modeled,

        /// <summary>
        /// An expense account.
        /// </summary>
        [XmlEnum("X")]
        Expense,

        /// <summary>
        /// An exchange rate account.
        /// </summary>
        [XmlEnum("XR")]
        ExchangeRate,

        /// <summary>
        /// A non-operating expense account.
        /// </summary>
        [XmlEnum("Y")]
        NonOperatingExpense,

        /// <summary>
        /// A custom account, typically one that has been imported from a third party.
        /// </summary>
        [XmlEnum("Z")]
        Custom,

        // The account classes of the newer export, written by their names (for example
        // accountType="AssetType"); the data adapter groups accounts by these.
        AccountsType,
        AccountType,
        AssetType,
        CalculatedType,
        CashFlowDirectType,
        CashFlowIndirectType,
        CumulativeTranslationAdjustmentType,
        CustomFlagType,
        EquityType,
        ExpenseType,
        IntegratedIncomeStatement,
        LiabilityType,
        MetricsType,
        ModeledFlagType,
        ModeledType,
        NonmonetaryRevenueType,
        NotInUseType,
        OwnerEquityType,
        ResultsOfOperationsType,
        RevenueType,
        ShareholdersEquityType,
        StatisticalType,
        StatisticType,
        SystemFlagType,
        UserDefinedType,
        UserFlagType
    }
}
