namespace ElvaVio.Planning.Client
{
    using System;

    /// <summary>
    /// Defines conversion extensions for the <see cref="ModelElementType" /> enum.
    /// </summary>
    public static class ModelElementTypeExtensions
    {
        /// <summary>
        /// These strings are the exact, case-sensitive codes the service uses; a switch on string
        /// compares ordinally, so "account" would not match.
        /// </summary>
        private const string AccountString = "ACCOUNT";

        private const string AttributeString = "ATTRIBUTE";

        private const string CurrencyString = "CURRENCY";

        private const string DimensionString = "DIMENSION";

        private const string LevelString = "LEVEL";

        private const string TimeString = "TIME";

        private const string UserString = "USER";

        private const string VersionString = "VERSION";

        /// <summary>
        /// Converts an API representation of an model element type to an enum.
        /// </summary>
        /// <param name="value">The API representation to convert.</param>
        /// <returns>
        /// An enum representation of the API value.
        /// </returns>
        public static ModelElementType FromStringValue(string value)
        {
            // A null value matches no case and falls through to None, the same as any unknown
            // code.
            switch (value)
            {
                case AccountString:
                    return ModelElementType.Account;

                case AttributeString:
                    return ModelElementType.Attribute;

                case CurrencyString:
                    return ModelElementType.Currency;

                case DimensionString:
                    return ModelElementType.Dimension;

                case LevelString:
                    return ModelElementType.Level;

                case TimeString:
                    return ModelElementType.Time;

                case UserString:
                    return ModelElementType.User;

                case VersionString:
                    return ModelElementType.Version;
            }

            // Unknown or new codes map to None instead of throwing, so callers must check for None
            // if they need a recognized type.
            return ModelElementType.None;
        }

        /// <summary>
        /// Converts an enumeration representation to an API representation of a model element type.
        /// </summary>
        /// <param name="type">The enum to convert.</param>
        /// <returns>
        /// An API representation of model element type.
        /// </returns>
        public static string ToStringValue(this ModelElementType type)
        {
            switch (type)
            {
                case ModelElementType.Account:
                    return AccountString;

                case ModelElementType.Attribute:
                    return AttributeString;

                case ModelElementType.Currency:
                    return CurrencyString;

                case ModelElementType.Dimension:
                    return DimensionString;

                case ModelElementType.Level:
                    return LevelString;

                case ModelElementType.Time:
                    return TimeString;

                case ModelElementType.User:
                    return UserString;

                case ModelElementType.Version:
                    return VersionString;
            }

            // None and any undefined enum value both yield an empty string, which would then be
            // written as an empty attribute.
            return string.Empty;
        }
    }
}
