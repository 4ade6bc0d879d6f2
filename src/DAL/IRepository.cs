/*
 * Generic data-access contract for class entities implementing IEntity: add, update,
 * save-or-update and remove, lookups by id in strict and Try forms, existence and uniqueness
 * checks, revision queries, external-id lookups and batch fetches by ids or by property values.
 * Several reads also have an overload taking includeDeleted.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
    public interface IRepository<T> where T : class, IEntity
    {
		T Add(T entity);
		T Update(T entity);
		T SaveOrUpdate(T entity);
		void Remove(T entity);
		T GetById(Guid id);
		T TryGetById(Guid id);
	    bool Exists(Type type, Guid id);
	    bool Exists(IEntity entity);
		IList<T> GetAll();
        IList<T> GetAllLight();
	    IList<T> GetAll(bool includeDeleted);
		HashSet<T> GetAllByIds(IEnumerable<Guid> ids);
		HashSet<T> GetAllByIds(IEnumerable<Guid> ids, bool includeDeleted);
		/// <summary>
		/// Annotated as possibly null, so callers must handle the case where no singleton exists.
		/// </summary>
		[CanBeNull]
		T TryGetSingleton();
		long GetMaxRevision();
		IList<T> GetByRevision(long revision);
		ICollection<Guid> GetExistingIds(IEnumerable<Guid> ids);

		/// <summary>
		/// The external-id methods use their own type parameter constrained to IExternal instead of
		/// the repository's T.
		/// </summary>
		TExternal GetUniqueByExternalId<TExternal>(string externalId) where TExternal : class, IExternal;

		bool ExistsWithExternalId<TExternal>(string externalId) where TExternal : class, IExternal;

		bool IsUniqueWithExternalId<TExternal>(TExternal entity) where TExternal : class, IExternal;
        bool IsUniqueWithProperty(T entity, string propertyName, object propertyValue);

        HashSet<T> GetAllByPropertiesList<TPropertyType>(string propertyName, ICollection<TPropertyType> values);

        /// <summary>
        /// U must be a subtype of T that also carries a revision; the result maps each id to a long
        /// value.
        /// </summary>
        IDictionary<Guid, long> GetIdsByRevision<U>(long revision) where U : class, T, IRevisionEntity;

		T AddInNewTransaction(T entity);
    }
}
