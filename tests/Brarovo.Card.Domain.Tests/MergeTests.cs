/*
 * Checks how EntitiesManager merges incoming objects that carry the Ids of saved ones.
 * GetUpdatedEntity copies the number, counter value, validators, period and strategies from such a
 * template onto the saved entity, but in import mode it keeps the saved counter value. The tests
 * also cover adding new entities together with their parts, GetSavedEntity returning the stored
 * copy unchanged, and UpdateEntitiesDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.Exceptions;
using Xunit;

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Слияние сохраненных сущностей с шаблонами (объектами API с теми же Id) через EntitiesManager
    /// </summary>
    public class MergeTests
    {
        /// <summary>
        /// Makes a card template that reuses the Ids of the built card, its account and its first
        /// counter, so the merge matches them. It changes the number, the counter value, the limits
        /// (max 500, min 0) and the period to monthly.
        /// </summary>
        private static CardAccessor Template(Build build, decimal counterValue)
        {
            var account = build.Card.GetActiveAccount(build.Type);
            var counter = account.Counters[0];
            var counterTemplate = new AccountCounter(counter.Code, counter.FilterItems, 0) { Id = counter.Id, CounterValue = counterValue };
            counterTemplate.Validators.Add(new LimitsValidator(500, 0));
            counterTemplate.PeriodControl = new SimplePeriodControl(DateTime.Today.AddDays(1), IntervalType.Month);
            var template = new CardAccessor { Id = build.Card.Id, Number = "Новый " + counterValue, ExternalId = build.Card.ExternalId, Group = build.Group, Activity = ActivityStatus.Active };
            template.AddAccount(new Account(build.Type, "Бонусы", new[] { counterTemplate }) { Id = account.Id });
            return template;
        }

        [Fact]
        public void CardIsUpdatedFromItsTemplateKeepingTheSavedCounterValueOnImport()
        {
            var build = new Build(1000, 30);
            Db.Save(build);

            // Outside import, the template's counter value 999 replaces the saved 30.
            Db.Run(() => Db.Manager.GetUpdatedEntity(Template(build, 999)));
            var card = Db.Reload(build.Card);
            var counter = card.GetActiveAccount(build.Type).GetActiveCounters().Single();
            Assert.Equal("Новый 999", card.Number);
            Assert.Equal(999m, counter.CounterValue);
            Assert.Equal(500m, ((LimitsValidator) counter.GetActiveValidators().Single()).MaxValue);
            Assert.Equal(IntervalType.Month, ((SimplePeriodControl) counter.GetActivePeriodControl()).IntervalType);

            EntitiesUpdateContext.Instance.BeginImport();
            try
            {
                // In import mode the same merge still changes the number.
                Db.Run(() => Db.Manager.GetUpdatedEntity(Template(build, 777)));
            }
            finally
            {
                EntitiesUpdateContext.Instance.Clear();
            }
            var imported = Db.Reload(build.Card);
            Assert.Equal("Новый 777", imported.Number);
            // The balance stays at 999 instead of the template's 777, and merging the
            // one-validator template again still leaves a single validator.
            Assert.Equal(999m, Build.Balance(imported, build.Type));
            Assert.Single(imported.GetActiveAccount(build.Type).GetActiveCounters().Single().GetActiveValidators());
        }

        [Fact]
        public void ServiceTemplateReplacesStrategiesButCannotDropASystemOne()
        {
            var build = new Build();
            // IsSystem marks the check strategy as one a template may not drop.
            var system = new CheckStrategy { IsSystem = true };
            var service = Db.Save(build, system, new TransferStrategy());
            var bonusTemplate = build.Strategy(new BonusTransferStrategy { Percent = 3, Response = new CustomResponseTemplate(true) });

            var withoutSystem = new Service(service.Name) { Id = service.Id };
            withoutSystem.AddStrategy(bonusTemplate);
            // A template that leaves out the system strategy's Id is refused with
            // DataAccessException.
            var error = Assert.Throws<DataAccessException>(() => Db.Run(() => Db.Manager.GetUpdatedEntity(withoutSystem)));
            Assert.Equal("Невозможно удалить системное действие", error.UserMessage);

            // The template has the same Id, a new name and one external mapping. It holds the
            // bonus strategy and keeps the system strategy by its Id. The merged service lists its
            // active strategies in the template's order.
            var template = new Service("Переименована") { Id = service.Id, ExternalMapping = { "pos-1" } };
            template.AddStrategy(bonusTemplate);
            template.AddStrategy(new CheckStrategy { Id = system.Id, IsSystem = true });
            Db.Run(() => Db.Manager.GetUpdatedEntity(template));

            var saved = Db.Reload(service);
            Assert.Equal("Переименована", saved.Name);
            Assert.Equal(new[] { "BonusTransferStrategy", "CheckStrategy" }, saved.GetActiveStrategies().Select(s => s.GetCode()));
            var bonus = (BonusTransferStrategy) saved.GetActiveStrategies()[0];
            Assert.Equal(3m, bonus.Percent);
            // The bonus strategy's organization map survives the merge and points at the built
            // type.
            Assert.Equal(build.Type.Id, bonus.SourceOrganizations.Single(p => p.Key.Id == build.Organization.Id).Value.Id);
            Assert.True(bonus.Response.Enable);
            // The mapping pos-1 now finds this service.
            Assert.Equal(saved.Id, Db.Call(() => Db.Manager.Repositories.Service.GetUniqueFromMapping("pos-1")).Id);
        }

        [Fact]
        public void NewEntitiesAreAddedWithTheirPartsAndSavedOnesAreReturnedAsTheyAre()
        {
            var build = new Build();
            var service = Db.Save(build, new TransferStrategy());
            // A new service type whose only mapping refers to an organization and a service that
            // are already saved.
            var serviceType = new ServiceType { Name = "Кэшбэк", Mappings = { new ServiceTypeMapping { Organization = build.Organization, Service = service } } };
            // A weekly task for the saved service, group and organization, with value 5.
            var task = new ScheduledTask(service, build.Group, build.Organization, IntervalType.Week) { Value = 5 };

            Db.Run(() =>
            {
                Db.Manager.AddOrUpdateEntity(serviceType);
                Db.Manager.AddOrUpdateEntities(new[] { task }.ToList());
            });
            // Same Id and external id but a different name. GetSavedEntity returns the stored
            // organization with its old name, not the template.
            var renamed = new Organization("Другое имя", build.Organization.ExternalId) { Id = build.Organization.Id };
            Assert.Equal(build.Organization.Name, Db.Call(() => Db.Manager.GetSavedEntity(renamed)).Name);

            var savedType = Db.Reload(serviceType);
            Assert.Equal(service.Id, savedType.Mappings.Single().Service.Id);
            var savedTask = Db.Reload(task);
            Assert.Equal(5m, savedTask.Value);
            Assert.Equal(CountersUtil.GetNextDate(IntervalType.Week, DateTime.Now), savedTask.NextExecution);

            var map = new Dictionary<Organization, AccountType> { { build.Organization, build.Type } };
            // With a null second argument, the map's value comes back as the same AccountType
            // instance and the map is left empty.
            Assert.Same(build.Type, Db.Manager.UpdateEntitiesDictionary(map, null).Single());
            Assert.Empty(map);
        }
    }
}
