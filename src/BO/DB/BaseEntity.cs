/*
 * Base class for persistent entities. It holds a Guid identity, a soft-delete flag with a deletion
 * time, and save and load hooks. On the main server, saving and marking deleted run checks through
 * EntitiesManager. CheckErrorsList turns any errors into a BusinessProcessException. Collection
 * helpers hide deleted entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.Exceptions;
using log4net;

namespace Brarovo.Card.Domain.BO.DB
{
    [Serializable]
    public abstract class BaseEntity : IEntity
    {
        protected Guid id;
        protected bool saved;
        private EntitiesManager entitiesManager;
        private bool deleted;
        protected BaseEntity()
        {
            // A new entity gets a fresh Guid at once. The Guid constructor keeps the id it is
            // given, even Guid.Empty.
            id = Guid.NewGuid();
        }

        protected BaseEntity(Guid id)
        {
            this.id = id;
        }

        public virtual Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        public virtual void GenerateIdIfEmpty()
        {
            if (Guid.Empty.Equals(id))
            {
                id = Guid.NewGuid();
            }
        }

        public virtual void SaveOrUpdate()
        {
            EntitiesManager.SaveOrUpdate(this);
        }

        public virtual void OnLoad()
        {
            saved = true;
            // An id left empty by the loader is filled in here, as it also is on save.
            GenerateIdIfEmpty();
        }

        public virtual void OnSave()
        {
            saved = true;

            // Pre-save validation runs only on the main server. Other server types save without
            // it.
            if (EntitiesManager.ServerType == ServerType.MainServer)
            {
                CheckErrorsList(EntitiesManager.ValidateEntityBeforeSave(this));
            }

            GenerateIdIfEmpty();
        }

        public virtual void OnCreate()
        {
        }

        public virtual EntitiesManager EntitiesManager
        {
            // Falls back to the shared EntitiesManager.Instance whenever none has been assigned,
            // so assigning null restores the default.
            protected get { return entitiesManager ?? EntitiesManager.Instance; }
            set { entitiesManager = value; }
        }

        protected virtual TType ValidateClass<TType>(object classInstance)
        {
            Type classType = typeof (TType);
            // IsInstanceOfType returns false for null, so a null argument also throws. Instances
            // of subclasses of TType pass.
            if (!classType.IsInstanceOfType(classInstance))
            {
                throw new ArgumentException("classInstance should be of type: " + classType);
            }

            return (TType) classInstance;
        }

        public virtual bool IsSaved()
        {
            return saved;
        }

        protected virtual void CheckErrorsList(IList<string> errors)
        {
            // A null or empty error list means the entity is valid.
            if (errors == null || errors.Count == 0)
            {
                return;
            }

            var sb = new System.Text.StringBuilder();
            foreach (string error in errors)
            {
                // Each error goes on its own line. For example, errors "A" and "B" give "A",
                // newline, "B", newline. The joined text is both logged and passed to the
                // exception.
                sb.AppendFormat("{0}{1}", error, Environment.NewLine);
            }

            Log.WarnFormat("Cannot save entity: {0}", sb);
            throw new BusinessProcessException("Cannot save entity with id " + Id, sb.ToString());
        }

        public virtual bool IsDeleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        public virtual DateTime? WhenDeleted { get; protected set; }

        public virtual void MarkDeleted(bool delete)
        {
            // If the flag already matches, nothing happens: no validation, no timestamp change and
            // no save.
            if (IsDeleted == delete)
            {
                return;
            }

            // Removal checks run only when deleting on the main server. Restoring an entity is
            // never validated.
            if (delete && EntitiesManager.ServerType == ServerType.MainServer)
            {
                CheckErrorsList(ValidateBeforeMarkDeleted());
            }

            deleted = delete;
            // WhenDeleted records the deletion time and is cleared on restore. The change is then
            // persisted at once through SaveOrUpdate.
            WhenDeleted = delete ? DateTime.Now : (DateTime?)null;

            SaveOrUpdate();
        }

        protected virtual IList<string> ValidateBeforeMarkDeleted()
        {
            return EntitiesManager.ValidateEntityBeforeRemove(this);
        }

        protected virtual IList<T> GetNotDeletedEntities<T>(ICollection<T> entities) where T : class, IEntity
        {
            // Null or empty input gives a new empty list, and other input gives a filtered copy.
            // Changing the result therefore never changes the source collection.
            return entities != null && entities.Count != 0
                ? entities.Where(entity => !entity.IsDeleted).ToList()
                : new List<T>();
        }

        protected virtual T GetActiveEntity<T>(T entity) where T : class, IEntity
        {
            // In offline requests the entity is returned even if it is deleted. Otherwise a
            // deleted entity becomes null.
            return ServiceRequestContext.Instance.ServiceRequestType != ServiceRequestType.Offline
                         ? GetNotDeletedEntity(entity)
                         : entity;
        }

        /// <summary>
        /// Если сущность deleted, получаем null
        /// </summary>
        protected virtual T GetNotDeletedEntity<T>(T entity) where T : class, IEntity
        {
            return entity == null || entity.IsDeleted
                               ? null
                               : entity;
        }

        protected virtual IList<T> AddToList<T>(IList<T> entities, ICollection<T> entitiesToAdd) where T : class
        {
            return Util.AddToList(entities, entitiesToAdd);
        }

        protected virtual IList<T> AddToList<T>(IList<T> entities, T entity) where T : class
        {
            return Util.AddToList(entities, entity);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof (BaseEntity));
    }
}
