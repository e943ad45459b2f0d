namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines conversion methods for various enumerations.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Converts an API representation to a <see cref="VersionOption" /> value.
        /// </summary>
        /// <param name="versionType">The version type to convert from.</param>
        /// <param name="value">The value to convert to.</param>
        /// <returns>
        /// The <see cref="VersionOption" />
        /// </returns>
        public static VersionOption FromStringValue(this VersionOption versionType, string value)
        {
            // The receiver is only used to select the overload; its value is ignored. Matching is
            // case-sensitive, so "All" yields None.
            switch (value)
            {
                case "all":
                    return VersionOption.All;
                case "single":
                    return VersionOption.Single;
                case "integration":
                    return VersionOption.Integration;
            }
            // Any unrecognized or null code maps to None rather than throwing.
            return VersionOption.None;
        }

        /// <summary>
        /// Converts a <see cref="VersionOption" /> value to its API representation.
        /// </summary>
        /// <param name="type">The type to convert from.</param>
        /// <returns>
        /// The <see cref="string" />
        /// </returns>
        public static string ToStringValue(this VersionOption type)
        {
            switch (type)
            {
                case VersionOption.All:
                    return "all";
                case VersionOption.Single:
                    return "single";
                case VersionOption.Integration:
                    return "integration";
            }
            // None has no API code and converts to an empty string, so
            // FromStringValue(ToStringValue(None)) round-trips to None.
            return string.Empty;
        }

        #region Rollup Mode

        /// <summary>
        /// Converts an API representation to a <see cref="RollupMode" /> value.
        /// </summary>
        /// <param name="mode">The mode to convert from.</param>
        /// <param name="value">The value to convert to.</param>
        /// <returns>
        /// The <see cref="RollupMode" />
        /// </returns>
        public static RollupMode FromStringValue(this RollupMode mode, string value)
        {
            // Single-letter codes; only upper case is recognized, so "r" maps to None.
            switch (value)
            {
                case "R":
                    return RollupMode.RollupOrLeaf;
                case "U":
                    return RollupMode.Uncategorized;
                case "C":
                    return RollupMode.MyImmediateChildren;
            }

            // Unknown, lower-case or null codes fall back to None.
            return RollupMode.None;
        }

        /// <summary>
        /// Converts a <see cref="RollupMode" /> value to its API representation.
        /// </summary>
        /// <param name="mode">The mode to convert from.</param>
        /// <returns>
        /// The <see cref="string" />
        /// </returns>
        public static string ToStringValue(this RollupMode mode)
        {
            switch (mode)
            {
                case RollupMode.RollupOrLeaf:
                    return "R";
                case RollupMode.Uncategorized:
                    return "U";
                case RollupMode.MyImmediateChildren:
                    return "C";
            }

            // None and undefined values produce an empty string rather than a code.
            return string.Empty;
        }

        #endregion Rollup Mode

        #region True False

        /// <summary>
        /// Converts an API representation to a <see cref="TrueFalse" /> value.
        /// </summary>
        /// <param name="trueFalse">The <see cref="TrueFalse"/> type.</param>
        /// <param name="value">The value to convert to.</param>
        /// <returns>
        /// The <see cref="TrueFalse" />
        /// </returns>
        public static TrueFalse FromStringValue(this TrueFalse trueFalse, string value)
        {
            // Only the exact lower-case words match; "True" or "1" yield None, unlike
            // XmlConvert.ToBoolean.
            switch (value)
            {
                case "false":
                    return TrueFalse.False;
                case "true":
                    return TrueFalse.True;
            }
            // Anything else, including null, maps to None.
            return TrueFalse.None;
        }

        /// <summary>
        /// Converts a <see cref="TrueFalse" /> value to its API representation.
        /// </summary>
		/// <param name="type">The <see cref="TrueFalse"/> type.</param>
        /// <returns>
        /// The <see cref="string" />
        /// </returns>
        public static string ToStringValue(this TrueFalse type)
        {
            switch (type)
            {
                case TrueFalse.True:
                    return "true";
                case TrueFalse.False:
                    return "false";
            }
            // None converts to an empty string, which is not a valid boolean literal if written as
            // is.
            return string.Empty;
        }

        #endregion True False

        #region VersionType

        /// <summary>
        /// Converts an API representation to a <see cref="VersionType" /> value.
        /// </summary>
		/// <param name="versionType">The <see cref="VersionType"/> type.</param>
        /// <param name="value">The value to convert to.</param>
        /// <returns>
        /// The <see cref="VersionType" />
        /// </returns>
        public static VersionType FromStringValue(this VersionType versionType, string value)
        {
            // Codes are upper-case with underscores; "VERSION_FOLDER" maps to Folder, not to a
            // member with the same name.
            switch (value)
            {
                case "ACTUALS":
                    return VersionType.Actuals;
                case "JOURNAL_ENTRY":
                    return VersionType.JournalEntry;
                case "PLANNING":
                    return VersionType.Planning;
                case "VERSION_FOLDER":
                    return VersionType.Folder;
            }
            // Unknown or null codes map to None.
            return VersionType.None;
        }

        /// <summary>
        /// Converts a <see cref="VersionType" /> value to its API representation.
        /// </summary>
        /// <param name="type">The <see cref="VersionType"/> type.</param>
        /// <returns>
        /// The <see cref="string" />
        /// </returns>
        public static string ToStringValue(this VersionType type)
        {
            switch (type)
            {
                case VersionType.Actuals:
                    return "ACTUALS";
                case VersionType.JournalEntry:
                    return "JOURNAL_ENTRY";
                case VersionType.Planning:
                    return "PLANNING";
                case VersionType.Folder:
                    return "VERSION_FOLDER";
            }
            // None and undefined values give an empty string.
            return string.Empty;
        }

        #endregion VersionType

        #region YesNo

        /// <summary>
        /// Converts an API representation to a <see cref="YesNo" /> value.
        /// </summary>
        /// <param name="yesNo">The <see cref="YesNo"/> type.</param>
        /// <param name="value">The value to convert to.</param>
        /// <returns>
        /// The <see cref="YesNo" />
        /// </returns>
        public static YesNo FromStringValue(this YesNo yesNo, string value)
        {
            // Here the API uses "0" and "1", not words; "yes" or "true" fall through to None.
            switch (value)
            {
                case "0":
                    return YesNo.No;
                case "1":
                    return YesNo.Yes;
            }
            // Anything other than "0" or "1", including null, maps to None.
            return YesNo.None;
        }

        /// <summary>
        /// Converts a <see cref="YesNo" /> value to its API representation.
        /// </summary>
        /// <param name="type">The <see cref="YesNo"/> type.</param>
        /// <returns>
        /// The <see cref="string" />
        /// </returns>
        public static string ToStringValue(this YesNo type)
        {
            // Example: YesNo.Yes converts to "1" and YesNo.No to "0", matching the attribute
            // format used for isUncategorized.
            switch (type)
            {
                case YesNo.Yes:
                    return "1";
                case YesNo.No:
                    return "0";
            }
            // None produces an empty string, which is why the ShouldSerialize methods above skip
            // the default value.
            return string.Empty;
        }

        #endregion YesNo

        #region ComplexType

        /// <summary>
        /// Converts an API representation to a <see cref="ComplexType" /> value.
        /// </summary>
		/// <param name="type">The <see cref="ComplexType"/> type.</param>
        /// <param name="value">The value to convert to.</param>
        /// <returns>
        /// The <see cref="ComplexType" />
        /// </returns>
        public static ComplexType FromStringValue(this ComplexType type, string value)
        {
            // "ptd" maps to PeriodToDate; matching is case-sensitive.
            switch (value)
            {
                case "timespan":
                    return ComplexType.Timespan;
                case "ptd":
                    return ComplexType.PeriodToDate;
            }
            // Unknown or null codes map to None.
            return ComplexType.None;
        }

        /// <summary>
        /// Converts a <see cref="ComplexType" /> value to its API representation.
        /// </summary>
		/// <param name="type">The <see cref="ComplexType"/> type.</param>
        /// <returns>
        /// The <see cref="string" />
        /// </returns>
        public static string ToStringValue(this ComplexType type)
        {
            switch (type)
            {
                case ComplexType.Timespan:
                    return "timespan";
                case ComplexType.PeriodToDate:
                    return "ptd";
            }
            // None and undefined values give an empty string.
            return string.Empty;
        }

        #endregion ComplexType

        #region ElementType

        /// <summary>
        /// Converts an API representation to an <see cref="ElementType" /> value.
        /// </summary>
		/// <param name="type">The <see cref="ElementType"/> type.</param>
        /// <param name="value">The value to convert to.</param>
        /// <returns>
        /// The <see cref="ElementType" />
        /// </returns>
        public static ElementType FromStringValue(this ElementType type, string value)
        {
            // Mixed-case codes such as "aAttr" must match exactly; "aattr" yields None.
            switch (value)
            {
                case "acct":
                    return ElementType.Account;
                case "aAttr":
                    return ElementType.AccountAttribute;
                case "cur":
                    return ElementType.Currency;
                case "dim":
                    return ElementType.Dimension;
                case "dAttr":
                    return ElementType.DimensionAttribute;
                case "lvl":
                    return ElementType.Level;
                case "lAttr":
                    return ElementType.LevelAttribute;
                case "time":
                    return ElementType.Time;
                case "ver":
                    return ElementType.Version;
                case "period":
                    return ElementType.CalendarPeriod;
            }
            // Unknown or null codes map to None.
            return ElementType.None;
        }

        /// <summary>
        /// Converts an <see cref="ElementType" /> value to its API representation.
        /// </summary>
		/// <param name="type">The <see cref="ElementType"/> type.</param>
        /// <returns>
        /// The <see cref="string" />
        /// </returns>
        public static string ToStringValue(this ElementType type)
        {
            switch (type)
            {
                case ElementType.Account:
                    return "acct";
                case ElementType.AccountAttribute:
                    return "aAttr";
                case ElementType.Currency:
                    return "cur";
                case ElementType.Dimension:
                    return "dim";
                case ElementType.DimensionAttribute:
                    return "dAttr";
                case ElementType.Level:
                    return "lvl";
                case ElementType.LevelAttribute:
                    return "lAttr";
                case ElementType.Time:
                    return "time";
                case ElementType.Version:
                    return "ver";
                case ElementType.CalendarPeriod:
                    return "period";
            }
            // None and undefined values give an empty string.
            return string.Empty;
        }

        #endregion ElementType
    }
}
