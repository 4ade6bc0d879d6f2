/*
 * Repository contract for ScheduledTask entities; it adds nothing to the generic IRepository
 * members.
 */
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IScheduledTaskRepository : IRepository<ScheduledTask>
    {
    }
}
