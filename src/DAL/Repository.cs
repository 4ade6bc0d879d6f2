/*
 * Generic NHibernate data access for one entity type T, which may be a mapped class, a base class
 * or an interface. Every query starts from Criteria, which adds an IsDeleted = false filter unless
 * deleted rows are requested, and runs on SessionManager.CurrentSession, the session of the
 * transaction running on the calling thread. Add, Update and SaveOrUpdate pass the entity to
 * SessionManager.Hooks.BeforeSave before handing it to the session. Queries over lists of ids or
 * values go through InBlocks, which removes duplicates and sends one query per block of
 * SessionManager.MaxBlockSize values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Репозиторий NHibernate для сущностей типа T (отображенного класса, базового класса или интерфейса)
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class, IEntity
    {
        public Repository(SessionManager sessionManager)
        {
            SessionManager = sessionManager;
        }

        protected virtual SessionManager SessionManager { get; private set; }

        protected virtual ISession Session
        {
            // Null on a thread with no transaction running, because only
            // SessionManager.CallTransacted sets it.
            get { return SessionManager.CurrentSession; }
        }

        protected virtual bool IsMapped
        {
            // A base class or interface has no class metadata of its own, which makes this false
            // and sends TryGetById to a criteria query.
            get { return SessionManager.SessionFactory.GetClassMetadata(typeof (T)) != null; }
        }

        protected virtual ICriteria Criteria(Type type, bool includeDeleted)
        {
            var criteria = Session.CreateCriteria(type);
            // The queried type must have an IsDeleted property whenever includeDeleted is false.
            return includeDeleted ? criteria : criteria.Add(Restrictions.Eq("IsDeleted", false));
        }

        protected virtual ICriteria Criteria(bool includeDeleted)
        {
            return Criteria(typeof (T), includeDeleted);
        }

        public virtual T Add(T entity)
        {
            SessionManager.Hooks.BeforeSave(entity);
            Session.Save(entity);
            return entity;
        }

        public virtual T Update(T entity)
        {
            SessionManager.Hooks.BeforeSave(entity);
            Session.Update(entity);
            return entity;
        }

        public virtual T SaveOrUpdate(T entity)
        {
            SessionManager.Hooks.BeforeSave(entity);
            Session.SaveOrUpdate(entity);
            return entity;
        }

        public virtual void Remove(T entity)
        {
            Session.Delete(entity);
        }

        public virtual T GetById(Guid id)
        {
            var entity = TryGetById(id);
            if (entity == null)
            {
                // The first message is the technical text and the second is the user-facing one.
                throw new DataAccessException(String.Format("Entity {0} with id {1} not found.", typeof (T).Name, id),
                    "Объект не найден.", typeof (T));
            }
            return entity;
        }

        public virtual T TryGetById(Guid id)
        {
            // Neither branch filters on IsDeleted. Session.Get can answer from the session cache
            // without a query; UniqueResult fails if more than one row has this id.
            return IsMapped
                ? Session.Get<T>(id)
                : Criteria(true).Add(Restrictions.IdEq(id)).UniqueResult<T>();
        }

        public virtual bool Exists(Type type, Guid id)
        {
            // A criteria over an unmapped base type can yield one row count per mapped class, so
            // the counts are summed; deleted rows count as existing.
            return Criteria(type, true).Add(Restrictions.IdEq(id)).SetProjection(Projections.RowCount()).List<int>().Sum() > 0;
        }

        public virtual bool Exists(IEntity entity)
        {
            // GetClass yields the real entity class rather than an NHibernate proxy class, so the
            // query targets the concrete mapping.
            return Exists(NHibernateUtil.GetClass(entity), entity.Id);
        }

        public virtual IList<T> GetAll()
        {
            return GetAll(false);
        }

        public virtual IList<T> GetAllLight()
        {
            return GetAll(false);
        }

        public virtual IList<T> GetAll(bool includeDeleted)
        {
            return Criteria(includeDeleted).List<T>();
        }

        public virtual HashSet<T> GetAllByIds(IEnumerable<Guid> ids)
        {
            return GetAllByIds(ids, false);
        }

        public virtual HashSet<T> GetAllByIds(IEnumerable<Guid> ids, bool includeDeleted)
        {
            // The HashSet merges the per-block results. With 2500 distinct ids and MaxBlockSize
            // 1000 this runs three IN queries of 1000, 1000 and 500 ids; null or empty ids give an
            // empty set.
            return new HashSet<T>(InBlocks(ids, block => Criteria(includeDeleted).Add(Restrictions.In("Id", block)).List<T>()));
        }

        public virtual T TryGetSingleton()
        {
            // Includes deleted rows; UniqueResult yields null for no row and fails for more than
            // one.
            return Criteria(true).UniqueResult<T>();
        }

        public virtual long GetMaxRevision()
        {
            return SessionManager.GetMaxRevision<T>();
        }

        /// <summary>
        /// Сущности, сохраненные с ревизией больше revision
        /// </summary>
        public virtual IList<T> GetByRevision(long revision)
        {
            // Deleted entities are included, so one marked deleted after the given revision is
            // returned as well.
            return Criteria(true).Add(Restrictions.Gt("Revision", revision)).List<T>();
        }

        public virtual ICollection<Guid> GetExistingIds(IEnumerable<Guid> ids)
        {
            // Returns only those requested ids that have a row, deleted or not, projected to ids
            // without loading entities.
            return InBlocks(ids, block => Criteria(true).Add(Restrictions.In("Id", block)).SetProjection(Projections.Id()).List<Guid>());
        }

        public virtual TExternal GetUniqueByExternalId<TExternal>(string externalId) where TExternal : class, IExternal
        {
            // Only non-deleted entities are matched; more than one match makes UniqueResult fail.
            return Criteria(typeof (TExternal), false).Add(Restrictions.Eq("ExternalId", externalId)).UniqueResult<TExternal>();
        }

        public virtual bool ExistsWithExternalId<TExternal>(string externalId) where TExternal : class, IExternal
        {
            return Count(Criteria(typeof (TExternal), false).Add(Restrictions.Eq("ExternalId", externalId))) > 0;
        }

        public virtual bool IsUniqueWithExternalId<TExternal>(TExternal entity) where TExternal : class, IExternal
        {
            return IsUniqueWithProperty(entity, "ExternalId", entity.ExternalId);
        }

        public virtual bool IsUniqueWithProperty(T entity, string propertyName, object propertyValue)
        {
            return IsUniqueWithProperty((IEntity) entity, propertyName, propertyValue);
        }

        /// <summary>
        /// Нет другой неудаленной сущности того же типа с таким значением свойства
        /// </summary>
        protected virtual bool IsUniqueWithProperty(IEntity entity, string propertyName, object propertyValue)
        {
            // The entity's own id is excluded so it does not clash with itself. For example,
            // renaming entity A to a value that only A already holds gives a count of 0 and
            // therefore true.
            var criteria = Criteria(NHibernateUtil.GetClass(entity), false)
                .Add(Restrictions.Eq(propertyName, propertyValue))
                .Add(Restrictions.Not(Restrictions.IdEq(entity.Id)));
            return Count(criteria) == 0;
        }

        public virtual HashSet<T> GetAllByPropertiesList<TPropertyType>(string propertyName, ICollection<TPropertyType> values)
        {
            return new HashSet<T>(InBlocks(values, block => Criteria(false).Add(Restrictions.In(propertyName, block)).List<T>()));
        }

        public virtual IDictionary<Guid, long> GetIdsByRevision<U>(long revision) where U : class, T, IRevisionEntity
        {
            // Each projected row is an object array of id and revision, in the order added to the
            // projection list.
            return Criteria(typeof (U), true)
                .Add(Restrictions.Gt("Revision", revision))
                .SetProjection(Projections.ProjectionList().Add(Projections.Id()).Add(Projections.Property("Revision")))
                .List<object[]>()
                .ToDictionary(row => (Guid) row[0], row => (long) row[1]);
        }

        public virtual T AddInNewTransaction(T entity)
        {
            // Runs in a separate session and transaction that commit before this returns, so the
            // row persists even if the caller's own transaction later rolls back.
            return SessionManager.CallInNewSession(session =>
            {
                SessionManager.Hooks.BeforeSave(entity);
                session.Save(entity);
                return entity;
            });
        }

        protected static int Count(ICriteria criteria)
        {
            // Sums the counts because a polymorphic criteria can return one count per mapped
            // class.
            return criteria.SetProjection(Projections.RowCount()).List<int>().Sum();
        }

        /// <summary>
        /// Выполняет запрос частями по MaxBlockSize значений
        /// </summary>
        protected virtual List<TResult> InBlocks<TValue, TResult>(IEnumerable<TValue> values, Func<TValue[], IEnumerable<TResult>> query)
        {
            var result = new List<TResult>();
            // Duplicates are removed before splitting, so no value is sent twice; a null sequence
            // is treated as empty.
            var all = values == null ? new TValue[0] : values.Distinct().ToArray();
            // The loop advances by MaxBlockSize, so that value has to be positive.
            for (var start = 0; start < all.Length; start += SessionManager.MaxBlockSize)
            {
                result.AddRange(query(all.Skip(start).Take(SessionManager.MaxBlockSize).ToArray()));
            }
            return result;
        }
    }
}
