/*
 * Owns the NHibernate session factory for PostgreSQL and gives each thread at most one current
 * session, shared by all repositories on that thread. CallTransacted is the entry point: the
 * outermost call opens a session, stores it in the thread-local slot and runs the action in a
 * transaction, and nested calls on the same thread reuse that session without a new transaction.
 * CallInNewSession instead runs fully apart from the thread's session. Every transaction is given
 * a new revision through EntitiesUpdateContext before the action runs and releases it afterwards,
 * whether it commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Event;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Сессии NHibernate на PostgreSQL: сессия потока живет одну транзакцию и общая для всех репозиториев
    /// </summary>
    public class SessionManager : ISessionManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (SessionManager));

        /// <summary>
        /// Переменная окружения со строкой соединения
        /// </summary>
        public const string ConnectionStringVariable = "BRAROVO_CARD_CONNECTION";

        /// <summary>
        /// One slot per thread, so sessions of different threads never mix.
        /// </summary>
        private readonly ThreadLocal<ISession> sessions = new ThreadLocal<ISession>();
        private readonly Configuration configuration;
        private readonly ISessionFactory sessionFactory;
        /// <summary>
        /// Upper limit of values per IN query used by the repositories' InBlocks.
        /// </summary>
        private int maxBlockSize = 1000;

        public SessionManager(string connectionString)
        {
            configuration = new Configuration();
            configuration.DataBaseIntegration(db =>
            {
                db.Dialect<PostgreSQL83Dialect>();
                db.Driver<NpgsqlDriver>();
                db.ConnectionString = connectionString;
            });
            // Loads the mappings embedded in this assembly.
            configuration.AddAssembly(typeof (SessionManager).Assembly);
            var hooks = new EntityHooks(new List<IServiceListener> { new CountersListener() });
            // Appends the hooks after the post-load listeners that are already configured instead
            // of replacing them; the same instance is exposed as Hooks for the repositories'
            // BeforeSave calls.
            configuration.EventListeners.PostLoadEventListeners =
                configuration.EventListeners.PostLoadEventListeners.Concat(new IPostLoadEventListener[] { hooks }).ToArray();
            ConnectionString = connectionString;
            Hooks = hooks;
            sessionFactory = configuration.BuildSessionFactory();
        }

        /// <summary>
        /// Строка соединения по умолчанию: переменная BRAROVO_CARD_CONNECTION или база, которую создает scripts/setup-postgres.sh
        /// </summary>
        public static string DefaultConnectionString
        {
            get
            {
                // The environment variable wins when it is set; otherwise the built-in local
                // connection string is used.
                return System.Environment.GetEnvironmentVariable(ConnectionStringVariable)
                       ?? "Host=127.0.0.1;Port=5432;Database=brarovo_card;Username=brarovo;Password=brarovo";
            }
        }

        public virtual string ConnectionString { get; private set; }

        public virtual Configuration Configuration
        {
            get { return configuration; }
        }

        public virtual EntityHooks Hooks { get; private set; }

        public virtual ISessionFactory SessionFactory
        {
            get { return sessionFactory; }
        }

        public virtual int MaxBlockSize
        {
            get { return maxBlockSize; }
            set { maxBlockSize = value; }
        }

        /// <summary>
        /// Сессия транзакции, идущей в текущем потоке
        /// </summary>
        public virtual ISession CurrentSession
        {
            get { return sessions.Value; }
        }

        public virtual void ExecuteNativeUpdate(string query, params object[] parameters)
        {
            RunTransacted(session =>
            {
                var sqlQuery = session.CreateSQLQuery(query);
                // Parameters bind by position in array order; a null array binds none.
                for (var i = 0; parameters != null && i < parameters.Length; i++)
                {
                    sqlQuery.SetParameter(i, parameters[i]);
                }
                sqlQuery.ExecuteUpdate();
            });
        }

        public virtual void ExecuteUpdate(string queryString)
        {
            RunTransacted(session => { session.CreateQuery(queryString).ExecuteUpdate(); });
        }

        public virtual void RunTransacted(Action action)
        {
            RunTransacted(session => action());
        }

        public virtual void RunTransacted(Action<ISession> action)
        {
            CallTransacted(session =>
            {
                action(session);
                return true;
            });
        }

        /// <summary>
        /// Наибольшая ревизия среди сохраненных сущностей типа T (всех отображенных наследников)
        /// </summary>
        public virtual long GetMaxRevision<T>() where T : class, IEntity
        {
            // A polymorphic query can return one maximum per mapped class, and a class with no
            // rows gives null. For example, values null, 5 and 12 give 12, while only nulls give
            // 0.
            return CallTransacted(session => session.CreateQuery("select max(e.Revision) from " + typeof (T).FullName + " e")
                .List<object>().Where(value => value != null).Select(Convert.ToInt64).DefaultIfEmpty(0L).Max());
        }

        /// <summary>
        /// Выполняет действие в транзакции с новой ревизией в новой сессии потока, которая закрывается с концом транзакции;
        /// внутри уже идущей транзакции присоединяется к ней. При ошибке транзакция откатывается.
        /// </summary>
        public virtual TResult CallTransacted<TResult>(Func<ISession, TResult> action)
        {
            // A transaction is already running on this thread, so the action joins it without
            // opening a new session or transaction.
            if (sessions.Value != null)
            {
                return action(sessions.Value);
            }
            using (var session = sessionFactory.OpenSession())
            {
                // Published before the transaction starts so that repositories called inside the
                // action see this session as CurrentSession.
                sessions.Value = session;
                try
                {
                    return CallInTransaction(session, action);
                }
                finally
                {
                    // Cleared even after a failure, so the next call on this thread starts a fresh
                    // session instead of reusing a disposed one.
                    sessions.Value = null;
                }
            }
        }

        /// <summary>
        /// Выполняет действие в отдельной сессии и транзакции
        /// </summary>
        public virtual TResult CallInNewSession<TResult>(Func<ISession, TResult> action)
        {
            // The thread-local slot is left untouched, so CurrentSession keeps pointing at any
            // outer session.
            using (var session = sessionFactory.OpenSession())
            {
                return CallInTransaction(session, action);
            }
        }

        private static TResult CallInTransaction<TResult>(ISession session, Func<ISession, TResult> action)
        {
            using (var tx = session.BeginTransaction())
            {
                // The revision is bound to this transaction before the action runs, and the
                // finally block releases it even when the commit fails.
                EntitiesUpdateContext.InitNewRevision(tx);
                try
                {
                    var result = action(session);
                    tx.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    log.Warn("Transaction is rolled back", e);
                    // Rolls back only while the transaction is still active, for example not after
                    // a commit that already ended it.
                    if (tx.IsActive)
                    {
                        tx.Rollback();
                    }
                    // The original exception is rethrown with its stack trace after it has been
                    // logged.
                    throw;
                }
                finally
                {
                    EntitiesUpdateContext.ReleaseRevision(tx);
                }
            }
        }
    }
}
