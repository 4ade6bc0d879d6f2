/*
 * Runs Service.UseService and ServiceRequest.Abort against the database through the Db helpers.
 * Each test builds a fixture with Build and saves services that carry one or more strategies. It
 * runs them through Use, then reloads the entities to check balances, stored transactions, card
 * status and saved events. ServiceRequestContext.Instance is one shared object. Tests write to it
 * (offline mode, external request) and read from it (AdditionalServices), so Dispose clears it
 * after each test.
 */
using System;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.Events;
using Brarovo.Card.Domain.Exceptions;
using Xunit;

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Service.UseService и ServiceRequest.Abort через запущенную библиотеку
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test and disposes it afterwards. Clearing here
        /// stops an offline request type or collected additional services from leaking into the
        /// next test.
        /// </summary>
        public void Dispose()
        {
            ServiceRequestContext.Instance.Clear();
        }

        /// <summary>
        /// Finds the stored ServiceRequest by the client request id that was passed to Use. Tests
        /// that need to inspect or abort a request therefore supply their own Guid.
        /// </summary>
        private static ServiceRequest Request(Guid clientRequestId)
        {
            return Db.Call(() => Db.Manager.Repositories.ServiceRequest.GetByClientRequestId(clientRequestId));
        }

        /// <summary>
        /// Reloads the service and both participants by id inside one Db.Call, so UseService works
        /// on entities loaded in that call rather than on the fixture objects. Without a requestId
        /// a fresh Guid is used, and the request cannot be looked up later.
        /// </summary>
        private static ServiceResponse Use(Service service, Accountable source, Accountable destination, decimal value, Guid? requestId = null)
        {
            return Db.Call(() => Db.Manager.GetById<Service>(service.Id).UseService(
                Db.Manager.GetById<Accountable>(source.Id), Db.Manager.GetById<Accountable>(destination.Id), value, requestId ?? Guid.NewGuid()));
        }

        /// <summary>
        /// Builds a one-item response template that reports the counter with the given code through
        /// the given retriever, under the same name, at position 1.
        /// </summary>
        private static CustomResponseTemplate Template(ValueRetrieverType retriever, string code)
        {
            return new CustomResponseTemplate(true)
            {
                ResponseItems = new[] { new CustomResponseTemplateItem { CounterCode = code, RetrieverType = retriever, EnableDestination = true, DestinationName = code, Position = 1 } }.ToList()
            };
        }

        /// <summary>
        /// With the organization at 1000 and the card at 0, the four strategies produce
        /// transactions 7 (Fee), 10 (Percent), 5 (5% of 100) and 100 (to the partner), in that
        /// order. The card gains 7 + 10 + 5 = 22, which is also the OperationSum. The organization
        /// ends at 1000 − 22 − 100 = 878, and the partner receives 100.
        /// </summary>
        [Fact]
        public void StrategiesRunInOrderMovingCounterValuesAndAnswerWithTemplateBlocks()
        {
            var build = new Build(1000, 0);
            var percentType = Db.Saved(new CounterType("Процент " + Guid.NewGuid()));
            // Fee sits on the organization's account; UseSource on the first strategy reads the 7
            // from the source side.
            build.Organization.GetActiveAccount(build.Type).Counters.Add(new AccountCounter("Fee", null, 7));
            build.Card.GetActiveAccount(build.Type).Counters.Add(new AccountCounter("Percent", null, 10) { CounterType = percentType });
            var partner = new Organization("Партнер " + Guid.NewGuid(), null);
            partner.AddAccount(build.Account(0, null));
            Db.Save(build);
            // The card owner belongs to the partner organization, which is mapped as the
            // destination of the organization transfer.
            build.Card.Owner = Db.Saved(new Client(LegalPosition.Natural, "Владелец", Db.Saved(partner)));
            var organizationTransfer = new OrganizationTransferStrategy();
            organizationTransfer.DestinationOrganizations[partner] = build.Type;
            var bonus = new BonusTransferStrategy { Percent = 5, Response = Template(ValueRetrieverType.NEW_VALUE_MINUS_OLD_VALUE, Build.Counter) };
            var service = Db.Save(build, new CounterValueTransferStrategy { UseSource = true, CounterCode = "Fee" },
                new CounterValueBonusTransferStrategy { CounterType = percentType }, bonus, organizationTransfer);
            // The Visits counter is added after the service is saved because it counts under the
            // service's id string. The service-level response template is set in the same run.
            Db.Run(() =>
            {
                var visits = new AccountableCounter("Visits", new[] { service.GetStringUpperId() }, 0);
                visits.Validators.Add(new LimitsValidator(10, null));
                Db.Manager.GetById<CardAccessor>(build.Card.Id).Counters.Add(visits);
                var saved = Db.Manager.GetById<Service>(service.Id);
                saved.Response = Template(ValueRetrieverType.VALUE_LEFT, "Visits");
                saved.SaveOrUpdate();
            });
            var requestId = Guid.NewGuid();

            var response = Use(service, build.Organization, build.Card, 100, requestId);

            // The expected values follow the order in which the strategies were passed to Db.Save.
            Assert.Equal(new[] { 7m, 10m, 5m, 100m }, Request(requestId).Transactions.Select(t => t.Value));
            Assert.Equal(22m, response.OperationSum);
            // The bonus strategy's block (new minus old, 5) comes before the service's block.
            // Visits shows 10 − 1 = 9 left under its limit of 10 after one use.
            Assert.Equal(new[] { Tuple.Create(Build.Counter, 5m), Tuple.Create("Visits", 9m) }, response.Blocks.Select(b => Tuple.Create(b.Name, b.Value)));
            // Read again after the response has been used, the request still holds the same four
            // transactions.
            Assert.Equal(new[] { 7m, 10m, 5m, 100m }, Request(requestId).Transactions.Select(t => t.Value));
            Assert.Equal(22m, Build.Balance(Db.Reload(build.Card), build.Type));
            Assert.Equal(878m, Build.Balance(Db.Reload(build.Organization), build.Type));
            Assert.Equal(100m, Build.Balance(Db.Reload(partner), build.Type));
        }

        /// <summary>
        /// A check records one zero-value transaction whose source is the card's active account,
        /// even though 500 exceeds the card's 40. Such a request is not abortable. A reset zeroes
        /// both the card counter (3) and the account balance (40) and stamps LastResetTime, while
        /// the organization stays at 1000.
        /// </summary>
        [Fact]
        public void CheckFindsTheAccountsWithoutMovingValueAndCannotBeAbortedWhileResetRestoresDefaults()
        {
            var build = new Build(1000, 0);
            build.Card.GetActiveAccount(build.Type).Counters[0].CounterValue = 40;
            build.Card.Counters.Add(new AccountableCounter("Visits", null, 0) { CounterValue = 3 });
            var check = Db.Save(build, new CheckStrategy());
            var reset = Db.Save(build, new ResetCountersStrategy());
            var requestId = Guid.NewGuid();

            Use(check, build.Card, build.Organization, 500, requestId);
            var request = Request(requestId);
            var transaction = request.Transactions.Single();
            Assert.Equal(0m, transaction.Value);
            Assert.Equal(build.Card.GetActiveAccount(build.Type).Id, transaction.Source.Id);
            Assert.False(request.IsAbortable);
            // Abort on a check request throws NotSupportedException rather than a business error.
            Assert.Throws<NotSupportedException>(() => Db.Run(() => Db.Manager.GetById<ServiceRequest>(request.Id).Abort()));
            Assert.Equal(40m, Build.Balance(Db.Reload(build.Card), build.Type));

            Use(reset, build.Card, build.Organization, 0);
            var card = Db.Reload(build.Card);
            Assert.Equal(0m, card.Counters.Single().CounterValue);
            Assert.Equal(0m, Build.Balance(card, build.Type));
            Assert.NotNull(card.Counters.Single().LastResetTime);
            Assert.Equal(1000m, Build.Balance(Db.Reload(build.Organization), build.Type));
        }

        /// <summary>
        /// Walks the card through activate, block, unblock, an aborted block and deactivate,
        /// checking Activity after each step.
        /// </summary>
        [Fact]
        public void StatusServicesChangeTheCardAndAbortRevertsTheChangeOnce()
        {
            var build = new Build();
            build.Card.Activity = ActivityStatus.Inactive;
            build.Card.TimeToLive = 2;
            build.Card.TimeToLiveIntervalType = IntervalType.Week;
            var activate = Db.Save(build, new ActivateStrategy());
            var block = Db.Save(build, new BlockStrategy());
            var unblock = Db.Save(build, new UnBlockStrategy());
            var deactivate = Db.Save(build, new DeactivateStrategy());
            var pay = Db.Save(build, new TransferStrategy());

            Use(activate, build.Card, build.Organization, 0);
            var card = Db.Reload(build.Card);
            Assert.Equal(ActivityStatus.Active, card.Activity);
            // With TimeToLive set to 2 weeks, the expected deactivation date is 13 days after
            // today.
            Assert.Equal(DateTime.Today.AddDays(13), card.DeactivationDate);

            Use(block, build.Card, build.Organization, 0);
            Assert.Equal(ActivityStatus.Deactivated, Db.Reload(build.Card).Activity);
            Assert.NotNull(Db.Reload(build.Card).WhenBlocked);
            // A blocked card is Deactivated, so a transfer from it is refused.
            Assert.Throws<BusinessProcessException>(() => Use(pay, build.Card, build.Organization, 1));
            Use(unblock, build.Card, build.Organization, 0);
            Assert.Equal(ActivityStatus.Active, Db.Reload(build.Card).Activity);
            Assert.NotNull(Db.Reload(build.Card).WhenUnBlocked);

            var blockId = Guid.NewGuid();
            Use(block, build.Card, build.Organization, 0, blockId);
            var blockRequest = Request(blockId);
            // Aborting the block restores Active and marks the request Aborted. A second abort of
            // the same request fails with a message containing "уже отменен".
            Db.Run(() => Db.Manager.GetById<ServiceRequest>(blockRequest.Id).Abort());
            Assert.Equal(ActivityStatus.Active, Db.Reload(build.Card).Activity);
            Assert.Equal(ServiceRequestStatus.Aborted, Request(blockId).Status);
            var second = Assert.Throws<BusinessProcessException>(() => Db.Run(() => Db.Manager.GetById<ServiceRequest>(blockRequest.Id).Abort()));
            Assert.Contains("уже отменен", second.UserMessage);

            Use(deactivate, build.Card, build.Organization, 0);
            Assert.Equal(ActivityStatus.Inactive, Db.Reload(build.Card).Activity);
        }

        /// <summary>
        /// Card balance 30 with minimum 0. In info mode, paying 100 leaves the card at 0 instead of
        /// −70, while the organization still receives the full 100 (1100). Online, a deleted card
        /// is refused.
        /// </summary>
        [Fact]
        public void InfoModeKeepsTheValueInsideLimitsAndOfflineRequestsRecordTheViolationAndGoThroughForDeletedParticipants()
        {
            var build = new Build(1000, 30, 0);
            var pay = Db.Save(build, new TransferStrategy());
            var deleted = new Build(1000, 100);
            var deletedPay = Db.Save(deleted, new TransferStrategy());
            Assert.Null(Db.Delete(deleted.Card));
            var refusal = Assert.Throws<BusinessProcessException>(() => Use(deletedPay, deleted.Card, deleted.Organization, 10));
            Assert.Contains("удален. Невозможно", refusal.UserMessage);
            var info = new Build(1000, 30, 0);
            info.Card.GetActiveAccount(info.Type).Counters[0].InfoMode = true;
            var infoPay = Db.Save(info, new TransferStrategy());

            Use(infoPay, info.Card, info.Organization, 100);
            Assert.Equal(0m, Build.Balance(Db.Reload(info.Card), info.Type));
            Assert.Equal(1100m, Build.Balance(Db.Reload(info.Organization), info.Type));

            // An offline request carrying an external processing time from five minutes ago lets
            // the same payments go through. The card drops to 30 − 100 = −70 and a
            // LIMITS_VIOLATION event is recorded. The deleted card pays 10 (100 → 90, organization
            // 1000 → 1010).
            ServiceRequestContext.Instance.ServiceRequestType = ServiceRequestType.Offline;
            ServiceRequestContext.Instance.ExternalServiceRequest = new ExternalServiceRequest { ProcessingTime = DateTime.Now.AddMinutes(-5) };
            Use(pay, build.Card, build.Organization, 100);
            Use(deletedPay, deleted.Card, deleted.Organization, 10);
            // Cleared before the assertions so that later reloads do not run under the offline
            // context.
            ServiceRequestContext.Instance.Clear();

            Assert.Equal(90m, Build.Balance(Db.Reload(deleted.Card), deleted.Type));
            Assert.Equal(1010m, Build.Balance(Db.Reload(deleted.Organization), deleted.Type));

            Assert.Equal(-70m, Build.Balance(Db.Reload(build.Card), build.Type));
            // Single expects exactly one event carrying this card's id: the violation from the
            // offline payment.
            var violation = Db.Call(() => Db.Manager.GetAll<Event>()).Single(e => e.Card == build.Card.Id);
            Assert.Equal(EventType.LIMITS_VIOLATION.Code, violation.EventTypeCode);
            Assert.Equal(build.Organization.Id, violation.Organization);
            Assert.Contains(pay.Name, violation.Comment);
            Assert.Contains("минимальный", violation.Comment);
        }

        /// <summary>
        /// The card uses its group's validators, so a payment of 1 from a zero balance is refused
        /// as BELOW_MINIMUM_LIMIT. A bonus of 10% of 500 adds 50 per use. The first use reaches 50
        /// and registers nothing. The second reaches the maximum of 100 and registers the check
        /// service in AdditionalServices. A third use adds 1 more, which exceeds 100 and is
        /// refused.
        /// </summary>
        [Fact]
        public void GroupTemplateValidatorsApplyToTheCardAndReachedLimitsRegisterTheirServices()
        {
            var build = new Build(1000, 0);
            var group = new AccessorGroup { Name = "Шаблон " + Guid.NewGuid() };
            group.Template.AddAccount(build.Account(0, 0));
            group.Template.Counters.Add(new AccountableCounter("Visits", null, 0));
            group.Template.Counters.Add(new AccountableCounter(null, null, 0));
            build.Card.Counters.Add(new AccountableCounter(null, null, 0));
            build.Card.GetActiveAccount(build.Type).Counters.Add(new AccountCounter(null, null, 0));
            build.Group = group;
            build.Card.Group = group;
            build.Card.UseParentValidators = true;
            var pay = Db.Save(build, new TransferStrategy());
            var bonus = Db.Save(build, new BonusTransferStrategy { Percent = 10 });
            var onMaximum = Db.Save(build, new CheckStrategy());
            Db.Run(() =>
            {
                // The limit and the max-value service list are set on the stored card's first
                // account counter, after saving, so that onMaximum already has an id.
                var counter = Db.Manager.GetById<CardAccessor>(build.Card.Id).GetActiveAccount(build.Type).Counters[0];
                counter.Validators.Add(new LimitsValidator(100, null));
                counter.MaxValueServices = new[] { onMaximum.Id }.ToList();
            });

            var refusal = Assert.Throws<ValidatorException>(() => Use(pay, build.Card, build.Organization, 1));
            Assert.Equal(ErrorCode.BELOW_MINIMUM_LIMIT, refusal.ErrorCode);

            Use(bonus, build.Organization, build.Card, 500);
            Assert.Empty(ServiceRequestContext.Instance.AdditionalServices);
            Use(bonus, build.Organization, build.Card, 500);
            // AdditionalServices is not cleared between the two bonus calls; it is empty after the
            // first and holds one id after the second.
            Assert.Equal(new[] { onMaximum.Id }, ServiceRequestContext.Instance.AdditionalServices.Select(s => s.Id));
            Assert.Throws<ValidatorException>(() => Use(bonus, build.Organization, build.Card, 10));
        }

        /// <summary>
        /// Fires seven event kinds in one run, then looks only at events dated within the last
        /// minute. Each check uses Contains or a filtered count, so other events in the store do
        /// not break it.
        /// </summary>
        [Fact]
        public void EventsProcessorSavesEachEventWithItsComment()
        {
            var build = new Build();
            Db.Save(build);
            var instanceId = Guid.NewGuid();
            var requestId = Guid.NewGuid();
            var events = Db.Manager.EventsProcessor;
            Db.Run(() =>
            {
                events.FireAuthorizationSuccess(build.Organization, build.Card);
                // With null entities, the comment is built from the two strings, giving "card-x"
                // and "cafe-x" in the text.
                events.FireAuthorizationFailure(null, null, "cafe-x", "card-x");
                // A value of 120 against a limit of 100 with the true flag is expected to produce
                // a comment naming "максимальный лимит 100" and the counter "Bonus".
                events.FireOutOfLimit("Оплата", build.Card, build.Organization, "Bonus", 120, 100, true);
                events.FireConnectionError(instanceId);
                events.FireConnectionRecovered(instanceId);
                events.FireOfflineProcessingError(instanceId, build.Organization, build.Card, requestId, 15);
                events.FireNomenclatureImportError();
            });
            var saved = Db.Call(() => Db.Manager.GetAll<Event>()).Where(e => e.Date >= DateTime.Now.AddMinutes(-1)).ToList();

            Assert.Contains(saved, e => e.EventTypeCode == "CARD_AUTHORIZATION" && e.Card == build.Card.Id && e.Comment == "Карта успешно авторизована");
            Assert.Contains(saved, e => e.EventTypeCode == "CARD_AUTHORIZATION" && e.Comment == "Ошибка авторизации карты card-x в организации cafe-x");
            Assert.Contains(saved, e => e.EventTypeCode == "LIMITS_VIOLATION" && e.Card == build.Card.Id && e.Organization == build.Organization.Id
                                        && e.Comment.Contains("Bonus") && e.Comment.Contains("максимальный лимит 100"));
            // The connection error and the recovery both carry the instance id and start with
            // CONNECTION_, giving a count of 2.
            Assert.Equal(2, saved.Count(e => e.InstanceId == instanceId && e.EventTypeCode.StartsWith("CONNECTION_")));
            Assert.Contains(saved, e => e.EventTypeCode == "OFFLINE_PROCESSING_ERROR" && e.Comment.Contains(requestId.ToString()) && e.Card == build.Card.Id);
            Assert.Contains(saved, e => e.EventTypeCode == "NOMENCLATURE_IMPORT_ERROR" && e.InstanceId == Db.Manager.InstanceId);
        }
    }
}
