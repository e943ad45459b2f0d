/*
 * Reads and writes the cached account tree in a SQLite database for the generic element cache
 * handler it derives from. Retrieve rebuilds the hierarchy from stored element rows and returns
 * only the parentless accounts as roots. StoreInternal writes the built-in account entity with the
 * response's sequence number, then flattens the tree depth-first into element rows owned by that
 * entity. ShouldResponseBeCached keeps responses without accounts out of the store.
 */
namespace ElvaVio.Planning.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Threading.Tasks;
    
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    
    internal class AccountResponseCacheHandler : ElementResponseCacheHandler<AccountResponse, AccountRequest>
    {
        public AccountResponseCacheHandler(string databaseFilePath) 
            : base(databaseFilePath)
        {}

        public AccountResponseCacheHandler()
        {
        }

        protected override AccountResponse Retrieve(AccountRequest request, SQLiteConnection connection)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            AccountOutput output = new AccountOutput();
            using (PlanningDbContext planningDbContext = GetPlanningDbContext(connection))
            {
                // Every account built so far, keyed by Id, so CreateAccount can find a parent; a
                // child is linked only if its parent row came earlier in the element sequence.
                var accounts = new Dictionary<string, Account>();

                foreach (Element accountElement in GetElements(planningDbContext, ModelElementType.Account))
                {
                    var account = CreateAccount(accountElement, accounts);
                    // Children are reached through their parent's Accounts list, so only roots go
                    // into the output and no account is listed twice.
                    if (accountElement.ParentId == null)
                    {
                        output.Accounts.Add(account);
                    }
                }
            }

            return new AccountResponse
            {
                Output = output,
                Success = true
            };
        }

        protected override async Task StoreInternal(SQLiteConnection connection, AccountResponse response)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // The entity row is written first, and its Id then becomes the owning entity of every
            // element row.
            var accountEntity = Entity.GetKnownEntity(BuiltInEntityId.Account);
            accountEntity.SequenceNumber = response.Output.AccountsContainer.SequenceNumber;

            await DatabaseQueryHelper.InsertEntities(
                connection,
                new[]
                {
                    accountEntity,
                })
                .ConfigureAwait(false);

            await DatabaseQueryHelper.InsertElements(
                connection,
                GetModelElements(response.Output.Accounts, accountEntity.Id, 0))
                .ConfigureAwait(false);
        }

        protected override bool ShouldResponseBeCached(AccountResponse response)
        {
            // A null response or Output makes the left side null, which is not equal to false, so
            // nothing is cached; otherwise the result follows IsNullOrEmpty on the account list.
            return response?.Output?.Accounts.IsNullOrEmpty() == false;
        }

        /// <summary>
        /// Yields each account followed by its whole subtree. The recursive call gets its own copy
        /// of sortOrder, one past the parent's, so roots A (children A1, A2) and B starting at 0
        /// get A=0, A1=1, A2=2, B=1.
        /// </summary>
        private IEnumerable<Element> GetModelElements(ICollection<Account> accounts, string entityId, int sortOrder, string parentId = null)
        {
            foreach (Account account in accounts)
            {
                var element = CreateElement(account, entityId, sortOrder++, parentId);
                element.Type = (short)account.AccountType;
                element.Code = account.Code;
                element.ShortName = account.ShortName;
                element.Description = account.Description;
                yield return element;

                foreach (Element subElement in GetModelElements(account.Accounts, entityId, sortOrder, account.Id))
                {
                    yield return subElement;
                }
            }
        }

        private static Account CreateAccount(Element element, IDictionary<string, Account> accounts)
        {
            var account = new Account
            {
                Id = element.Id,
                Name = element.Name,
                Code = element.Code,
                ShortName = element.ShortName,
                Description = element.Description,
                AccountType = (AccountType)(element.Type ?? 0),
            };

            // Dictionary.Add throws on a repeated Id.
            accounts.Add(account.Id, account);

            Account parent;
            if (element.ParentId != null && accounts.TryGetValue(element.ParentId, out parent))
            {
                parent.Accounts.Add(account);
            }

            return account;
        }
    }
}
