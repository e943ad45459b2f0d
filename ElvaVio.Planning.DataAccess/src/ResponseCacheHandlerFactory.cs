/*
 * Maps a planning data kind to its cache handler in two ways: by the request method name, giving
 * handlers built with no arguments, or by a response's runtime type, giving handlers bound to a
 * database path. Both switches cover the same seven kinds (accounts, attributes, currencies,
 * dimensions, versions, levels and time) and return null for anything else, so callers must check
 * the result.
 */
namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Planning.Client;
    using System;

    internal static class ResponseCacheHandlerFactory
    {
        public static IResponseCacheHandler Create(string requestMethodName)
        {
            // Null and empty names are rejected here, but an unknown non-empty name falls through
            // the switch and yields null instead of throwing.
            if (string.IsNullOrEmpty(requestMethodName))
                throw new ArgumentException("Value can't be null or empty", nameof(requestMethodName));

            switch (requestMethodName)
            {
                case "exportAccounts":
                    return new AccountResponseCacheHandler();
                case "exportAttributes":
                    return new AttributeResponseCacheHandler();
                case "exportActiveCurrencies":
                    return new CurrencyResponseCacheHandler();
                case "exportDimensions":
                    return new DimensionResponseCacheHandler();
                case "exportVersions":
                    return new VersionResponseCacheHandler();
                case "exportLevels":
                    return new LevelResponseCacheHandler();
                case "exportTime":
                    return new TimeResponseCacheHandler();
            }

            return null;
        }

        public static IResponseCacheHandler Create(string databasePath, Response response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // Matching uses the simple name of the runtime type, so a subclass of one of these
            // responses has a different name and gets null; the database path is passed on without
            // any check.
            switch (response.GetType().Name)
            {
                case nameof(AccountResponse):
                    return new AccountResponseCacheHandler(databasePath);
                case nameof(AttributeResponse):
                    return new AttributeResponseCacheHandler(databasePath);
                case nameof(CurrencyResponse):
                    return new CurrencyResponseCacheHandler(databasePath);
                case nameof(DimensionResponse):
                    return new DimensionResponseCacheHandler(databasePath);
                case nameof(VersionResponse):
                    return new VersionResponseCacheHandler(databasePath);
                case nameof(LevelResponse):
                    return new LevelResponseCacheHandler(databasePath);
                case nameof(TimeResponse):
                    return new TimeResponseCacheHandler(databasePath);
            }

            return null;
        }
    }
}
