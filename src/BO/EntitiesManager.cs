/*
 * Process-wide facade over repositories and sessions. It lazily caches fields of the
 * ServerInstance and DBVersion singletons behind double-checked locks, and refreshes that cache
 * only after a transacted update of the stored record succeeds. It merges incoming lists and
 * dictionaries with persisted entities by Id, using GetEntity to resolve each incoming template to
 * a stored object, saving the template when it is new. It also runs the registered validators
 * before saving or removing an entity. All data access goes through repositoryLocator and
 * sessionManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using log4net;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.DB.Validators;
using Brarovo.Card.Domain.BO.Events;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using NHibernate;
using JetBrains.Annotations;
using ISession = NHibernate.ISession;

namespace Brarovo.Card.Domain.BO
{
    public class EntitiesManager
    {

        /// <summary>
        /// Assigned by every constructor call, so constructing a subclass replaces it; Instance
        /// creates a plain EntitiesManager only when none exists yet.
        /// </summary>
        private static EntitiesManager instance;
        protected RepositoryLocator repositoryLocator;
        protected ISessionManager sessionManager;
        protected IList<IValidator> removeValidators;
        protected IList<IValidator> saveOrUpdateValidators;
        /// <summary>
        /// Only on MainServer does UpdateInstance also rename the matching RegisteredServer.
        /// </summary>
        protected ServerType serverType = ServerType.MainServer;


        protected EntitiesManager()
        {
            instance = this;
        }

        public static EntitiesManager Instance
        {
            get { return instance ?? (instance = new EntitiesManager()); }
        }

        
        /// <summary>
        /// Each instance property first runs the one-time load in InitInstance, then returns its
        /// cached field.
        /// </summary>
        public virtual Guid InstanceId
        {
            get {
                InitInstance();
                return instanceId.GetValueOrDefault();
            }
        }

        public virtual string InstanceName
        {
            get
            {
                InitInstance();
                return instanceName;
            }
        }

        public virtual string BanReason
        {
            get
            {
                InitInstance();
                return banReason;
            }
        }

        public virtual ServerInstanceStatus InstanceStatus
        {
            get
            {
                InitInstance();
                return instanceStatus;
            }
        }

        public virtual bool IsReplicationDisabled
        {
            get
            {
                InitInstance();
                return replicationDisabled;
            }
        }

        private Guid? instanceId;
        private string instanceName;
        private ServerInstanceStatus instanceStatus;
        private string banReason;
        private bool replicationDisabled;
        /// <summary>
        /// Cleared only by a new object; after the first load, later database changes are visible
        /// here only through this class's own update methods.
        /// </summary>
        private bool instanceInitialized;
        private bool importedRevisionInitialized;
        private long importedRevision;

        /// <summary>
        /// Double-checked locking: the unlocked check keeps later reads cheap. If GetSingleton
        /// throws because no ServerInstance exists, the flag stays false and the next access
        /// retries.
        /// </summary>
        protected virtual void InitInstance()
        {
            if (instanceInitialized)
                return;
            lock (InitInstanceLock)
            {
                // ReSharper disable once InconsistentlySynchronizedField : DCL pattern
                if (instanceInitialized)
                    return;
                var instance = GetSingleton<ServerInstance>();
                instanceId = instance.InstanceId;
                instanceName = instance.InstanceName;
                replicationDisabled = instance.ReplicationDisabled;
                banReason = instance.BanReason;
                instanceStatus = instance.Status;
                // Set after all fields are copied, so the outer unlocked check skips loading only
                // once the values are in place.
                instanceInitialized = true;
            }
        }

        public virtual long ImportedRevision
        {
            get
            {
                InitImportedRevision();
                return importedRevision;
            }
            // Overrides the cached value without writing it to the database and marks it loaded,
            // so a later read never replaces it from DBVersion.
            set
            {
                importedRevision = value;
                importedRevisionInitialized = true;
            }
        }
        /// <summary>
        /// Same pattern as InitInstance, with its own lock and the DBVersion singleton.
        /// </summary>
        protected virtual void InitImportedRevision()
        {
            if (importedRevisionInitialized)
                return;
            lock (InitRevisionLock)
            {
                //DCL pattern
                if (importedRevisionInitialized)
                    return;
                var dbVersion = GetSingleton<DBVersion>();
                importedRevision = dbVersion.ImportedRevision;
                importedRevisionInitialized = true;
            }
        }



        /// <summary>
        /// Decides whether RunTransactedScoped wraps work in an ambient TransactionScope.
        /// </summary>
        public virtual bool UseScope { get; protected set; }
        public virtual EventsProcessor EventsProcessor { get; protected set; }
        /// <summary>
        /// Reading through the properties loads the cache before comparing. The stored record is
        /// saved inside one transaction, and the cached fields change only after RunTransacted
        /// returns, so a failed transaction leaves the old values cached.
        /// </summary>
        public virtual void UpdateInstance(string newName, ServerInstanceStatus newStatus, string newBanReason)
        {
            if (!InstanceChanged(newName, newStatus, newBanReason))
            {
                Log.Debug("Instance didn't change");
                return;
            }
            RunTransacted(() =>
            {
                var instance = GetSingleton<ServerInstance>();
                instance.InstanceName = newName;
                instance.Status = newStatus;
                instance.BanReason = newBanReason;
                instance.SaveOrUpdate();
                if (serverType == ServerType.MainServer)
                {
                    // Only the name is copied to the RegisteredServer whose id equals this
                    // instance id; status and ban reason are not.
                    var registeredServer = GetById<RegisteredServer>(instance.InstanceId);                    
                    registeredServer.InstanceName = newName;
                    registeredServer.SaveOrUpdate();
                }
            });
            // Logged before the assignments below, so the fields still hold the old values.
            Log.DebugFormat("Changing instance name: {0} -> {1}, status: {2} -> {3}, banReason {4} -> {5}", instanceName, newName, instanceStatus, newStatus, banReason, newBanReason);
            instanceName = newName;
            banReason = newBanReason;
            instanceStatus = newStatus;
        }

        private bool InstanceChanged(string newName, ServerInstanceStatus newStatus, string newBanReason)
        {
            // String == compares by value, and two nulls count as equal.
            if (InstanceName == newName && InstanceStatus == newStatus && BanReason == newBanReason)
                return false;
            return true;
        }

        public virtual void UpdateInstanceName(string newInstanceName)
        {
            // Keeps the current status and ban reason, so only a name change triggers a save.
            UpdateInstance(newInstanceName, InstanceStatus, BanReason);
        }

        /// <summary>
        /// Touches only the ServerInstance record and the cached flag, following the same
        /// save-then-cache order as UpdateInstance.
        /// </summary>
        public virtual void UpdateReplicationDisabledFlag(bool isDisabled)
        {
            if (IsReplicationDisabled == isDisabled)
                return;

            RunTransacted(() =>
            {
                var instance = GetSingleton<ServerInstance>();
                instance.ReplicationDisabled = isDisabled;
                instance.SaveOrUpdate();
            });
            Log.DebugFormat("{0} replication", isDisabled ? "Disabling" : "Enabling");
            replicationDisabled = isDisabled;
        }

        public virtual ServerType ServerType
        {
            get
            {
                return serverType;
            }
            protected set
            {
                serverType = value;
            }
        }

        /// <summary>
        /// Passes updateEntities = false, so incoming items that already exist are taken from the
        /// database unchanged and new ones are saved as they are.
        /// </summary>
        public virtual List<T> UpdateEntitiesList<T>(IList<T> oldEntities, IList<T> newEntities, bool keepOld, bool ordered) where T : class, IUpdatable
        {
            return UpdateEntitiesList(oldEntities, newEntities, keepOld, ordered, false);
        }

        // Обновляет коллекцию объектов old новыми объектами new.
        // Все объекты, не содержащиеся в new, удаляются из old, если keepOld = false
        // Соответствующие объекты из new и old связываются по Id.
        protected virtual List<T> UpdateEntitiesList<T>(
            IList<T> oldEntities, IList<T> newEntities, bool keepOld, bool ordered, bool updateEntities)
            where T : class, IUpdatable
        {
            //nulls are checked
            if (oldEntities == null)
                throw new ArgumentNullException("oldEntities");

            // With no incoming items, every old item counts as removed and is returned; ordered
            // has no effect here.
            if (newEntities == null || newEntities.Count == 0)
            {
                var removedNoNew = new List<T>(oldEntities);
                if (!keepOld)
                    oldEntities.Clear();
                return removedNoNew;
            }

            // Snapshot taken before oldEntities is modified, so the removal loop below iterates a
            // list that Add and Remove do not touch.
            var currentEntities = new List<T>(oldEntities);
            var newEntitiesLoaded = new List<T>(newEntities);

            // load entity
            var newEntitiesLoadedList = newEntitiesLoaded.Select(entity => GetEntity(entity, updateEntities)).ToList();
            // add all new elements into current list
            foreach (var newEntity in newEntitiesLoadedList)
                if (!ContainsEntity(newEntity.Id, oldEntities))
                    oldEntities.Add(newEntity);

            // Example: old [A,B], new [B,C], keepOld false gives old [B,C] and returns [A]; with
            // keepOld true old becomes [A,B,C] and still returns [A]. B stays the object already
            // in old, not the loaded one.
            var removedEntities = new List<T>();
            foreach (var currentEntity in currentEntities)
            {
                if (!ContainsEntity(currentEntity.Id, newEntitiesLoadedList))
                {
                    removedEntities.Add(currentEntity);
                    if (!keepOld)
                        oldEntities.Remove(currentEntity);
                }
            }

            // Ids are read after loading, so new items whose ids GetEntity just generated sort
            // correctly; kept items absent from the new ids go last.
            if (ordered)
                SortByIds(oldEntities, GetIds(newEntities));
            return removedEntities;
        }

        /// <summary>
        /// keepOld is false, so removed items leave the list; each is first marked deleted and then
        /// removed through its repository.
        /// </summary>
        public void UpdateListWithRemoveFromDb<T>(IList<T> oldEntities, IList<T> newEntities) where T : class, IUpdatable
        {
            var removedEntities = UpdateEntitiesListWithRemove(oldEntities, newEntities, false);
            foreach (var removedEntity in removedEntities)
                RemoveEntity(removedEntity);
        }

        /// <summary>
        /// keepOld is true: removed items stay in the list but are marked deleted.
        /// </summary>
        public List<T> UpdateEntitiesListWithRemove<T>(IList<T> oldEntities, IList<T> newEntities) where T : class, IUpdatable
        {
            return UpdateEntitiesListWithRemove(oldEntities, newEntities, true);
        }

        public List<T> UpdateEntitiesListWithRemove<T>(IList<T> oldEntities, IList<T> newEntities, bool keepOld, bool ordered) where T : class, IUpdatable
        {
            // updateEntities = true copies each incoming item onto its stored counterpart and
            // saves it.
            List<T> removedEntities = UpdateEntitiesList(oldEntities, newEntities, keepOld, ordered, true);
            if (removedEntities != null)
                RemoveEntities(removedEntities);
            return removedEntities;
        }

        public List<T> UpdateEntitiesListWithRemove<T>(IList<T> oldEntities, IList<T> newEntities, bool keepOld)
            where T : class, IUpdatable
        {
            return UpdateEntitiesListWithRemove(oldEntities, newEntities, keepOld, false);
        }

        //заменить объекты в колекции объектами из API и подставить объекты из базы по ID
        public ICollection<TValue> UpdateEntitiesDictionary<T, TValue>(IDictionary<T, TValue> oldEntitiesDict, IDictionary<T, TValue> newEntitiesDict)
            where T : class, IUpdatable
            where TValue : class, IUpdatable
        {
            if (oldEntitiesDict == null)
                throw new ArgumentNullException("oldEntitiesDict");

            // When the same dictionary is passed, its keys and values are only swapped for their
            // stored instances and nothing is reported deleted.
            if (oldEntitiesDict == newEntitiesDict)
            {
                ConvertDictionary(oldEntitiesDict);
                return new List<TValue>();
            }

            // A null new dictionary empties the old one and reports all its values as deleted.
            if (newEntitiesDict == null)
            {
                var deletedEntities = new List<TValue>(oldEntitiesDict.Values);
                oldEntitiesDict.Clear();
                return deletedEntities;
            }

            var deletedValues = new List<TValue>(oldEntitiesDict.Values);
            var savedKeys = new List<T>(oldEntitiesDict.Keys);
            var newSavedKeys = new List<T>();

            foreach (var keyValuePair in newEntitiesDict)
            {
                var key = GetSavedEntity(keyValuePair.Key);
                var value = GetSavedEntity(keyValuePair.Value);

                // The indexer uses the dictionary's own key comparer, while the pruning below
                // compares keys by Id.
                oldEntitiesDict[key] = value;
                newSavedKeys.Add(key);
            }

            foreach (var key in savedKeys)
            {
                if (!ContainsEntity(key.Id, newSavedKeys))
                    oldEntitiesDict.Remove(key);
            }
            
            // Contains uses the values' equality, so a value reused under another key is not
            // reported.
            return deletedValues.Where(entity => !oldEntitiesDict.Values.Contains(entity)).ToList();
        }

        protected virtual IDictionary<T, TValue> GetConvertedDictionary<T, TValue>(IEnumerable<KeyValuePair<T, TValue>> source)
            where T : class, IUpdatable
            where TValue : class, IUpdatable
        {
            // ToDictionary throws ArgumentException if two source keys resolve to equal stored
            // keys.
            return source.ToDictionary(pair => GetSavedEntity(pair.Key), pair => GetSavedEntity(pair.Value));
        }

        //заменить ключи и значения их объектами из базы по ID
        protected virtual void ConvertDictionary<T, TValue>(IDictionary<T, TValue> source)
            where T : class, IUpdatable
            where TValue : class, IUpdatable
        {
            var converted = GetConvertedDictionary(source);

            // Runs only after conversion succeeds, so a failing conversion leaves the source
            // unchanged.
            source.Clear();
            foreach (var pair in converted)
                source.Add(pair.Key, pair.Value);
        }

        protected virtual bool ContainsEntity<T>(Guid entityId, ICollection<T> entities) where T : class, IUpdatable
        {
            return FindEntity(entityId, entities) != null;
        }

        /// <summary>
        /// Collections that are not a List are copied on every call, and each call is a linear
        /// scan; returns default when no Id matches.
        /// </summary>
        protected virtual T FindEntity<T>(Guid entityId, ICollection<T> entities)
            where T : IUpdatable
        {
            var entitiesList = entities as List<T>;
            if (entitiesList == null)
                entitiesList = new List<T>(entities);

            return entitiesList.Find(entity => (entity.Id.Equals(entityId)));
        }

        /// <summary>
        /// Only marks the items deleted; unlike RemoveEntity, it calls no repository.
        /// </summary>
        protected virtual void RemoveEntities<T>(ICollection<T> entities) where T : class, IUpdatable
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            foreach (var entity in entities)
                entity.MarkDeleted(true);
        }
        
        [NotNull]
        public T GetById<T>(Guid id) where T : class, IEntity
        {
            return repositoryLocator.GetRepository<T>().GetById(id);
        }

        /// <summary>
        /// Unlike GetById, may return null.
        /// </summary>
        public T TryGetById<T>(Guid id) where T : class, IEntity
        {
            return repositoryLocator.GetRepository<T>().TryGetById(id);
        }

        public HashSet<T> GetAllByIds<T>(ICollection<Guid> ids) where T : class, IEntity                                                          
        {
            return GetAllByIds<T>(ids, false);
        }

        public HashSet<T> GetAllByIds<T>(ICollection<Guid> ids, bool includeDeleted) where T : class, IEntity
        {
            // Empty or null ids return an empty set without querying the repository.
            if (ids == null || ids.Count == 0)
                return new HashSet<T>();

            return repositoryLocator.GetRepository<T>().GetAllByIds(ids, includeDeleted);
        }

        public IList<T> GetAllByIdsOrdered<T>(IList<Guid> ids) where T : class, IEntity
        {
            return GetSortedByIds(GetAllByIds<T>(ids), ids);
        }

        /// <summary>
        /// Returns a new sorted list and leaves the input untouched; empty or null input on either
        /// side gives an empty list.
        /// </summary>
        public virtual IList<T> GetSortedByIds<T>(ICollection<T> entities, IList<Guid> ids) where T : class, IEntity
        {
            if (ids == null || ids.Count == 0 || entities == null || entities.Count == 0)
                return new List<T>();

            var list = new List<T>(entities);
            SortByIds(list, ids);
            return list;
        }

        /// <summary>
        /// For a repeated id, its first position wins. Entities whose id is not in the list get
        /// int.MaxValue and sort last, and OrderBy is stable, so ties keep their order. Example:
        /// ids [c,a,b] and result [a,b,x,c] give [c,a,b,x], written back into the caller's list.
        /// </summary>
        public virtual void SortByIds<T>(IList<T> result, IList<Guid> ids) where T : class, IEntity
        {
            var indexes = new Dictionary<Guid, int>();
            for (int idIndex = 0; idIndex < ids.Count; idIndex++)
            {
                var id = ids[idIndex];
                if (!indexes.ContainsKey(id))
                    indexes.Add(id, idIndex);
            }
                      
            var sorted = result.OrderBy(entity =>
            {
                int index;
                return indexes.TryGetValue(entity.Id, out index) ? index : int.MaxValue;
            }).ToList();
            for (int resultIndex = 0; resultIndex < sorted.Count; resultIndex++)
                result[resultIndex] = sorted[resultIndex];
        }


        public IList<T> GetAll<T>() where T : class, IEntity
        {
            var repository = repositoryLocator.GetRepository<T>();
            return repository.GetAll();
        }
        
        [NotNull]
        public T GetSingleton<T>() where T : class, IEntity
        {
            // Throws BusinessProcessException when no row exists; TryGetSingleton returns null
            // instead.
            var result = TryGetSingleton<T>();
            if (result == null)
                throw new BusinessProcessException(string.Format("Singleton object of type {0} not found", typeof(T)));
            return result;
        }

        [CanBeNull]
        public T TryGetSingleton<T>() where T : class, IEntity
        {
            return repositoryLocator.GetRepository<T>().TryGetSingleton();
        }

        public T AddEntity<T>(T entity) where T : class, IEntity
        {
            if (entity == null )
                throw new ArgumentNullException("entity");

            var repository = repositoryLocator.GetRepository<T>();
            return repository.Add(entity);
        }

        public void AddEntities<T>(IEnumerable<T> entities) where T : class, IEntity
        {
            if (entities == null )
                throw new ArgumentNullException("entities");

            var repository = repositoryLocator.GetRepository<T>();
            foreach (var entity in entities)
                repository.Add(entity);
        }
        
        public void RemoveEntity<T>(T entity) where T : class, IEntity
        {
            if (entity == null )
                throw new ArgumentNullException("entity");

            var repository = repositoryLocator.GetRepository<T>();
            repository.Remove(entity);
        }

        [NotNull]
        public IRepository<T> GetRepository<T>() where T : class, IEntity
        {
            var repository = repositoryLocator.GetRepository<T>();
            // Unlike most methods here, these two throw DataAccessException when no repository is
            // registered for the type.
            if (repository == null)    
                throw new DataAccessException("Repository not found.", null, typeof(T));
            return repository;
        }

        [NotNull]
        public TRepository GetRepository<TRepository, TEntity>() where TRepository : IRepository<TEntity> where TEntity : class, IEntity
        {
            var repository = repositoryLocator.GetRepository<TEntity>();
            if (repository == null)
                throw new DataAccessException("Repository not found.", null, typeof(TEntity));
            // The cast throws InvalidCastException if the registered repository is not a
            // TRepository.
            return (TRepository)repository;
        }        


        // возвращает сохранённый объект

        public T GetSavedEntity<T>(T template) where T : class, IUpdatable
        {
            return GetEntity(template, false);
        }

        public T GetUpdatedEntity<T>(T template) where T : class, IUpdatable
        {
            return GetEntity(template, true);
        }

        /// <summary>
        /// An empty or unknown Id makes the template itself the result: an id is generated and it
        /// is saved. A known Id returns the stored object, which, when update is true, is
        /// overwritten from the template and saved. A null template gives null.
        /// </summary>
        protected T GetEntity<T>(T template, bool update) where T : class, IUpdatable
        {
            if (template == null)
                return null;

            bool entityExistsInDb = EntityExistsInDb(template);
            var entity = entityExistsInDb ? GetById<T>(template.Id) : template;

            entity.GenerateIdIfEmpty();

            if (update)
            {
                entity.Update(template);
                entity.SaveOrUpdate();
            }
            else if (!entityExistsInDb)
            {
                entity.Update(entity);
                entity.SaveOrUpdate();
            }
            
            return entity;
        }

        protected virtual bool EntityExistsInDb<T>(T entity) where T : class, IEntity
        {
            if (Guid.Empty.Equals(entity.Id))
                return false;
            var repo = GetRepository<T>();
            // Passes the runtime type, so a subclass instance is looked up as its actual type.
            return repo.Exists(entity.GetType(), entity.Id);
        }

        // если Id объектов не равны - удаляет старый объект
        public T GetUpdatedEntityWithRemove<T>(T entity, T template)
            where T : class, IUpdatable
        {
            return GetUpdatedEntityWithRemove(entity, template, true);
        }

        /// <summary>
        /// When the template resolves to null or to a different Id, the previous entity is removed
        /// from its repository or only marked deleted, as deleteFromDb says; a null previous entity
        /// removes nothing.
        /// </summary>
        public T GetUpdatedEntityWithRemove<T>(T entity, T template, bool deleteFromDb)
            where T : class, IUpdatable
        {
            // get from db or update
            var newEntity = GetUpdatedEntity(template);

            if ((newEntity == null && entity != null) || (newEntity != null && entity != null && !(newEntity.Id.Equals(entity.Id))))
            {
                if (deleteFromDb)
                    RemoveEntity(entity);
                else
                    entity.MarkDeleted(true);
            }

            return newEntity;
        }        

        public T SaveOrUpdate<T>(T entity) where T : class, IEntity
        {
            if (entity == null )
                throw new ArgumentNullException("entity");

            var repository = repositoryLocator.GetRepository<T>();
            return repository.SaveOrUpdate(entity);
        }

        public virtual void SaveOrUpdate<T>([NotNull]IEnumerable<T> entities) where T : class, IEntity
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            var repository = repositoryLocator.GetRepository<T>();
            foreach (var entity in entities)
                repository.SaveOrUpdate(entity);
        }

        /// <summary>
        /// Complete is reached only if the action returns, so an exception disposes the scope
        /// uncompleted and the ambient transaction is rolled back.
        /// </summary>
        public virtual void RunTransactedScoped(Action action)
        {
            if (UseScope)
            {
                using (var scope = new TransactionScope())
                {
                    RunTransacted(action);
                    scope.Complete();
                }
            }
            else
                RunTransacted(action);
        }

        public virtual void RunTransacted(Action action)
        {
            sessionManager.RunTransacted(action);
        }

        public void RunTransacted(Action<ISession> action)
        {
            sessionManager.RunTransacted(action);
        }

        /// <summary>
        /// Select throws ArgumentNullException on a null collection.
        /// </summary>
        public static List<Guid> GetIds<T>(ICollection<T> entities) where T:IEntity
        {
            return entities.Select(entity => entity.Id).ToList();
        }
        #region Revisions

        public virtual ICollection<Guid> GetExistingIds<T>(IList<Guid> ids) where T : class, IEntity
        {
            var entities = new List<Guid>();
            // Empty or null ids return an empty list without a query.
            if (ids == null || ids.Count == 0)
                return entities;
            
            return GetRepository<T>().GetExistingIds(ids);
        }

        public void AddOrUpdateEntities<T>(List<T> entities) where T : class, IUpdatable
        {
            foreach (var entity in entities)
                AddOrUpdateEntity(entity);
        }
 
        /// <summary>
        /// Merges the item into its stored counterpart, or saves it as new, then saves the returned
        /// object.
        /// </summary>
        public void AddOrUpdateEntity<T>(T entity) where T : class, IUpdatable
        {
            var savedEntity = GetUpdatedEntity(entity);
            savedEntity.SaveOrUpdate();
        }

        public IList<T> GetByRevision<T>(long revision) where T: class, IRevisionEntity
        {
            return GetRepository<T>().GetByRevision(revision);
        }

        public IDictionary<Guid, long> GetIdsByRevision<T>(long revision) where T: class, IRevisionEntity
        {
            return GetRepository<T>().GetIdsByRevision<T>(revision);
        }

        #endregion

        #region Validate entities

        public IList<string> ValidateEntityBeforeRemove(IEntity entity)
        {
            return ValidateEntity(entity, removeValidators);
        }

        public IList<string> ValidateEntityBeforeSave(IEntity entity)
        {
            return ValidateEntity(entity, saveOrUpdateValidators);
        }

        /// <summary>
        /// Runs, in list order, every validator whose CanValidate accepts the entity and
        /// concatenates their messages. The result is null when no validators exist or none
        /// returned messages, so callers must check for null rather than emptiness.
        /// </summary>
        protected virtual IList<string> ValidateEntity(IEntity entity, IList<IValidator> validators)
        {
            if (validators == null || validators.Count == 0)
                return null;
            List<string> warnings = null;
            foreach (var validator in validators)
                if (validator.CanValidate(entity))
                {
                    var messages = validator.Validate(entity);
                    if (messages != null)
                    {
                        warnings = warnings ?? new List<string>();
                        warnings.AddRange(messages);
                    }
                }
            return warnings;
        }

        #endregion

        #region Version

        public static string GetVersion()
        {
            // The version of the assembly that declares IEntity; null only when no version is set.
            Version version = typeof (IEntity).Assembly.GetName().Version;
            return version == null ? null : version.ToString();
        }

        #endregion

        private static readonly ILog Log = LogManager.GetLogger(typeof(EntitiesManager));
        /// <summary>
        /// Separate static locks, so loading instance data and loading the revision never wait on
        /// each other.
        /// </summary>
        private static readonly object InitInstanceLock = new object();
        private static readonly object InitRevisionLock = new object();
    }
}
