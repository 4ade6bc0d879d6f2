/*
 * Boots the data layer. Start upgrades the PostgreSQL schema, builds the manager, ensures a
 * ServerInstance row exists (plus a RegisteredServer on the main server) and then initializes
 * EntitiesUpdateContext from the highest stored revision. The constructor wires the repository
 * factory, the repository locator, the events processor, and the validator lists for saving and
 * removing. Each validator shares this manager and its repositories.
 */
using System;
using System.Collections.Generic;
using log4net;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.DB.Validators;
using Brarovo.Card.Domain.BO.Events;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Запуск библиотеки: схема PostgreSQL, синглтоны базы, контекст ревизий и EntitiesManager с его частями
    /// </summary>
    public class DbEntitiesManager : EntitiesManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (DbEntitiesManager));

        protected DbEntitiesManager(SessionManager sessionManager, ServerType serverType)
        {
            // Repositories is assigned first because the locator below and every Validator call
            // read it.
            Repositories = new RepositoryFactory(sessionManager);
            this.sessionManager = sessionManager;
            this.serverType = serverType;
            repositoryLocator = new RepositoryLocator { RepositoryFactory = Repositories };
            EventsProcessor = new EventsProcessor { EntitiesManager = this };
            // The save-time list is kept apart from removeValidators; both lists are filled
            // through Validator, so every entry gets this manager and the repository factory.
            saveOrUpdateValidators = new List<IValidator>
            {
                Validator(new CounterTypeNameValidator()), Validator(new ExternalIdValidator()), Validator(new ClientsCodeValidator())
            };
            removeValidators = new List<IValidator>
            {
                Validator(new AccessorGroupsReferencesValidator()), Validator(new AccountTypesReferencesValidator()),
                Validator(new ClientsReferencesValidator()), Validator(new CounterTypesReferencesValidator()),
                Validator(new OrganizationsReferencesValidator()), Validator(new ServicesReferencesValidator())
            };
        }

        public virtual SessionManager SessionManager
        {
            // Cast back from the base field, which holds the SessionManager passed to the
            // constructor.
            get { return (SessionManager) sessionManager; }
        }

        public virtual IRepositoryFactory Repositories { get; private set; }

        /// <summary>
        /// Запускает библиотеку на базе connectionString: обновляет схему, создает синглтоны DBVersion и ServerInstance
        /// (на главном сервере и его RegisteredServer), инициализирует ревизии и возвращает EntitiesManager.Instance.
        /// </summary>
        public static DbEntitiesManager Start(string connectionString, ServerType serverType)
        {
            var sessionManager = new SessionManager(connectionString);
            var upgradesManager = new PostgreSqlUpgradesManager(sessionManager);
            // Schema scripts run before the manager exists, so the singleton check below works
            // against the upgraded tables.
            var scripts = upgradesManager.Upgrade();
            log.InfoFormat("Database schema upgraded by {0} scripts", scripts.Count);

            var manager = new DbEntitiesManager(sessionManager, serverType);
            manager.RunTransacted(() =>
            {
                // An existing ServerInstance makes later starts reuse the stored instance and skip
                // creating a RegisteredServer.
                if (manager.TryGetSingleton<ServerInstance>() != null)
                {
                    return;
                }
                // The instance name comes from the upgrades manager, which sets it to the machine
                // name.
                var instance = new ServerInstance(Guid.NewGuid(), upgradesManager.DefaultInstanceName, ServerInstanceStatus.Normal);
                manager.AddEntity(instance);
                if (serverType == ServerType.MainServer)
                {
                    // Only a main server registers itself, with the same id and name as its
                    // instance, the current time and the version from GetVersion.
                    manager.AddEntity(new RegisteredServer(instance.InstanceId, instance.InstanceName, DateTime.Now, ServerInstanceStatus.Normal)
                    {
                        Version = GetVersion()
                    });
                }
            });
            // Initialized only after the schema upgrade and singleton setup, from the highest
            // BaseRevisionEntity revision in the database.
            EntitiesUpdateContext.Init(sessionManager.GetMaxRevision<BaseRevisionEntity>());
            return manager;
        }

        private IValidator Validator<T>(TypeBasedAbstractValidator<T> validator) where T : class, IEntity
        {
            // Injects this manager and the repository factory into the validator before it goes
            // into a list.
            validator.EntitiesManager = this;
            validator.Repositories = Repositories;
            return validator;
        }
    }
}
