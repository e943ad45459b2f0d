/*
 * Caches the flat currency list in a SQLite database for the generic element cache handler.
 * StoreInternal writes the built-in currency entity with the response's sequence number and one
 * element row per currency, and Retrieve reads those rows back into Currency objects carrying Id,
 * Code and Description. Currencies have no hierarchy, so every row is stored without a parent.
 */
namespace ElvaVio.Planning.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Threading.Tasks;
    
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    
    internal class CurrencyResponseCacheHandler : ElementResponseCacheHandler<CurrencyResponse, CurrencyRequest>
    {
        public CurrencyResponseCacheHandler(string databaseFilePath) 
            : base(databaseFilePath)
        { }

        public CurrencyResponseCacheHandler()
        {
        }

        /// <summary>
        /// The request is checked for null but not otherwise used; every stored currency row is
        /// returned.
        /// </summary>
        protected override CurrencyResponse Retrieve(CurrencyRequest request, SQLiteConnection connection)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var output = new CurrencyOutput();
            using (PlanningDbContext planningDbContext = GetPlanningDbContext(connection))
            {
                foreach (var currencyElement in GetElements(planningDbContext, ModelElementType.Currency))
                {
                    output.Currencies.Add(CreateCurrency(currencyElement));
                }
            }

            return new CurrencyResponse
            {
                Output = output,
                Success = true
            };
        }

        protected override async Task StoreInternal(SQLiteConnection connection, CurrencyResponse response)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            var currencyEntity = Entity.GetKnownEntity(BuiltInEntityId.Currency);
            // The entity itself is the built-in definition; only its sequence number is taken from
            // the response.
            currencyEntity.SequenceNumber = response.Output.CurrencyContainer.SequenceNumber;

            await DatabaseQueryHelper.InsertEntities(
                connection,
                new[]
                {
                    currencyEntity,
                })
                .ConfigureAwait(false);

            await DatabaseQueryHelper.InsertElements(
                connection,
                GetModelElements(response.Output.Currencies, currencyEntity.Id, 0))
                .ConfigureAwait(false);
        }

        protected override bool ShouldResponseBeCached(CurrencyResponse response)
        {
            // A null response or Output yields null, which is not equal to false, so such
            // responses are never cached.
            return response?.Output?.Currencies.IsNullOrEmpty() == false;
        }

        /// <summary>
        /// Unlike the account and attribute versions there is no recursion, so parentId stays null
        /// and three currencies starting at 0 get sort orders 0, 1 and 2.
        /// </summary>
        private static IEnumerable<Element> GetModelElements(ICollection<Currency> currencies, string entityId, int sortOrder, string parentId = null)
        {
            foreach (Currency currency in currencies)
            {
                var element = CreateElement(currency, entityId, sortOrder++, parentId);
                element.Description = currency.Description;
                element.Code = currency.Code;
                yield return element;
            }
        }

        private static Currency CreateCurrency(Element element)
        {
            return new Currency
                    {
                        Id = element.Id,
                        Code = element.Code,
                        Description = element.Description,
                    };
        }
    }
}
