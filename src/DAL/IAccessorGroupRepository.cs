/*
 * Accessor group repository adding lookups of active operations and cards tied to a group, a check
 * for use in active scheduled tasks, and batch lookup by names.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IAccessorGroupRepository : IRepository<AccessorGroup>
    {
        IList<string> GetActiveOperationsRelated(AccessorGroup group);
        IList<string> GetActiveCardsRelated(AccessorGroup group);
        bool IsInActiveScheduledTasks(AccessorGroup group);
        IList<AccessorGroup> GetByNames(ICollection<string> names);
    }
}
