/*
 * Accessor repository with a single extra lookup of an accessor by external id.
 */
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IAccessorRepository : IRepository<Accessor>
    {
		Accessor GetFirstActiveOrNotDeletedByExternalId(string externalId);
    }
}
