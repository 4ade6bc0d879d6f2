/*
 * Entity contracts adding an external string id or a numeric revision.
 */
namespace Brarovo.Card.Domain.BO.DB
{
    public interface IExternal : IUpdatable
    {
        string ExternalId { get; }
    }

    public interface IRevisionEntity : IUpdatable
    {
        long Revision { get; }
    }
}
