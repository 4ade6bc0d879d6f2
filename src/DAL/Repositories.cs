/*
 * Repositories for the card domain, built on NHibernate HQL and Criteria. ReferencesRepository
 * composes HQL from condition fragments with fixed aliases: x for a participant, tc for a group's
 * template card, c for a counter and st for a strategy. It binds parameters from an anonymous
 * object by property name. The derived repositories use it to list sorted, distinct names of
 * active entities that still reference a counter type, service, group, account type, organization
 * or client. The other repositories serve lookups for accessors, service requests, external
 * requests and registered servers, mostly through Criteria with ordering and limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Запросы о ссылках на сущность из активных (неудаленных) участников, типов счетов и групп карт
    /// </summary>
    public abstract class ReferencesRepository<T> : Repository<T> where T : class, BO.DB.IEntity
    {
        /// <summary>
        /// Условие на участника {0}: у него есть активный счетчик (свой или активного счета), удовлетворяющий условию {1} над счетчиком c
        /// </summary>
        private const string ActiveCounterCondition =
            "(exists (select c.Id from {0}.Counters c where c.IsDeleted = false and {1})" +
            " or exists (select c.Id from {0}.Accounts acc join acc.Counters c where acc.IsDeleted = false and c.IsDeleted = false and {1}))";

        protected ReferencesRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        /// <summary>
        /// Each public property of parameters fills the HQL parameter with the same name, so new {
        /// counterType } binds :counterType; collections such as arrays go through SetParameterList
        /// for in (...) clauses, and everything else through SetParameter.
        /// </summary>
        protected virtual IQuery Query(string hql, object parameters)
        {
            var query = Session.CreateQuery(hql);
            foreach (var property in parameters.GetType().GetProperties())
            {
                var value = property.GetValue(parameters);
                // Strings are not ICollection, so a single text value is bound as a scalar, while
                // an array such as clientCodes.ToArray() takes the list branch.
                if (value is System.Collections.ICollection)
                {
                    query.SetParameterList(property.Name, (System.Collections.IEnumerable) value);
                }
                else
                {
                    query.SetParameter(property.Name, value);
                }
            }
            return query;
        }

        protected static IList<string> Names<TEntity>(IEnumerable<TEntity> entities, Func<TEntity, string> name)
        {
            // Distinct, then sorted with the default string comparer, e.g. names B, A, B become A,
            // B.
            return entities.Select(name).Distinct().OrderBy(n => n).ToList();
        }

        /// <summary>
        /// Имена активных участников типа TAccountable, выполняющих условие
        /// </summary>
        protected virtual IList<string> GetActiveAccountables<TAccountable>(string condition, object parameters) where TAccountable : Accountable
        {
            // The entity name comes from the CLR type name and the alias is x, so condition must
            // refer to x; e.g. CardAccessor with "x.Group = :group" gives select x from
            // CardAccessor x where x.IsDeleted = false and x.Group = :group.
            var hql = String.Format("select x from {0} x where x.IsDeleted = false and {1}", typeof (TAccountable).Name, condition);
            return Names(Query(hql, parameters).List<TAccountable>(), x => x.DisplayableName);
        }

        protected virtual IList<string> GetActiveAccountablesWithCounter<TAccountable>(string counterCondition, object parameters)
            where TAccountable : Accountable
        {
            // ActiveCounterCondition is formatted with alias x, so counterCondition must call the
            // counter c; it matches counters held directly by the participant or inside one of its
            // non-deleted accounts.
            return GetActiveAccountables<TAccountable>(String.Format(ActiveCounterCondition, "x", counterCondition), parameters);
        }

        /// <summary>
        /// Имена активных типов счетов, у шаблонного счета которых есть активный счетчик с условием
        /// </summary>
        protected virtual IList<string> GetActiveAccountTypesWithCounter(string counterCondition, object parameters)
        {
            // Only counters held directly by the template account are checked, and the template
            // account itself must not be deleted.
            var hql = "select t from AccountType t join t.Template ta where t.IsDeleted = false and ta.IsDeleted = false" +
                      " and exists (select c.Id from ta.Counters c where c.IsDeleted = false and " + counterCondition + ")";
            return Names(Query(hql, parameters).List<AccountType>(), t => t.Name);
        }

        /// <summary>
        /// Имена активных групп карт, шаблонная карта которых выполняет условие {0} над картой tc
        /// </summary>
        protected virtual IList<string> GetActiveAccessorGroups(string templateCondition, object parameters)
        {
            // The inner join on Template drops groups without a template card; templateCondition
            // must use the alias tc.
            var hql = "select g from AccessorGroup g join g.Template tc where g.IsDeleted = false and tc.IsDeleted = false and " + templateCondition;
            return Names(Query(hql, parameters).List<AccessorGroup>(), g => g.Name);
        }

        protected virtual IList<string> GetActiveAccessorGroupsWithCounter(string counterCondition, object parameters)
        {
            // The same counter test as for participants, applied to the group's template card
            // under alias tc.
            return GetActiveAccessorGroups(String.Format(ActiveCounterCondition, "tc", counterCondition), parameters);
        }

        /// <summary>
        /// Имена активных услуг, у которых есть активное действие, выполняющее условие над действием st
        /// </summary>
        protected virtual IList<string> GetActiveOperations(string strategyCondition, object parameters)
        {
            // A service counts when at least one non-deleted strategy matches; strategyCondition
            // uses alias st.
            var hql = "select s from Service s where s.IsDeleted = false and exists (select st.Id from s.Strategies st" +
                      " where st.IsDeleted = false and " + strategyCondition + ")";
            return Names(Query(hql, parameters).List<Service>(), s => s.Name);
        }

        protected virtual bool IsInActiveScheduledTasks(string property, object entity)
        {
            // True when at least one ScheduledTask has the named property equal to entity, e.g.
            // Service, Group or Organization.
            return Count(Criteria(typeof (ScheduledTask), false).Add(Restrictions.Eq(property, entity))) > 0;
        }

        protected virtual IList<TEntity> GetByNames<TEntity>(ICollection<string> names) where TEntity : class
        {
            // A null or empty name set returns an empty list without running a query.
            if (names == null || names.Count == 0)
            {
                return new List<TEntity>();
            }
            // Exact match on Name; names that have no entity are simply absent from the result.
            return Criteria(typeof (TEntity), false).Add(Restrictions.In("Name", names.ToArray())).List<TEntity>();
        }
    }

    public class CounterTypeRepository : ReferencesRepository<CounterType>, ICounterTypeRepository
    {
        /// <summary>
        /// Counter fragment for ActiveCounterCondition: the counter c has the given type.
        /// </summary>
        private const string HasType = "c.CounterType = :counterType";

        public CounterTypeRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        /// <summary>
        /// All four lookups reuse HasType with new { counterType } and differ only in where
        /// counters are searched: cards, organizations, account type templates or group template
        /// cards.
        /// </summary>
        public virtual IList<string> GetActiveCardsRelated(CounterType counterType)
        {
            return GetActiveAccountablesWithCounter<CardAccessor>(HasType, new { counterType });
        }

        public virtual IList<string> GetActiveOrganizationsRelated(CounterType counterType)
        {
            return GetActiveAccountablesWithCounter<Organization>(HasType, new { counterType });
        }

        public virtual IList<string> GetActiveAccountTypesRelated(CounterType counterType)
        {
            return GetActiveAccountTypesWithCounter(HasType, new { counterType });
        }

        public virtual IList<string> GetActiveAccessorGroupsRelated(CounterType counterType)
        {
            return GetActiveAccessorGroupsWithCounter(HasType, new { counterType });
        }

        public virtual IList<CounterType> GetByNames(ICollection<string> names)
        {
            return GetByNames<CounterType>(names);
        }
    }

    public class ServiceRepository : ReferencesRepository<Service>, IServiceRepository
    {
        /// <summary>
        /// A counter refers to the service when its FilterItems contain the service's string upper
        /// id, or its MinValueServices or MaxValueServices contain the service Id; both values come
        /// from Parameters below.
        /// </summary>
        private const string Counts =
            "(:upperId in elements(c.FilterItems) or :id in elements(c.MinValueServices) or :id in elements(c.MaxValueServices))";

        public ServiceRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        private static object Parameters(Service service)
        {
            // The property names upperId and id match the :upperId and :id parameters in Counts.
            return new { upperId = service.GetStringUpperId(), id = service.Id };
        }

        public virtual Service GetUniqueFromMapping(string mappedId)
        {
            // UniqueResult gives null when no active service lists mappedId in its
            // ExternalMapping.
            return Query("select s from Service s where s.IsDeleted = false and :mappedId in elements(s.ExternalMapping)", new { mappedId })
                .UniqueResult<Service>();
        }

        public virtual ICollection<Service> GetAcceptableServices(Accountable participant1, Accountable participant2)
        {
            // Loads every service and filters in memory with IsAcceptableParticipants, so the cost
            // grows with the number of services.
            return GetAll().Where(service => service.IsAcceptableParticipants(participant1, participant2)).ToList();
        }

        public virtual ICollection<Service> GetAcceptableServices(AccessorGroup accessorGroup, Accountable participant)
        {
            return GetAll().Where(service => service.IsAcceptableParticipants(accessorGroup, participant)).ToList();
        }

        public virtual IList<string> GetActiveCardsRelated(Service service)
        {
            return GetActiveAccountablesWithCounter<CardAccessor>(Counts, Parameters(service));
        }

        public virtual IList<string> GetActiveOrganizationsRelated(Service service)
        {
            return GetActiveAccountablesWithCounter<Organization>(Counts, Parameters(service));
        }

        public virtual IList<string> GetActiveAccountTypesRelated(Service service)
        {
            return GetActiveAccountTypesWithCounter(Counts, Parameters(service));
        }

        public virtual IList<string> GetActiveAccessorGroupsRelated(Service service)
        {
            return GetActiveAccessorGroupsWithCounter(Counts, Parameters(service));
        }

        public virtual bool IsInActiveScheduledTasks(Service service)
        {
            return IsInActiveScheduledTasks("Service", service);
        }
    }

    public class AccessorGroupRepository : ReferencesRepository<AccessorGroup>, IAccessorGroupRepository
    {
        public AccessorGroupRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual IList<string> GetActiveOperationsRelated(AccessorGroup group)
        {
            // Groups are keys of the strategy's accessor-group maps, as in Program where each
            // group maps to an account type, hence indices; AccountTypeRepository tests the values
            // with elements.
            return GetActiveOperations("(:group in indices(st.SourceAccessorGroups) or :group in indices(st.DestinationAccessorGroups))", new { group });
        }

        public virtual IList<string> GetActiveCardsRelated(AccessorGroup group)
        {
            return GetActiveAccountables<CardAccessor>("x.Group = :group", new { group });
        }

        public virtual bool IsInActiveScheduledTasks(AccessorGroup group)
        {
            return IsInActiveScheduledTasks("Group", group);
        }

        public virtual IList<AccessorGroup> GetByNames(ICollection<string> names)
        {
            return GetByNames<AccessorGroup>(names);
        }
    }

    public class AccountTypeRepository : ReferencesRepository<AccountType>, IAccountTypeRepository
    {
        /// <summary>
        /// The format argument is the participant alias, x for cards and organizations and tc for a
        /// group's template card; only non-deleted accounts count.
        /// </summary>
        private const string HasAccount = "exists (select a.Id from {0}.Accounts a where a.IsDeleted = false and a.AccountType = :accountType)";

        public AccountTypeRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual IList<string> GetActiveOperationsRelated(AccountType accountType)
        {
            // Account types appear as values in all four strategy maps, so each map is tested with
            // elements.
            return GetActiveOperations("(:accountType in elements(st.SourceOrganizations) or :accountType in elements(st.DestinationOrganizations)" +
                                       " or :accountType in elements(st.SourceAccessorGroups) or :accountType in elements(st.DestinationAccessorGroups))",
                new { accountType });
        }

        public virtual IList<string> GetActiveOrganizationsRelated(AccountType accountType)
        {
            return GetActiveAccountables<Organization>(String.Format(HasAccount, "x"), new { accountType });
        }

        public virtual IList<string> GetActiveCardsRelated(AccountType accountType)
        {
            return GetActiveAccountables<CardAccessor>(String.Format(HasAccount, "x"), new { accountType });
        }

        public virtual IList<string> GetActiveAccessorGroupsRelated(AccountType accountType)
        {
            return GetActiveAccessorGroups(String.Format(HasAccount, "tc"), new { accountType });
        }
    }

    public class OrganizationRepository : ReferencesRepository<Organization>, IOrganizationRepository
    {
        public OrganizationRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual IList<string> GetActiveOperationsRelated(Organization organization)
        {
            // Organizations are map keys, tested with indices on both the source and destination
            // side.
            return GetActiveOperations("(:organization in indices(st.SourceOrganizations) or :organization in indices(st.DestinationOrganizations))",
                new { organization });
        }

        public virtual IList<string> GetActiveClientsRelated(Organization organization)
        {
            // Only clients still attached to the organization and not deleted are listed.
            var clients = Query("select cl from Client cl where cl.IsDeleted = false and cl.Organization = :organization", new { organization });
            return Names(clients.List<Client>(), client => client.Name);
        }

        public virtual bool IsInActiveScheduledTasks(Organization organization)
        {
            return IsInActiveScheduledTasks("Organization", organization);
        }
    }

    public class ClientRepository : ReferencesRepository<Client>, IClientRepository
    {
        public ClientRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual IList<string> GetActiveCardsRelated(Client client)
        {
            return GetActiveAccountables<CardAccessor>("x.Owner = :client", new { client });
        }

        public virtual IList<Client> GetLightByNotificationPeriodType(IntervalType notificationPeriod)
        {
            // Matches clients whose NotificationPeriods collection contains the given interval
            // type.
            return Query("select cl from Client cl where cl.IsDeleted = false and :notificationPeriod in elements(cl.NotificationPeriods)",
                new { notificationPeriod }).List<Client>();
        }

        public virtual HashSet<string> GetClientCodes()
        {
            // Projects only the Code of clients that have one; the HashSet collapses duplicate
            // codes.
            return new HashSet<string>(Criteria(false).Add(Restrictions.IsNotNull("Code"))
                .SetProjection(Projections.Property("Code")).List<string>());
        }
    }

    public class CardAccessorRepository : ReferencesRepository<CardAccessor>, ICardAccessorRepository
    {
        public CardAccessorRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual CardAccessor GetUniqueByNumber(string number)
        {
            // UniqueResult returns null when no card has the number.
            return Criteria(false).Add(Restrictions.Eq("Number", number)).UniqueResult<CardAccessor>();
        }

        public virtual IList<Guid> GetCardIdsByClientIntervalType(IntervalType intervalType)
        {
            // The join on Owner excludes cards without an owner; only Ids are returned.
            return Query("select c.Id from CardAccessor c join c.Owner o where c.IsDeleted = false and :intervalType in elements(o.NotificationPeriods)",
                new { intervalType }).List<Guid>();
        }

        public virtual IList<CardAccessor> GetCardsByClientCodes(ICollection<string> clientCodes)
        {
            // Null or empty codes return an empty list without a query, so the in (...) clause is
            // never empty.
            if (clientCodes == null || clientCodes.Count == 0)
            {
                return new List<CardAccessor>();
            }
            // The codes are passed as an array, so Query binds them with SetParameterList.
            return Query("select c from CardAccessor c join c.Owner o where c.IsDeleted = false and o.Code in (:clientCodes)",
                new { clientCodes = clientCodes.ToArray() }).List<CardAccessor>();
        }
    }

    public class AccessorRepository : Repository<Accessor>, IAccessorRepository
    {
        public AccessorRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual Accessor GetFirstActiveOrNotDeletedByExternalId(string externalId)
        {
            // No ordering is added, so the database decides which match comes first.
            var accessors = Criteria(false).Add(Restrictions.Eq("ExternalId", externalId)).List<Accessor>();
            // An Active accessor is preferred; otherwise the first match of any status is
            // returned, and null when none has the external id.
            return accessors.FirstOrDefault(accessor => accessor.Activity == ActivityStatus.Active) ?? accessors.FirstOrDefault();
        }
    }

    public class ServiceRequestRepository : Repository<ServiceRequest>, IServiceRequestRepository
    {
        public ServiceRequestRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual IList<ServiceRequest> GetLastActiveByAccessor(Accessor accessor, bool includeNotAbortable, int number)
        {
            // Only Processed requests in which the accessor is source or destination are included.
            var criteria = Criteria(false)
                .Add(Restrictions.Eq("Status", ServiceRequestStatus.Processed))
                .Add(Restrictions.Or(Restrictions.Eq("Source", accessor), Restrictions.Eq("Destination", accessor)));
            if (!includeNotAbortable)
            {
                criteria.Add(Restrictions.Eq("IsAbortable", true));
            }
            // Newest first by Time, with ties broken by OrderIndex descending, limited to number
            // rows; e.g. number 1 returns only the latest request.
            return criteria.AddOrder(Order.Desc("Time")).AddOrder(Order.Desc("OrderIndex")).SetMaxResults(number).List<ServiceRequest>();
        }

        public virtual ServiceRequest GetLastActiveAbortableByAccessor(Accessor accessor)
        {
            // Null when the accessor has no processed abortable request.
            return GetLastActiveByAccessor(accessor, false, 1).FirstOrDefault();
        }

        public virtual ICollection<ServiceRequest> GetByPeriod(DateTime periodStart, DateTime periodEnd)
        {
            // Between includes both bounds; results are ordered oldest first.
            return Criteria(false).Add(Restrictions.Between("Time", periodStart, periodEnd)).AddOrder(Order.Asc("Time")).List<ServiceRequest>();
        }

        public virtual ICollection<ServiceRequest> GetChildRequests(ServiceRequest request)
        {
            // Returns direct children only, in OrderIndex order.
            return Criteria(false).Add(Restrictions.Eq("ParentRequest", request)).AddOrder(Order.Asc("OrderIndex")).List<ServiceRequest>();
        }

        public virtual ServiceRequest GetByClientRequestId(Guid clientRequestId)
        {
            return Criteria(false).Add(Restrictions.Eq("ClientRequestId", clientRequestId)).UniqueResult<ServiceRequest>();
        }
    }

    public class ExternalServiceRequestRepository : Repository<ExternalServiceRequest>, IExternalServiceRequestRepository
    {
        /// <summary>
        /// Only the New status counts as not processed.
        /// </summary>
        private static readonly ExternalServiceRequestStatus[] NotProcessed = { ExternalServiceRequestStatus.New };

        public ExternalServiceRequestRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual IList<ExternalServiceRequest> GetNotProcessedRequests()
        {
            return GetRequestsByStatuses(NotProcessed);
        }

        public virtual IList<ExternalServiceRequest> GetNotProcessedRequests(int maxSize, ICollection<Guid> idsToSkip)
        {
            return GetRequestsByStatuses(NotProcessed, maxSize, idsToSkip);
        }

        public virtual IList<ExternalServiceRequest> GetRequestsByStatuses(ICollection<ExternalServiceRequestStatus> statuses)
        {
            // 0 and null mean no size limit and no Ids skipped.
            return GetRequestsByStatuses(statuses, 0, null);
        }

        /// <summary>
        /// Запросы с данными статусами, начиная с самых старых; maxSize = 0 - без ограничения
        /// </summary>
        public virtual IList<ExternalServiceRequest> GetRequestsByStatuses(ICollection<ExternalServiceRequestStatus> statuses, int maxSize, ICollection<Guid> idsToSkip)
        {
            // statuses must be non-null, because ToArray is called on it.
            var criteria = Criteria(false).Add(Restrictions.In("Status", statuses.ToArray()));
            if (idsToSkip != null && idsToSkip.Count > 0)
            {
                // Ids in idsToSkip are excluded, so a caller polling in batches can leave out
                // requests it already holds.
                criteria.Add(Restrictions.Not(Restrictions.In("Id", idsToSkip.ToArray())));
            }
            if (maxSize > 0)
            {
                // The limit applies to the ordered result, so the oldest maxSize requests are
                // returned.
                criteria.SetMaxResults(maxSize);
            }
            return criteria.AddOrder(Order.Asc("ProcessingTime")).List<ExternalServiceRequest>();
        }

        public virtual ExternalServiceRequest GetByRequestId(Guid requestId)
        {
            return Criteria(false).Add(Restrictions.Eq("ServiceRequestId", (Guid?) requestId)).UniqueResult<ExternalServiceRequest>();
        }
    }

    public class RegisteredServerRepository : Repository<RegisteredServer>, IRegisteredServerRepository
    {
        public RegisteredServerRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }

        public virtual IList<RegisteredServer> GetProblemServers(long delayInSeconds)
        {
            // The cut-off is now minus delayInSeconds, e.g. 60 covers anything older than one
            // minute.
            var limit = DateTime.Now.AddSeconds(-delayInSeconds);
            // Returns servers that are not Banned and have no connection-error event yet, and that
            // either last connected before the cut-off or never connected and registered before
            // it.
            return Criteria(false)
                .Add(Restrictions.Not(Restrictions.Eq("Status", ServerInstanceStatus.Banned)))
                .Add(Restrictions.Eq("ConnectionErrorEventCreated", false))
                .Add(Restrictions.Or(
                    Restrictions.Lt("WhenLastConnected", limit),
                    Restrictions.And(Restrictions.IsNull("WhenLastConnected"), Restrictions.Lt("WhenRegistered", limit))))
                .List<RegisteredServer>();
        }

        public virtual IList<RegisteredServer> GetRecoveredServers(long delayInSeconds)
        {
            // The counterpart of GetProblemServers: a connection-error event already exists, and
            // the server has connected within the last delayInSeconds.
            return Criteria(false)
                .Add(Restrictions.Eq("ConnectionErrorEventCreated", true))
                .Add(Restrictions.Ge("WhenLastConnected", DateTime.Now.AddSeconds(-delayInSeconds)))
                .List<RegisteredServer>();
        }
    }

    public class ScheduledTaskRepository : Repository<ScheduledTask>, IScheduledTaskRepository
    {
        public ScheduledTaskRepository(SessionManager sessionManager) : base(sessionManager)
        {
        }
    }
}
