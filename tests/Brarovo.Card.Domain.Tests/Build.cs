/*
 * Builds unsaved, in-memory operation participants for the tests: an account type, an
 * organization, a card group, and a card in that group. Each is named with a random
 * eight-character suffix, so repeated runs against one shared database do not collide on names.
 * Each account holds a single counter coded Bonus whose filter lists the transfer strategy codes.
 * Strategy makes the organization and the group both source and destination of a strategy, and the
 * balance helpers read the Bonus counter back from the active account. The assembly attribute runs
 * all test classes one after another.
 */
using System;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Card.Domain.Tests
{
    /// <summary>
    /// Участники операций в памяти: тип счета со счетчиком "Bonus", организация, группа и карта с его счетом
    /// </summary>
    public class Build
    {
        /// <summary>
        /// Code of the one counter in every built account; Balance finds the counter by this code.
        /// </summary>
        public const string Counter = "Bonus";

        public readonly AccountType Type;
        public readonly Organization Organization;
        public AccessorGroup Group;
        public readonly CardAccessor Card;

        /// <summary>
        /// The defaults are 1000 on the organization and 0 on the card. When min is given, it puts
        /// a lower limit only on the card's counter, never on the organization's.
        /// </summary>
        public Build(decimal organizationBalance = 1000, decimal cardBalance = 0, decimal? min = null)
        {
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            Type = new AccountType("Бонусы " + suffix, ActivityStatus.Active);
            Organization = new Organization("Кафе " + suffix, "org-" + suffix);
            Organization.AddAccount(Account(organizationBalance, null));
            Group = new AccessorGroup("Гости " + suffix, null);
            Card = new CardAccessor { Number = "N" + suffix, ExternalId = "card-" + suffix, Group = Group, Activity = ActivityStatus.Active };
            Card.AddAccount(Account(cardBalance, min));
        }

        public Account Account(decimal balance, decimal? min)
        {
            // The last argument is the starting counter value, so the balance passed in is what
            // Balance later reads.
            var counter = new AccountCounter(Counter, new[] { "TransferStrategy", "BonusTransferStrategy", "CounterValueTransferStrategy",
                "CounterValueBonusTransferStrategy", "OrganizationTransferStrategy" }, balance);
            if (min.HasValue)
            {
                // LimitsValidator takes the maximum first and the minimum second (MergeTests reads
                // MaxValue 500 from LimitsValidator(500, 0)), so null here means no upper limit.
                counter.Validators.Add(new LimitsValidator(null, min));
                // The refusal text for a counter that would drop below the minimum; its ${...}
                // placeholders are filled from the counter values, as NotificationUtil.FillMessage
                // does.
                counter.CustomMessages[ErrorCode.BELOW_MINIMUM_LIMIT] = "Недостаточно бонусов: на счете ${CurrentValue}, нужно ${ExpectedValue}";
            }
            return new Account(Type, Type.Name, new[] { counter });
        }

        public T Strategy<T>(T strategy) where T : Strategy
        {
            // Maps both participants to the same account type in all four directions, so one
            // strategy can move value from card to organization or back; the tests call UseService
            // both ways.
            strategy.SourceOrganizations[Organization] = Type;
            strategy.DestinationOrganizations[Organization] = Type;
            strategy.SourceAccessorGroups[Group] = Type;
            strategy.DestinationAccessorGroups[Group] = Type;
            return strategy;
        }

        public static decimal Balance(Accountable participant, AccountType type)
        {
            // Single throws unless the active account has exactly one active counter with code
            // Bonus.
            return participant.GetActiveAccount(type).GetActiveCounters().Single(counter => counter.Code == Counter).CounterValue;
        }

        public decimal OrganizationBalance { get { return Balance(Organization, Type); } }

        public decimal CardBalance { get { return Balance(Card, Type); } }
    }
}
