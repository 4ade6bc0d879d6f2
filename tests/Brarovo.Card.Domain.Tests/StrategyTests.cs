/*
 * Tests strategy rules in memory without a database. Build.Strategy ties a strategy to the
 * fixture, and Execute returns a ServiceRequestTransaction for a source and destination. The tests
 * see balances move and limits checked only after Count passes that transaction to a
 * CountersListener. Acceptance of participants is driven by the dictionaries that map
 * organizations or accessor groups to account types. The final test checks a counter's period
 * reset on its own.
 */
using System;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.Exceptions;
using Xunit;

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Правила действий без базы данных: выбор перегрузки, допуск участников, счет через CountersListener
    /// </summary>
    public class StrategyTests
    {
        /// <summary>
        /// An Accountable that is neither an organization nor a card, so no Execute pairing matches
        /// it.
        /// </summary>
        private class OtherParticipant : Accountable
        {
            public override string DisplayableName { get { return "other"; } }
        }

        /// <summary>
        /// Wraps the transaction in a ServiceTransactionEvent whose other arguments are null.
        /// Balance and counter changes, and validator errors, appear only after this call.
        /// </summary>
        private static void Count(ServiceRequestTransaction transaction)
        {
            new CountersListener().FireTransactionCreated(new ServiceTransactionEvent(null, transaction, null, null));
        }

        /// <summary>
        /// Both participants are passed as Accountable, yet Execute picks the pairing from their
        /// runtime types. Organization to card fills Source, Destination, DestinationParticipant
        /// and SourceAccountType, while card to organization sets SourceParticipant.
        /// </summary>
        [Fact]
        public void ExecuteDispatchesOnRuntimeTypesAndRefusesOtherPairs()
        {
            var build = new Build();
            var strategy = build.Strategy(new TransferStrategy());

            var toCard = strategy.Execute((Accountable) build.Organization, build.Card, 10m);
            Assert.Same(build.Organization.GetActiveAccount(build.Type), toCard.Source);
            Assert.Same(build.Card.GetActiveAccount(build.Type), toCard.Destination);
            Assert.Same(build.Card, toCard.DestinationParticipant);
            Assert.Same(build.Type, toCard.SourceAccountType);

            var toOrganization = strategy.Execute((Accountable) build.Card, build.Organization, 10m);
            Assert.Same(build.Card, toOrganization.SourceParticipant);

            Assert.Throws<BusinessProcessException>(() => strategy.Execute(new OtherParticipant(), build.Card, 10m));
        }

        /// <summary>
        /// A transfer accepts only what its maps name: the mapped organization as source, and cards
        /// of the mapped group as destination. A block strategy with an empty group map accepts any
        /// card, but once one group is mapped, only cards of that group pass.
        /// </summary>
        [Fact]
        public void AcceptsOnlyMappedParticipantsExceptEmptyCardFilterOfStatusStrategies()
        {
            var build = new Build();
            var other = new Build();
            var transfer = new TransferStrategy();
            transfer.SourceOrganizations[build.Organization] = build.Type;
            transfer.DestinationAccessorGroups[build.Group] = build.Type;

            Assert.True(transfer.IsAcceptableSource(build.Organization));
            Assert.True(transfer.IsAcceptableDestination(build.Card));
            Assert.False(transfer.IsAcceptableSource(build.Card));
            Assert.False(transfer.IsAcceptableDestination(other.Card));
            Assert.False(transfer.IsAcceptableSource(other.Organization));

            var block = new BlockStrategy();
            Assert.True(block.IsAcceptableSource(other.Card));
            block.SourceAccessorGroups[build.Group] = build.Type;
            Assert.False(block.IsAcceptableSource(other.Card));
            Assert.True(block.IsAcceptableSource(build.Card));
        }

        /// <summary>
        /// Refusal cases: no destination mapping (the message wraps an inner
        /// BusinessProcessException), a source mapped to a type the organization has no account
        /// for, and an inactive card. The Accessor cast selects the overload that rejects a null
        /// card with ArgumentNullException.
        /// </summary>
        [Fact]
        public void MissingMapEntryAccountOrInactiveCardIsRefused()
        {
            var build = new Build();
            var unmapped = new TransferStrategy();
            unmapped.SourceOrganizations[build.Organization] = build.Type;
            var error = Assert.Throws<BusinessProcessException>(() => unmapped.Execute(build.Organization, build.Card, 10m));
            Assert.Equal("Не найден счет для передачи данных.", error.UserMessage);
            Assert.IsType<BusinessProcessException>(error.InnerException);

            var otherType = new Build().Type;
            var noAccount = new TransferStrategy();
            noAccount.SourceOrganizations[build.Organization] = otherType;
            noAccount.DestinationAccessorGroups[build.Group] = build.Type;
            Assert.Throws<BusinessProcessException>(() => noAccount.Execute(build.Organization, build.Card, 10m));

            build.Card.Activity = ActivityStatus.Inactive;
            Assert.Throws<BusinessProcessException>(() => build.Strategy(new TransferStrategy()).Execute(build.Organization, build.Card, 10m));
            Assert.Throws<ArgumentNullException>(() => build.Strategy(new TransferStrategy()).Execute(build.Organization, (Accessor) null, 10m));
        }

        /// <summary>
        /// A counter with no codes counts every transaction; the transfer of 100 brings it to 100.
        /// A 5% bonus on 1000 yields 50, so after counting the organization goes from 900 to 850
        /// and the card from 100 to 150.
        /// </summary>
        [Fact]
        public void TransferAndBonusTransactionsAreCountedOntoBothAccounts()
        {
            var build = new Build(1000, 0);
            var everyItem = new AccountCounter("Оборот", null, 0);
            build.Card.GetActiveAccount(build.Type).Counters.Add(everyItem);
            Count(build.Strategy(new TransferStrategy()).Execute(build.Organization, build.Card, 100m));
            Assert.Equal(900m, build.OrganizationBalance);
            Assert.Equal(100m, build.CardBalance);
            Assert.Equal(100m, everyItem.CounterValue);

            var bonus = build.Strategy(new BonusTransferStrategy { Percent = 5 });
            var transaction = bonus.Execute(build.Organization, build.Card, 1000m);
            Assert.Equal(50m, transaction.Value);
            Count(transaction);
            Assert.Equal(850m, build.OrganizationBalance);
            Assert.Equal(150m, build.CardBalance);
        }

        /// <summary>
        /// Activating an already active card fails with a message containing "Активирована", and so
        /// does activating with the organization as source. After the card is set Inactive, Execute
        /// alone switches it to Active, without Count.
        /// </summary>
        [Fact]
        public void StatusChangeFromWrongStatusIsRefused()
        {
            var build = new Build();
            var activate = build.Strategy(new ActivateStrategy());
            var error = Assert.Throws<BusinessProcessException>(() => activate.Execute(build.Card, build.Organization, 0m));
            Assert.Contains("Активирована", error.UserMessage);
            Assert.Throws<BusinessProcessException>(() => activate.Execute(build.Organization, build.Card, 0m));

            build.Card.Activity = ActivityStatus.Inactive;
            var transaction = activate.Execute(build.Card, build.Organization, 0m);
            Assert.Equal(ActivityStatus.Active, build.Card.Activity);
            Assert.Same(build.Card, transaction.SourceParticipant);
        }

        /// <summary>
        /// Paying 100 from a balance of 30 would leave −70, below the minimum of 0. Count raises
        /// the error, and the counter's custom message is filled with both numbers in two-decimal
        /// form, as is MinValue.
        /// </summary>
        [Fact]
        public void LimitBreachIsRaisedWithTheCounterCustomMessage()
        {
            var build = new Build(1000, 30, 0);
            var pay = build.Strategy(new TransferStrategy());
            var error = Assert.Throws<ValidatorException>(() => Count(pay.Execute(build.Card, build.Organization, 100m)));

            Assert.Equal(ErrorCode.BELOW_MINIMUM_LIMIT, error.ErrorCode);
            Assert.Equal("Недостаточно бонусов: на счете 30.00, нужно -70.00",
                NotificationUtil.FillMessage(error.CustomMessage, error.CustomMessageParameters));
            Assert.Equal("0.00", error.CustomMessageParameters["MinValue"]);
        }

        /// <summary>
        /// The first count takes the value to 1. After a daily period control that started a minute
        /// ago is attached, the next count resets the value before adding, so it ends at 1 rather
        /// than 2. LastResetTime becomes today and the next expiry is tomorrow.
        /// </summary>
        [Fact]
        public void SimplePeriodControlResetsTheCounterAtItsNextDate()
        {
            var counter = new AccountableCounter("Visits", new[] { "visit" }, 0);
            counter.Count("visit", 1, false, null);
            counter.PeriodControl = new SimplePeriodControl(DateTime.Now.AddMinutes(-1), IntervalType.Day);

            counter.Count("visit", 1, false, null);

            Assert.Equal(1m, counter.CounterValue);
            Assert.Equal(DateTime.Today, counter.LastResetTime);
            Assert.Equal(DateTime.Today.AddDays(1), counter.PeriodControl.ExpireDate);
        }
    }
}
