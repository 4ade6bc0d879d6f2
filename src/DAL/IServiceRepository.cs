/*
 * Service repository: unique lookup by mapped id, services acceptable between two accountable
 * participants or between an accessor group and a participant, lists of related active cards,
 * organizations, account types and accessor groups, and a check for use in active scheduled tasks.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
	public interface IServiceRepository : IRepository<Service>
	{
		Service GetUniqueFromMapping(string mappedId);
		ICollection<Service> GetAcceptableServices(Accountable participant1, Accountable participant2);
		ICollection<Service> GetAcceptableServices(AccessorGroup accessorGroup, Accountable participant);
		IList<string> GetActiveCardsRelated(Service service);
		IList<string> GetActiveOrganizationsRelated(Service service);
		IList<string> GetActiveAccountTypesRelated(Service service);
		IList<string> GetActiveAccessorGroupsRelated(Service service);
		bool IsInActiveScheduledTasks(Service service);
	}
}
