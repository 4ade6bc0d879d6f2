/*
 * Gives every test the same library instance. The first access to Manager drops the schema of the
 * default database and starts the library as the main server; every later access gets that same
 * manager. Run and Call wrap work in a transaction of that manager. Reload, Delete, Saved and Save
 * build on them, so each helper call runs its own transaction.
 */
using System;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Xunit;

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Библиотека, запущенная один раз на пустой базе настройки по умолчанию (главный сервер)
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Lazy makes the drop and start run once per test run, on whichever test needs the
        /// database first.
        /// </summary>
        private static readonly Lazy<DbEntitiesManager> manager = new Lazy<DbEntitiesManager>(() =>
        {
            new PostgreSqlUpgradesManager(new SessionManager(SessionManager.DefaultConnectionString)).DropSchema();
            return DbEntitiesManager.Start(SessionManager.DefaultConnectionString, ServerType.MainServer);
        });

        public static DbEntitiesManager Manager
        {
            get { return manager.Value; }
        }

        public static void Run(Action action)
        {
            Manager.RunTransacted(action);
        }

        public static T Call<T>(Func<T> action)
        {
            // The result is carried out through this local because RunTransacted takes an Action
            // that returns nothing.
            T result = default(T);
            Manager.RunTransacted(() => { result = action(); });
            return result;
        }

        /// <summary>
        /// Перечитывает сущность в новой транзакции
        /// </summary>
        public static T Reload<T>(T entity) where T : class, IEntity
        {
            return Call(() => Manager.GetById<T>(entity.Id));
        }

        /// <summary>
        /// Помечает сущность удаленной; возвращает сообщение отказа или null, если она удалена
        /// </summary>
        public static string Delete<T>(T entity) where T : class, IEntity
        {
            try
            {
                // Marks a copy loaded by Id inside the transaction; the object passed in keeps its
                // own IsDeleted value.
                Run(() => Manager.GetById<T>(entity.Id).MarkDeleted(true));
            }
            catch (BusinessProcessException e)
            {
                // A refused delete surfaces as BusinessProcessException, and its user message
                // lists what still refers to the entity.
                return e.UserMessage;
            }
            // On success the flag is checked in a new transaction, so a delete that was not stored
            // fails the test here.
            Assert.True(Reload(entity).IsDeleted);
            return null;
        }

        public static T Saved<T>(T entity) where T : class, IEntity
        {
            Run(entity.SaveOrUpdate);
            return entity;
        }

        /// <summary>
        /// Сохраняет участников и услугу с данными действиями
        /// </summary>
        public static Service Save(Build build, params Strategy[] strategies)
        {
            // A random six-character part keeps service names unique in the shared database.
            var service = new Service("Операция " + Guid.NewGuid().ToString("N").Substring(0, 6));
            foreach (var strategy in strategies)
            {
                service.AddStrategy(build.Strategy(strategy));
            }
            Run(() =>
            {
                // Saved in order of reference: the accounts point to the type and the card points
                // to the group.
                build.Type.SaveOrUpdate();
                build.Group.SaveOrUpdate();
                build.Organization.SaveOrUpdate();
                build.Card.SaveOrUpdate();
                // With no strategies only the participants are saved. The service is still
                // returned but was never stored.
                if (strategies.Length > 0)
                {
                    service.SaveOrUpdate();
                }
            });
            return service;
        }
    }
}
