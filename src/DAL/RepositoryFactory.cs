/*
 * Builds the repositories the domain uses, each wrapped by TransactedRepository. That proxy runs
 * every call outside a running transaction in its own session and transaction, and joins the
 * running one otherwise. The constructor registers the specialized repositories and keeps them in
 * typed properties. Register also indexes each proxy by the entity type of every IRepository<X>
 * interface it implements. GetRepository<T> returns the proxy indexed under T and otherwise
 * creates, caches and returns a proxied generic Repository<T>, so specialized and generic access
 * to the same entity type share one object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Репозитории NHibernate: свои для сущностей со своими запросами, общий - для любого другого типа;
    /// вызов вне транзакции выполняется в своей транзакции
    /// </summary>
    public class RepositoryFactory : IRepositoryFactory
    {
        private readonly SessionManager sessionManager;
        /// <summary>
        /// Maps an entity type to the proxied repository for it, filled by Register and lazily by
        /// GetRepository.
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> repositories = new ConcurrentDictionary<Type, object>();

        public RepositoryFactory(SessionManager sessionManager)
        {
            this.sessionManager = sessionManager;
            // Each property keeps the proxy that Register returns, not the bare repository, so
            // calls through it are transacted too.
            CardAccessor = Register<ICardAccessorRepository>(new CardAccessorRepository(sessionManager));
            Service = Register<IServiceRepository>(new ServiceRepository(sessionManager));
            ServiceRequest = Register<IServiceRequestRepository>(new ServiceRequestRepository(sessionManager));
            ExternalServiceRequest = Register<IExternalServiceRequestRepository>(new ExternalServiceRequestRepository(sessionManager));
            Organization = Register<IOrganizationRepository>(new OrganizationRepository(sessionManager));
            AccessorGroup = Register<IAccessorGroupRepository>(new AccessorGroupRepository(sessionManager));
            AccountType = Register<IAccountTypeRepository>(new AccountTypeRepository(sessionManager));
            Client = Register<IClientRepository>(new ClientRepository(sessionManager));
            RegisteredServer = Register<IRegisteredServerRepository>(new RegisteredServerRepository(sessionManager));
            CounterType = Register<ICounterTypeRepository>(new CounterTypeRepository(sessionManager));
            ScheduledTask = Register<IScheduledTaskRepository>(new ScheduledTaskRepository(sessionManager));
            Accessor = Register<IAccessorRepository>(new AccessorRepository(sessionManager));
        }

        public virtual ICardAccessorRepository CardAccessor { get; private set; }
        public virtual IServiceRepository Service { get; private set; }
        public virtual IServiceRequestRepository ServiceRequest { get; private set; }
        public virtual IExternalServiceRequestRepository ExternalServiceRequest { get; private set; }
        public virtual IOrganizationRepository Organization { get; private set; }
        public virtual IAccessorGroupRepository AccessorGroup { get; private set; }
        public virtual IAccountTypeRepository AccountType { get; private set; }
        public virtual IClientRepository Client { get; private set; }
        public virtual IRegisteredServerRepository RegisteredServer { get; private set; }
        public virtual ICounterTypeRepository CounterType { get; private set; }
        public virtual IScheduledTaskRepository ScheduledTask { get; private set; }
        public virtual IAccessorRepository Accessor { get; private set; }

        public virtual IRepository<T> GetRepository<T>() where T : class, IEntity
        {
            // Under concurrent first calls the creation lambda may run more than once, but
            // ConcurrentDictionary keeps a single stored instance. The cast holds for registered
            // repositories because they are indexed only under interfaces they implement.
            return (IRepository<T>) repositories.GetOrAdd(typeof (T), type => TransactedRepository.Create<IRepository<T>>(new Repository<T>(sessionManager), sessionManager));
        }

        private TRepository Register<TRepository>(TRepository repository) where TRepository : class
        {
            repository = TransactedRepository.Create(repository, sessionManager);
            // GetInterfaces also returns inherited interfaces, so an IRepository<X> base of a
            // specialized interface is found.
            foreach (var type in repository.GetType().GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof (IRepository<>))
                {
                    // If two registered repositories implement IRepository<X> for the same X, the
                    // later registration replaces the earlier one.
                    repositories[type.GetGenericArguments()[0]] = repository;
                }
            }
            return repository;
        }
    }
}
