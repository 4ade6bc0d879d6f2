/*
 * Organization repository listing active operations and clients related to an organization, and
 * checking its use in active scheduled tasks.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IOrganizationRepository : IRepository<Organization>
    {
        IList<string> GetActiveOperationsRelated(Organization organization);
		IList<string> GetActiveClientsRelated(Organization organization);
        bool IsInActiveScheduledTasks(Organization organization);
    }
}
