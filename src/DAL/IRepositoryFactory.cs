/*
 * Single access point to the typed repositories, with one property per entity area and a generic
 * GetRepository for other entity types.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
	public interface IRepositoryFactory
	{
		ICardAccessorRepository CardAccessor { get; }
		IServiceRepository Service { get; }
		IServiceRequestRepository ServiceRequest { get; }
		IExternalServiceRequestRepository ExternalServiceRequest { get; }
		IOrganizationRepository Organization { get; }
		IAccessorGroupRepository AccessorGroup { get; }
		IAccountTypeRepository AccountType { get; }
		IClientRepository Client { get; }
		IRegisteredServerRepository RegisteredServer { get; }
		ICounterTypeRepository CounterType { get; }
		IScheduledTaskRepository ScheduledTask { get; }
		IAccessorRepository Accessor { get; }

		/// <summary>
		/// Uses the same constraint as IRepository, so any class implementing IEntity can be
		/// requested.
		/// </summary>
		IRepository<T> GetRepository<T>() where T : class, IEntity;
	}
}
