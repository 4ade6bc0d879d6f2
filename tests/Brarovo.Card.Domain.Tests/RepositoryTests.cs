/*
 * Checks repository queries and the reference checks that refuse a delete. Each test saves its own
 * uniquely named data through Db and tries to delete an entity that is in use. It then searches
 * the refusal text for the services, cards, organizations, groups, clients and schedules that hold
 * the entity. Finally it deletes an unused entity of the same kind, where Delete returns null.
 * Lookup tests filter results down to the ids they created, because the shared database keeps rows
 * from other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.DAL;
using Xunit;

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Запросы репозиториев и проверки ссылок перед удалением
    /// </summary>
    public class RepositoryTests
    {
        private static IRepositoryFactory Repositories
        {
            get { return Db.Manager.Repositories; }
        }

        /// <summary>
        /// Runs one repository query in a transaction of its own and returns the result.
        /// </summary>
        private static T Query<T>(Func<IRepositoryFactory, T> query)
        {
            return Db.Call(() => query(Repositories));
        }

        /// <summary>
        /// A prefix plus eight hex characters of a new Guid, so names and codes stay unique across
        /// runs on the same database.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// A saved extra card in the build's group, with an empty Bonus account and an optional
        /// client as owner.
        /// </summary>
        private static CardAccessor Card(Build build, Client owner = null)
        {
            var card = new CardAccessor { Number = Unique("N"), ExternalId = Unique("card"), Group = build.Group, Owner = owner, Activity = ActivityStatus.Active };
            card.AddAccount(build.Account(0, null));
            return Db.Saved(card);
        }

        /// <summary>
        /// A saved group whose template account is a Bonus account plus the given counter. Because
        /// of the cast, only an AccountCounter can be passed.
        /// </summary>
        private static AccessorGroup GroupWithTemplate(Build build, AbstractCounter counter)
        {
            var group = new AccessorGroup { Name = Unique("Шаблон") };
            var account = build.Account(0, null);
            account.Counters.Add((AccountCounter) counter);
            group.Template.AddAccount(account);
            return Db.Saved(group);
        }

        [Fact]
        public void AccessorGroupInUseIsRefusedWithAtMostFiveCardsListed()
        {
            var build = new Build();
            var service = Db.Save(build, new TransferStrategy());
            // Four new cards plus the built card give the group five cards.
            var cards = Enumerable.Range(0, 4).Select(i => Card(build)).Concat(new[] { build.Card }).ToList();
            Db.Saved(new ScheduledTask(service, build.Group, null, IntervalType.Day));
            // Takes the text after the card list heading; indexing [1] throws if the heading is
            // missing.
            Func<string, string> listedCards = refusal => refusal.Split(new[] { "Существуют карты данного типа:" }, StringSplitOptions.None)[1];
            // With five cards every one is listed and no ellipsis appears.
            Assert.DoesNotContain("...", listedCards(Db.Delete(build.Group)));
            // A sixth card goes over the limit.
            cards.Add(Card(build));

            var message = Db.Delete(build.Group);
            Assert.Contains("Тип карты используется в следующих операциях:" + Environment.NewLine + service.Name, message);
            var listed = listedCards(message);
            // Exactly five of the six names are listed, and the list ends with a line holding only
            // an ellipsis.
            Assert.Equal(5, cards.Count(card => listed.Contains(card.DisplayableName)));
            Assert.Contains(Environment.NewLine + "..." + Environment.NewLine, listed);
            // The same refusal also names the service whose strategy uses the group and mentions
            // the scheduled task.
            Assert.Contains("Тип карты указан в расписании.", message);

            var unused = Db.Saved(new AccessorGroup(Unique("Пустая"), null));
            // The empty group deletes. GetByNames then finds only the built group, because the
            // deleted one is left out.
            Assert.Null(Db.Delete(unused));
            Assert.Equal(new[] { build.Group.Id }, Query(r => r.AccessorGroup.GetByNames(new[] { build.Group.Name, unused.Name })).Select(g => g.Id));
        }

        [Fact]
        public void AccountTypeInUseIsRefusedWithItsServicesCardsOrganizationsAndGroups()
        {
            var build = new Build();
            var service = Db.Save(build, new TransferStrategy());
            // This group's template account is of the built type, so the type is held by the
            // service, the card, the organization and the group.
            var group = GroupWithTemplate(build, new AccountCounter("Other", null, 0));

            // Each kind of holder gets its own heading in the refusal, followed by the holder's
            // name.
            var message = Db.Delete(build.Type);
            Assert.Contains("Тип счета используется в следующих операциях:" + Environment.NewLine + service.Name, message);
            Assert.Contains("Тип счета используется в следующих картах:" + Environment.NewLine + build.Card.DisplayableName, message);
            Assert.Contains("Тип счета используется в следующих организациях:" + Environment.NewLine + build.Organization.Name, message);
            Assert.Contains("Тип счета используется в типах карт:" + Environment.NewLine + group.Name, message);

            // A type nobody uses deletes.
            Assert.Null(Db.Delete(Db.Saved(new AccountType(Unique("Пустой"), ActivityStatus.Active))));
        }

        [Fact]
        public void ClientOwningCardsIsRefusedAndClientLookupsLeaveDeletedOnesOut()
        {
            var build = new Build();
            Db.Save(build);
            // The owner belongs to the built organization and has weekly notifications. The second
            // client also has weekly notifications but no organization, owns no card, and is
            // deleted below.
            var owner = Db.Saved(new Client(LegalPosition.Natural, Unique("Иван"), build.Organization) { Code = Unique("C"), NotificationPeriods = { IntervalType.Week } });
            var card = Card(build, owner);
            var gone = Db.Saved(new Client(LegalPosition.Legal, Unique("ООО"), null) { Code = Unique("C"), NotificationPeriods = { IntervalType.Week } });

            // The owner's refusal is exactly one heading, the card name and two line breaks.
            Assert.Equal("Клиент установлен владельцем следующих карт:" + Environment.NewLine + card.DisplayableName + Environment.NewLine + Environment.NewLine,
                Db.Delete(owner));
            Assert.Null(Db.Delete(gone));

            // Client codes, notification lookups and card lookups by client code all leave the
            // deleted client out.
            Assert.Contains(owner.Code, Query(r => r.Client.GetClientCodes()));
            Assert.DoesNotContain(gone.Code, Query(r => r.Client.GetClientCodes()));
            var weekly = Query(r => r.Client.GetLightByNotificationPeriodType(IntervalType.Week)).Select(c => c.Id).ToList();
            Assert.Contains(owner.Id, weekly);
            Assert.DoesNotContain(gone.Id, weekly);
            // Card ids are chosen by the owner's notification period: weekly matches and monthly
            // does not.
            Assert.Contains(card.Id, Query(r => r.CardAccessor.GetCardIdsByClientIntervalType(IntervalType.Week)));
            Assert.DoesNotContain(card.Id, Query(r => r.CardAccessor.GetCardIdsByClientIntervalType(IntervalType.Month)));
            Assert.Equal(new[] { card.Id }, Query(r => r.CardAccessor.GetCardsByClientCodes(new[] { owner.Code, gone.Code })).Select(c => c.Id));

            // A new client that reuses the owner's code is refused on save, and the message quotes
            // the code.
            var error = Assert.Throws<Exceptions.BusinessProcessException>(() => Db.Saved(new Client(LegalPosition.Natural, "Двойник", null) { Code = owner.Code }));
            Assert.Contains(string.Format("Клиент с кодом '{0}' уже существует", owner.Code), error.UserMessage);
        }

        [Fact]
        public void CounterTypeInUseIsRefusedWithEveryOwnerOfItsCounters()
        {
            var build = new Build();
            var type = Db.Saved(new CounterType(Unique("Процент")));
            // The same counter type is put on a card counter, on the organization's account
            // counter, on the account type's template and on a group template.
            build.Card.Counters.Add(new AccountableCounter("Percent", null, 5) { CounterType = type });
            build.Organization.GetActiveAccount(build.Type).Counters.Add(new AccountCounter("Percent", null, 5) { CounterType = type });
            build.Type.Template.Counters.Add(new AccountCounter("Percent", null, 5) { CounterType = type });
            Db.Save(build);
            var group = GroupWithTemplate(build, new AccountCounter("Percent", null, 5) { CounterType = type });

            // The refusal names a holder of each kind under its own heading.
            var message = Db.Delete(type);
            Assert.Contains("Тип свойства указан в следующих картах:" + Environment.NewLine + build.Card.DisplayableName, message);
            Assert.Contains("Тип свойства указан в следующих типах карт:" + Environment.NewLine + group.Name, message);
            Assert.Contains("Тип свойства указан в следующих типах счетов:" + Environment.NewLine + build.Type.Name, message);
            Assert.Contains("Тип свойства указан в следующих организациях:" + Environment.NewLine + build.Organization.Name, message);

            var unused = Db.Saved(new CounterType(Unique("Пустой")));
            Assert.Null(Db.Delete(unused));
            // GetByNames finds only the type still in use; the deleted unused one is left out.
            Assert.Equal(new[] { type.Id }, Query(r => r.CounterType.GetByNames(new[] { type.Name, unused.Name })).Select(t => t.Id));
        }

        [Fact]
        public void OrganizationInUseIsRefusedWithItsServicesClientsAndSchedule()
        {
            var build = new Build();
            var service = Db.Save(build, new TransferStrategy());
            var client = Db.Saved(new Client(LegalPosition.Natural, Unique("Петр"), build.Organization));
            Db.Saved(new ScheduledTask(service, null, build.Organization, IntervalType.Month));

            var message = Db.Delete(build.Organization);
            Assert.Contains("Организация используется в следующих операциях:" + Environment.NewLine + service.Name, message);
            Assert.Contains("Организация проставлена для следующих клиентов:" + Environment.NewLine + client.Name, message);
            Assert.Contains("Организация указана в расписании.", message);

            Assert.Null(Db.Delete(Db.Saved(new Organization(Unique("Закрыта"), Unique("org")))));
        }

        [Fact]
        public void ServiceCountedByCountersIsRefusedAndServiceLookupsFindItByMappingAndParticipants()
        {
            var build = new Build();
            var service = Db.Save(build, new TransferStrategy());
            var other = new Build();
            Db.Save(other);
            // A card counter whose filter holds the service's upper-case id string, and an
            // organization counter whose MaxValueServices lists the service. Both are reported as
            // uses of the service.
            build.Card.Counters.Add(new AccountableCounter("Uses", new[] { service.GetStringUpperId() }, 0));
            build.Organization.GetActiveAccount(build.Type).Counters[0].MaxValueServices = new List<Guid> { service.Id };
            Db.Run(() =>
            {
                // The service's own id string serves as its external mapping key for the lookup
                // below.
                service.ExternalMapping.Add(service.Id.ToString());
                service.SaveOrUpdate();
                build.Card.SaveOrUpdate();
                build.Organization.SaveOrUpdate();
                // A yearly task that names the service, so the refusal also mentions the schedule.
                new ScheduledTask(service, build.Group, build.Organization, IntervalType.Year).SaveOrUpdate();
            });

            var message = Db.Delete(service);
            Assert.Contains("Операция указана в свойствах следующих карт:" + Environment.NewLine + build.Card.DisplayableName, message);
            Assert.Contains("Операция указана в свойствах следующих организаций:" + Environment.NewLine + build.Organization.Name, message);
            Assert.Contains("Операция указана в расписании.", message);

            Assert.Equal(service.Id, Query(r => r.Service.GetUniqueFromMapping(service.Id.ToString())).Id);
            // The service is acceptable for the built card or its group with the built
            // organization. It is not acceptable for the other build's card, whose group the
            // strategy does not list.
            Assert.Contains(service.Id, Query(r => r.Service.GetAcceptableServices(build.Card, build.Organization)).Select(s => s.Id));
            Assert.DoesNotContain(service.Id, Query(r => r.Service.GetAcceptableServices(other.Card, build.Organization)).Select(s => s.Id));
            Assert.Contains(service.Id, Query(r => r.Service.GetAcceptableServices(build.Group, build.Organization)).Select(s => s.Id));

            // A check-only service of the other build with mapping "shared" deletes, and after
            // that the mapping finds nothing.
            var unused = Db.Save(other, new CheckStrategy());
            Db.Run(() => { unused.ExternalMapping.Add("shared"); unused.SaveOrUpdate(); });
            Assert.Null(Db.Delete(unused));
            Assert.Null(Query(r => r.Service.GetUniqueFromMapping("shared")));
        }

        [Fact]
        public void CardLookupsByNumberAndExternalIdPreferActiveAndRefuseDuplicates()
        {
            var build = new Build();
            Db.Save(build);
            var deleted = Card(build);
            Db.Delete(deleted);
            // The deleted, inactive and active cards all share one external id.
            var inactive = new CardAccessor { Number = Unique("N"), ExternalId = deleted.ExternalId, Group = build.Group, Activity = ActivityStatus.Inactive };
            var active = new CardAccessor { Number = Unique("N"), ExternalId = deleted.ExternalId, Group = build.Group, Activity = ActivityStatus.Active };

            Assert.Equal(build.Card.Id, Query(r => r.CardAccessor.GetUniqueByNumber(build.Card.Number)).Id);
            // Both lookups skip the deleted card. Once the inactive card is saved, the external id
            // lookup finds it.
            Assert.Null(Query(r => r.CardAccessor.GetUniqueByNumber(deleted.Number)));
            Assert.Null(Query(r => r.Accessor.GetFirstActiveOrNotDeletedByExternalId(deleted.ExternalId)));
            Db.Saved(inactive);
            Assert.Equal(inactive.Id, Query(r => r.Accessor.GetFirstActiveOrNotDeletedByExternalId(deleted.ExternalId)).Id);

            // Saving the active card while the inactive one holds the same external id is refused.
            var error = Assert.Throws<Exceptions.BusinessProcessException>(() => Db.Saved(active));
            Assert.Contains(string.Format("Карта с идентификатором '{0}' уже существует", deleted.ExternalId), error.UserMessage);
        }

        [Fact]
        public void RequestLookupsFindTheCardsLastAbortableRequestsChildrenAndPeriod()
        {
            // The card starts at 1000, so both payments from the card succeed.
            var build = new Build(1000, 1000);
            var transfer = Db.Save(build, new TransferStrategy());
            var check = Db.Save(build, new CheckStrategy());
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            var checking = Guid.NewGuid();
            var start = DateTime.Now;
            Db.Run(() => transfer.UseService(build.Card, build.Organization, 1, first));
            Db.Run(() => transfer.UseService(build.Card, build.Organization, 2, second));
            Db.Run(() => check.UseService(build.Card, build.Organization, 0, checking));
            var parent = Query(r => r.ServiceRequest.GetByClientRequestId(first));
            var child = Query(r => r.ServiceRequest.GetByClientRequestId(second));
            // The second transfer becomes a child of the first.
            Db.Run(() => { child.ParentRequest = parent; child.SaveOrUpdate(); });

            // Results come newest first. With true the check request is included, and the top two
            // are checking and second. With false only the two transfers come back, even though
            // five are allowed.
            Assert.Equal(new[] { checking, second }, Query(r => r.ServiceRequest.GetLastActiveByAccessor(build.Card, true, 2)).Select(q => q.ClientRequestId));
            Assert.Equal(new[] { second, first }, Query(r => r.ServiceRequest.GetLastActiveByAccessor(build.Card, false, 5)).Select(q => q.ClientRequestId));
            // Once the child is aborted, the card's last abortable request is the first transfer.
            Db.Run(() => Db.Manager.GetById<ServiceRequest>(child.Id).Abort());
            Assert.Equal(first, Query(r => r.ServiceRequest.GetLastActiveAbortableByAccessor(build.Card)).ClientRequestId);
            // The aborted child is still listed as a child of the first request.
            Assert.Equal(new[] { child.Id }, Query(r => r.ServiceRequest.GetChildRequests(parent)).Select(q => q.Id));
            // All three requests of the period have the card as their source.
            Assert.Equal(3, Query(r => r.ServiceRequest.GetByPeriod(start, DateTime.Now)).Count(q => q.Source.Equals(build.Card)));
        }

        [Fact]
        public void ExternalRequestLookupsGiveTheNewOnesOldestFirst()
        {
            // Three external requests one day apart from 1 January 2001: the first two are New and
            // the last is Processed.
            var requests = Enumerable.Range(0, 3).Select(i => new ExternalServiceRequest
            {
                ProcessingTime = new DateTime(2001, 1, 1).AddDays(i),
                ServiceRequestId = Guid.NewGuid(),
                Status = i == 2 ? ExternalServiceRequestStatus.Processed : ExternalServiceRequestStatus.New
            }).ToList();
            Db.Run(() => requests.ForEach(request => request.SaveOrUpdate()));
            // Keeps only this test's ids, in the order the query returned them.
            Func<IEnumerable<ExternalServiceRequest>, Guid[]> mine = found => found.Select(r => r.Id).Where(id => requests.Any(r => r.Id == id)).ToArray();

            // New requests come oldest first. The call that passes the first request's id returns
            // only the second one.
            Assert.Equal(new[] { requests[0].Id, requests[1].Id }, mine(Query(r => r.ExternalServiceRequest.GetNotProcessedRequests())));
            Assert.Equal(new[] { requests[1].Id }, mine(Query(r => r.ExternalServiceRequest.GetNotProcessedRequests(1, new[] { requests[0].Id }))));
            Assert.Equal(new[] { requests[2].Id }, mine(Query(r => r.ExternalServiceRequest.GetRequestsByStatuses(new[] { ExternalServiceRequestStatus.Processed }))));
            // A request is found by its ServiceRequestId, not by its own Id.
            Assert.Equal(requests[1].Id, Query(r => r.ExternalServiceRequest.GetByRequestId(requests[1].ServiceRequestId.Value)).Id);
        }

        [Fact]
        public void ServersSilentLongerThanTheDelayAreProblemsAndReconnectedOnesRecovered()
        {
            // Every server registered an hour ago. silent last connected then, never has no
            // connection time, banned is banned, reported already has its connection error event,
            // and recovered has that event but connected just now.
            var old = DateTime.Now.AddHours(-1);
            var silent = new RegisteredServer(Guid.NewGuid(), "silent", old, ServerInstanceStatus.Normal) { WhenLastConnected = old };
            var neverConnected = new RegisteredServer(Guid.NewGuid(), "never", old, ServerInstanceStatus.Normal);
            var banned = new RegisteredServer(Guid.NewGuid(), "banned", old, ServerInstanceStatus.Banned);
            var reported = new RegisteredServer(Guid.NewGuid(), "reported", old, ServerInstanceStatus.Normal) { ConnectionErrorEventCreated = true, WhenLastConnected = old };
            var recovered = new RegisteredServer(Guid.NewGuid(), "recovered", old, ServerInstanceStatus.Normal) { ConnectionErrorEventCreated = true, WhenLastConnected = DateTime.Now };
            var servers = new[] { silent, neverConnected, banned, reported, recovered };
            Db.Run(() => { foreach (var server in servers) server.SaveOrUpdate(); });
            // Sorted names of this test's servers only.
            Func<IEnumerable<RegisteredServer>, string[]> mine = found => found.Where(s => servers.Any(m => m.Id == s.Id)).Select(s => s.InstanceName).OrderBy(n => n).ToArray();

            // With a delay of 60, silent and never are the problem servers; banned is skipped, and
            // reported already has its event.
            Assert.Equal(new[] { "never", "silent" }, mine(Query(r => r.RegisteredServer.GetProblemServers(60))));
            // Only recovered has an error event and a recent connection.
            Assert.Equal(new[] { "recovered" }, mine(Query(r => r.RegisteredServer.GetRecoveredServers(60))));
        }
    }
}
