/*
 * Checks domain rules that need little or no database: cron and calendar periods for counters,
 * placeholder filling in notification messages, accounts and counters copied from group templates,
 * account type checks on organizations and cards, and cloning of report parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Domain.Reporting.CardOperationTurnover;
using Xunit;

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Сброс по периодам, сообщения, настройка карт и организаций, параметры отчетов
    /// </summary>
    public class DomainRulesTests
    {
        [Fact]
        public void CronPeriodControlSavedWithACounterResetsItAtTheNextFireTime()
        {
            // An expression that does not parse is refused as soon as it is set, with a fixed user
            // message.
            Assert.Equal("Период задан неверно", Assert.Throws<BusinessProcessException>(() => new CronPeriodControl { Expression = "every day" }).UserMessage);

            var build = new Build();
            build.Card.Counters.Add(new AccountableCounter("Visits", new[] { "visit" }, 0)
            {
                // The period date is a minute in the past and the cron expression fires daily at
                // midnight. So the first count after saving finds the period over: the stored 5 is
                // reset before 1 is counted, and the expiry moves to next midnight.
                CounterValue = 5, PeriodControl = new CronPeriodControl(DateTime.Now.AddMinutes(-1), "0 0 0 * * ?")
            });
            Db.Save(build);
            // The counter is counted on a freshly loaded card, so the period comes from what was
            // saved.
            var counter = Db.Reload(build.Card).Counters.Single();

            counter.Count("visit", 1, false, null);

            Assert.Equal(1m, counter.CounterValue);
            Assert.Equal(DateTime.Today.AddDays(1), counter.PeriodControl.ExpireDate);
        }

        [Fact]
        public void PeriodsStartOnTheFirstDayOfTheWeekMonthAndYear()
        {
            // 13 December 2026 is a Sunday and weeks start on Monday, so its week began on 7
            // December and the next one starts on the 14th. Next dates drop the time of day.
            var sunday = new DateTime(2026, 12, 13, 15, 30, 0);
            Assert.Equal(new DateTime(2026, 12, 14), CountersUtil.GetNextDate(IntervalType.Day, sunday));
            Assert.Equal(new DateTime(2026, 12, 7), CountersUtil.GetInitTime(IntervalType.Week, sunday));
            Assert.Equal(new DateTime(2026, 12, 14), CountersUtil.GetNextDate(IntervalType.Week, sunday));
            // A month rolls over to the first day of the next month; a year starts on 1 January.
            Assert.Equal(new DateTime(2027, 1, 1), CountersUtil.GetNextDate(IntervalType.Month, sunday));
            Assert.Equal(new DateTime(2026, 1, 1), CountersUtil.GetInitTime(IntervalType.Year, sunday));
            Assert.Equal(new DateTime(2027, 1, 1), CountersUtil.GetNextDate(IntervalType.Year, sunday));
        }

        [Fact]
        public void NotificationMessagesAreFilledFromTheCounterValues()
        {
            // The counter starts at 10 with an expiry on 1 January 2030.
            var counter = new AccountCounter("Bonus", null, 10) { PeriodControl = new SimplePeriodControl(new DateTime(2030, 1, 1), IntervalType.Year) };
            // Maximum 100 and minimum 0, so MinValue and MaxValue appear among the values.
            counter.Validators.Add(new LimitsValidator(100, 0));
            var values = NotificationUtil.GetCounterValues(counter);

            Assert.Equal("Bonus", values["Name"]);
            // Numbers are expected with two decimals: 10 becomes 10.00.
            Assert.Equal("10.00", values["DefaultValue"]);
            Assert.Equal("100.00", values["MaxValue"]);
            Assert.Equal(new DateTime(2030, 1, 1).ToString(), values["ExpireDate"]);
            // A placeholder may have spaces inside its braces, and one with no matching value
            // stays in the text as it is.
            Assert.Equal("Bonus: от 0.00 до 100.00, ${Unknown}",
                NotificationUtil.FillMessage("${Name}: от ${ MinValue } до ${MaxValue}, ${Unknown}", values));

            // When a key is in both dictionaries the first one wins; keys only in the second are
            // added.
            var merged = NotificationUtil.GetMerged(new Dictionary<string, string> { { "A", "first" } }, new Dictionary<string, string> { { "A", "second" }, { "B", "b" } });
            Assert.Equal("first", merged["A"]);
            Assert.Equal("b", merged["B"]);
        }

        [Fact]
        public void CardsAndOrganizationsTakeTheirAccountsFromTemplates()
        {
            var build = new Build();
            var group = new AccessorGroup { Name = "Шаблон " + Guid.NewGuid() };
            group.Template.AddAccount(build.Account(0, null));
            group.Template.Counters.Add(new AccountableCounter("Visits", null, 0));
            var card = new CardAccessor { Number = "T" + Guid.NewGuid(), Group = group, TimeToLive = 1, TimeToLiveIntervalType = IntervalType.Month };
            // Adding the same template twice still leaves the card with a single active account of
            // the type, as the asserts below expect.
            card.AddAccountsFromTemplate(group.Template);
            card.AddAccountsFromTemplate(group.Template);
            card.AddCountersFromTemplate(group.Template);
            // A one-month lifetime counted from today gives a deactivation date of today plus one
            // month, minus one day.
            card.UpdateDeactivationDate();
            var organization = new Organization("Новая " + Guid.NewGuid(), null);
            // Given only a type, AddAccount makes an account named after that type.
            organization.AddAccount(build.Type);

            Db.Run(() => { build.Type.SaveOrUpdate(); group.SaveOrUpdate(); card.SaveOrUpdate(); organization.SaveOrUpdate(); });
            var saved = Db.Reload(card);
            Assert.Equal(Build.Counter, saved.GetActiveAccount(build.Type).GetActiveCounters().Single().Code);
            Assert.Single(saved.GetActiveAccounts());
            Assert.Equal("Visits", saved.Counters.Single().Code);
            Assert.Equal(DateTime.Today.AddMonths(1).AddDays(-1), saved.DeactivationDate);
            Assert.Equal(build.Type.Name, Db.Reload(organization).GetActiveAccount(build.Type).Name);

            // An inactive account type cannot be added, and asking a card for a type it has no
            // account of throws instead of returning null.
            Assert.Throws<BusinessProcessException>(() => organization.AddAccount(new AccountType("Закрыт", ActivityStatus.Inactive)));
            Assert.Throws<BusinessProcessException>(() => saved.GetActiveAccount(new AccountType("Чужой", ActivityStatus.Active)));
            // A daily task with no service or organization is first due at the start of tomorrow.
            Assert.Equal(DateTime.Today.AddDays(1), new ScheduledTask(null, group, null, IntervalType.Day).NextExecution);
        }

        [Fact]
        public void ReportParametersAreClonedWithTheirFilters()
        {
            // The clone copies dates and flags. The card type filter comes back as a new list with
            // the same items.
            var turnover = new CardTurnoverReport(new DateTime(2026, 1, 1), new DateTime(2026, 2, 1)) { GroupByCards = true, ShowOnlyUsedCards = true, IncludeDeletedCards = true };
            turnover.ServicesFilter.Add(Guid.NewGuid());
            turnover.CardTypesFilter.Add(Guid.NewGuid());
            var turnoverClone = turnover.Clone();
            Assert.Equal(turnover.DateTo, turnoverClone.DateTo);
            Assert.True(turnoverClone.GroupByCards && turnoverClone.ShowOnlyUsedCards && turnoverClone.IncludeDeletedCards);
            Assert.Equal(turnover.ServicesFilter, turnoverClone.ServicesFilter);
            Assert.NotSame(turnover.CardTypesFilter, turnoverClone.CardTypesFilter);
            Assert.Equal(turnover.CardTypesFilter, turnoverClone.CardTypesFilter);

            var operations = new CardOperationTurnoverReport(new DateTime(2026, 1, 1), new DateTime(2026, 2, 1)) { SkipBalanceBeforeOperation = true, IncludeDeletedCards = true, CalculateInitialBalances = true };
            operations.CardsFilter.Add(Guid.NewGuid());
            var operationsClone = operations.Clone();
            Assert.True(operationsClone.SkipBalanceBeforeOperation && operationsClone.IncludeDeletedCards && operationsClone.CalculateInitialBalances);
            Assert.Equal(operations.CardsFilter, operationsClone.CardsFilter);
            Assert.Equal(operations.DateFrom, operationsClone.DateFrom);
        }
    }
}
