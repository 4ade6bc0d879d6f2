/*
 * Runs the library against the shared PostgreSQL database from Db and checks its persistence
 * layer. It covers schema creation and upgrade tracking, the server instance record, saving and
 * aborting a service request, isolation between threads, revision numbering, and the unique-name
 * check on save. Tests that save data give it fresh unique names, so they can share the database
 * without clearing it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Xunit;

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Запуск библиотеки на PostgreSQL, сессии, ревизии и проверки при сохранении
    /// </summary>
    public class DataAccessTests
    {
        private static DbEntitiesManager Manager
        {
            get { return Db.Manager; }
        }

        [Fact]
        public void StartMakesTheSchemaFromAnEmptyDatabaseAndASecondRunFindsNothingToUpgrade()
        {
            // A second upgrades manager on the same session manager sees the schema that the first
            // access to Db.Manager built from the dropped database.
            var upgrades = new PostgreSqlUpgradesManager(Manager.SessionManager);
            using (var connection = upgrades.GetConnection())
            {
                Assert.True(upgrades.TableExists("service_request", connection));
                Assert.True(upgrades.ColumnExists("accountable", "group_id", connection));
                Assert.Contains(upgrades.GetDbVersion(connection).ExecutedScripts, script => script.Contains("create table accountable"));
            }
            // An empty result from Upgrade after start means no upgrade script is left to run.
            Assert.Empty(upgrades.Upgrade());
            // Starting also sets the process-wide EntitiesManager.Instance to this manager.
            Assert.Same(Manager, EntitiesManager.Instance);
        }

        [Fact]
        public void InstanceIsReadFromTheDatabaseAndItsChangesAreKept()
        {
            // The instance row read from the database carries the same id the manager reports. A
            // fresh database starts with ImportedRevision -1 and the machine name as the instance
            // name.
            var instance = Db.Call(() => Manager.GetSingleton<ServerInstance>());
            Assert.Equal(instance.InstanceId, Manager.InstanceId);
            Assert.Equal(Environment.MachineName, Manager.InstanceName);
            Assert.Equal(ServerInstanceStatus.Normal, Manager.InstanceStatus);
            Assert.Equal(-1, Manager.ImportedRevision);

            Manager.UpdateInstanceName("Касса 1");
            Manager.UpdateReplicationDisabledFlag(true);
            // Reload reads in a new transaction, so these asserts see what the Update calls
            // stored, not state cached in the manager.
            var saved = Db.Reload(instance);
            Assert.Equal("Касса 1", saved.InstanceName);
            Assert.True(saved.ReplicationDisabled);
            // The same row is also readable as a RegisteredServer under the instance id.
            Assert.Equal("Касса 1", Db.Call(() => Manager.GetById<RegisteredServer>(instance.InstanceId)).InstanceName);

            Manager.UpdateInstance("Касса 1", ServerInstanceStatus.Banned, "Нарушение регламента");
            saved = Db.Reload(instance);
            Assert.Equal(ServerInstanceStatus.Banned, saved.Status);
            Assert.Equal("Нарушение регламента", saved.BanReason);
            // Puts the shared instance record back to normal with replication enabled, because
            // every later test runs on this same instance.
            Manager.UpdateInstance("Касса 1", ServerInstanceStatus.Normal, null);
            Manager.UpdateReplicationDisabledFlag(false);
        }

        [Fact]
        public void ServiceRunIsSavedAndItsAbortOnTheRequestReadBackRestoresTheCounters()
        {
            // Organization 1000, card 0. UseService(source, destination, sum, requestId) moves 100
            // from the organization to the card, leaving 900 and 100.
            var build = new Build(1000, 0);
            var service = Db.Save(build, new TransferStrategy());
            var requestId = Guid.NewGuid();

            var response = Db.Call(() => service.UseService(build.Organization, build.Card, 100m, requestId));
            Assert.Equal(100m, response.OperationSum);

            // The request is found by the client request id passed to UseService, not by its own
            // Id.
            var request = Db.Call(() => Manager.Repositories.ServiceRequest.GetByClientRequestId(requestId));
            Assert.Equal(100m, request.Transactions.Single().Value);
            Assert.Equal(100m, Build.Balance((Accountable) request.Destination, build.Type));
            Assert.Equal(900m, Build.Balance((Accountable) request.Source, build.Type));

            // Aborting the request, loaded again in a new transaction, brings the card back to 0
            // and the organization to 1000.
            Db.Run(() => Manager.GetById<ServiceRequest>(request.Id).Abort());
            Assert.Equal(0m, Build.Balance(Db.Reload(build.Card), build.Type));
            Assert.Equal(1000m, Build.Balance(Db.Reload(build.Organization), build.Type));
            Assert.Equal(ServiceRequestStatus.Aborted, Db.Reload(request).Status);
        }

        [Fact]
        public void EachTransactionOfAPooledThreadReadsWhatOtherThreadsCommitted()
        {
            // The card starts at 100, and each payTen moves 10 from the card to the organization
            // in a transaction of its own.
            var build = new Build(1000, 100);
            var pay = Db.Save(build, new TransferStrategy());
            Action payTen = () => Db.Run(() => Manager.GetById<Service>(pay.Id).UseService(
                Manager.GetById<Accountable>(build.Card.Id), Manager.GetById<Accountable>(build.Organization.Id), 10, Guid.NewGuid()));
            Action<Action> onOtherThread = action =>
            {
                var thread = new Thread(() => action());
                thread.Start();
                thread.Join();
            };
            // One long-lived worker thread runs the queued actions in turn, like a pool thread
            // that serves several transactions one after another.
            var work = new BlockingCollection<Action>();
            var worker = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            worker.Start();
            decimal read = 0;

            // The first payment runs on a new thread: the card goes from 100 to 90.
            onOtherThread(payTen);
            using (var done = new SemaphoreSlim(0))
            {
                // The worker's first transaction reads 90. The semaphore holds the test until that
                // read is done, so the next payment cannot slip in before it.
                work.Add(() => read = Db.Call(() => Build.Balance(Manager.GetById<CardAccessor>(build.Card.Id), build.Type)));
                work.Add(() => done.Release());
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                // Another thread takes the card to 80, then the worker pays in its second
                // transaction. A final 70 is only reached if that transaction reads 80 and not the
                // 90 it saw before.
                onOtherThread(payTen);
                work.Add(payTen);
                work.CompleteAdding();
                worker.Join();
            }

            Assert.Equal(90m, read);
            Assert.Equal(70m, Build.Balance(Db.Reload(build.Card), build.Type));
        }

        [Fact]
        public void RevisionEntitySavedOnTheMainServerCarriesTheTransactionRevision()
        {
            var type = new CounterType("Посещения " + Guid.NewGuid());
            var revision = Db.Call(() =>
            {
                type.SaveOrUpdate();
                // The revision of the transaction that saved the type, read while that transaction
                // is still open.
                return EntitiesUpdateContext.Instance.Revision;
            });
            Assert.True(revision > 0);
            Assert.Equal(revision, Db.Reload(type).Revision);
            // The type is returned when asking from revision - 1 but not when asking from its own
            // revision.
            Assert.Contains(Db.Call(() => Manager.GetByRevision<CounterType>(revision - 1)), saved => saved.Id == type.Id);
            Assert.DoesNotContain(type.Id, Db.Call(() => Manager.GetIdsByRevision<CounterType>(revision)).Keys);
        }

        [Fact]
        public void MinUnsavedRevisionIsTheOldestOpenTransactionAndImportTakesNoNewRevision()
        {
            long outer = 0, inner = 0, min = 0;
            Db.Run(() =>
            {
                outer = EntitiesUpdateContext.Instance.Revision;
                // The inner transaction starts on another thread while the outer one is still
                // open, so two revisions are in use at the same time.
                var other = new Thread(() => Db.Run(() =>
                {
                    inner = EntitiesUpdateContext.Instance.Revision;
                    min = EntitiesUpdateContext.Instance.GetMinUnsavedRevision();
                }));
                other.Start();
                other.Join();
            });
            // Later transactions get higher revisions, and the minimum unsaved revision is the
            // oldest open one, outer. After both close it still reads outer.
            Assert.True(inner > outer);
            Assert.Equal(outer, min);
            Assert.Equal(outer, EntitiesUpdateContext.Instance.GetMinUnsavedRevision());

            // In import mode a new transaction takes no fresh number and reads outer again.
            EntitiesUpdateContext.Instance.BeginImport();
            try
            {
                Assert.Equal(outer, Db.Call(() => EntitiesUpdateContext.Instance.Revision));
            }
            finally
            {
                // Clear leaves import mode even when the assert fails, so later tests get new
                // revisions again.
                EntitiesUpdateContext.Instance.Clear();
            }
            // Init(0) is expected to throw while the library is running.
            Assert.Throws<BusinessProcessException>(() => EntitiesUpdateContext.Init(0));
        }

        [Fact]
        public void CounterTypeWithTheNameOfASavedOneIsRefused()
        {
            var name = "Скидка " + Guid.NewGuid();
            Db.Run(() => new CounterType(name).SaveOrUpdate());
            // Saving a second counter type with the same name is refused, and the user message
            // quotes the name.
            var error = Assert.Throws<BusinessProcessException>(() => Db.Run(() => new CounterType(name).SaveOrUpdate()));
            Assert.Contains(string.Format("Тип свойства  с именем '{0}' уже существует", name), error.UserMessage);
        }
    }
}
