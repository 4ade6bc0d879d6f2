/*
 * Counter type repository listing related active cards, organizations, account types and accessor
 * groups as strings, plus batch lookup by names.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
	public interface ICounterTypeRepository : IRepository<CounterType>
	{
		IList<string> GetActiveCardsRelated(CounterType counterType);
		IList<string> GetActiveOrganizationsRelated(CounterType counterType);
		IList<string> GetActiveAccountTypesRelated(CounterType counterType);
		IList<string> GetActiveAccessorGroupsRelated(CounterType counterType);
		IList<CounterType> GetByNames(ICollection<string> names);
	}
}
