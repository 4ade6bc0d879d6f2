/*
 * Entity contract that takes its state from another updatable template entity.
 */
namespace Brarovo.Card.Domain.BO.DB
{
    public interface IUpdatable : IEntity
    {
        void Update(IUpdatable template);
    }
}
