/*
 * Client repository: related active cards, clients selected by notification interval type, and the
 * set of client codes.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IClientRepository : IRepository<Client>
    {
        IList<string> GetActiveCardsRelated(Client client);
        IList<Client> GetLightByNotificationPeriodType(IntervalType notificationPeriod);
        HashSet<string> GetClientCodes();
    }
}
