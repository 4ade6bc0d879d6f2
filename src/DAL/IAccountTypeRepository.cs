/*
 * Account type repository that lists, as strings, the active operations, organizations, cards and
 * accessor groups related to a given account type.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IAccountTypeRepository : IRepository<AccountType>
    {
        IList<string> GetActiveOperationsRelated(AccountType accountType);
        IList<string> GetActiveOrganizationsRelated(AccountType accountType);
        IList<string> GetActiveCardsRelated(AccountType accountType);
        IList<string> GetActiveAccessorGroupsRelated(AccountType accountType);
    }
}
