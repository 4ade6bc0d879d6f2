/*
 * Represents a card as a persisted, accountable entity with validity dates, activity timestamps, a
 * group, an owner and an optional time-to-live. Update merges state from a template Accessor: it
 * checks that activation does not come after deactivation, copies identity and lifetime fields,
 * resolves the owner through EntitiesManager, then runs UpdateActivity. UpdateActivity stamps
 * missing activity times and, for an active card, derives DeactivationDate from TimeToLive. The
 * template methods clone another accessor's active accounts and counters into this one. Equality
 * and hashing use Id only.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Карта
    /// </summary>
    public class Accessor : Accountable, IExternal
    {
        #region Constructors

        /// <summary>
        /// Leaves every field at its default, except creationDate, which its initializer sets to
        /// the current local time.
        /// </summary>
        public Accessor()
        {
        }

        /// <summary>
        /// The NotNull marks are annotations only; nothing here checks external or group for null.
        /// </summary>
        public Accessor([NotNull] string external, ActivityStatus activity, DateTime? activationDate, [NotNull] AccessorGroup group, Client owner) : this()
        {
            externalId = external;
            this.activity = activity;
            this.activationDate = activationDate;
            this.group = group;
            this.owner = owner;
        }

        #endregion Constructors

        #region Certificate properties
        /// <summary>
        /// Дата активации карты
        /// </summary>
        public virtual DateTime? ActivationDate
        {
            get { return activationDate; }
            set { activationDate = value; }
        }
        /// <summary>
        /// Дата деактивации карты
        /// </summary>
        public virtual DateTime? DeactivationDate
        {
            get { return deactivationDate; }
            set { deactivationDate = value; }
        }
        /// <summary>
        /// Время активации карты
        /// </summary>
        public virtual DateTime? WhenActivated
        {
            get { return whenActivated; }
            set { whenActivated = value; }
        }
        /// <summary>
        /// Время деактивации карты
        /// </summary>
        public virtual DateTime? WhenDeactivated
        {
            get { return whenDeactivated; }
            set { whenDeactivated = value; }
        }

        /// <summary>
        /// Neither value is copied by Update, unlike WhenActivated and WhenDeactivated.
        /// </summary>
        public virtual DateTime? WhenBlocked { get; set; }
        public virtual DateTime? WhenUnBlocked { get; set; }

        /// <summary>
        /// Внешний номер карты
        /// </summary>
        public virtual string ExternalId
        {
            get { return externalId; }
            set { externalId = value; }
        }
        /// <summary>
        /// Группа карт
        /// </summary>
        public virtual AccessorGroup Group
        {
            get { return group; }
            set { group = value; }
        }
        /// <summary>
        /// Владелец карты
        /// </summary>
        public virtual Client Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        /// <summary>
        /// Состояние карты (активна/неактивна/заблокирована)
        /// </summary>
        public virtual ActivityStatus Activity
        {
            get { return activity; }
            set { activity = value; }
        }

        /// <summary>
        /// Starts as the local time when the object was built; the setter can replace it.
        /// </summary>
        public virtual DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }
        #endregion

        /// <summary>
        /// Counts units of TimeToLiveIntervalType; UpdateDeactivationDate turns it into a
        /// DeactivationDate.
        /// </summary>
        public virtual Int32? TimeToLive
        {
            get { return timeToLive; }
            set { timeToLive = value; }
        }

        public virtual IntervalType? TimeToLiveIntervalType
        {
            get { return timeToLiveIntervalType; }
            set { timeToLiveIntervalType = value; }
        }

        public override String DisplayableName
        {
            get
            {
                return ExternalId;
            }
        }

        /// <summary>
        /// Unlike the Group setter, this rejects null.
        /// </summary>
        public virtual void SetGroup(AccessorGroup accessorGroup)
        {
            if (accessorGroup == null)
            {
                throw new ArgumentNullException("accessorGroup");
            }

            Group = accessorGroup;
        }

        /// <summary>
        /// Goes through the base GetNotDeletedEntity rather than reading owner directly, so the
        /// result may be null even when owner is set.
        /// </summary>
        public virtual Client GetActiveOwner()
        {
            return GetNotDeletedEntity<Client>(owner);
        }

        /// <summary>
        /// A template with no active accounts leaves Accounts as it is, even if it is null.
        /// </summary>
        public virtual void AddAccountsFromTemplate(Accessor template)
        {
            var accounts = template.GetActiveAccounts();
            if (accounts == null || accounts.Count == 0)
            {
                return;
            }
            if (this.Accounts == null)
            {
                this.Accounts = new List<Account>();
            }
            foreach (var account in accounts)
            {
                // Skips an account type that this accessor already has as an active account, so an
                // existing account is never duplicated or replaced.
                if (!ContainsActiveAccount(account.AccountType))
                {
                    this.Accounts.Add(account.Clone());
                }
            }
        }

        /// <summary>
        /// Unlike AddAccountsFromTemplate, this makes no duplicate check, so each call appends
        /// another clone of every active template counter.
        /// </summary>
        public virtual void AddCountersFromTemplate(Accessor template)
        {
            var counters = template.GetActiveCounters();
            if (counters == null || counters.Count == 0)
            {
                return;
            }
            if (Counters == null)
            {
                Counters = new List<AccountableCounter>();
            }
            foreach (var counter in counters)
            {
                Counters.Add((AccountableCounter) counter.Clone());
            }
        }

        /// <summary>
        /// Computes an inclusive end date that counts today as the first day of the period.
        /// </summary>
        public virtual void UpdateDeactivationDate()
        {
            // Does nothing without a TimeToLive, and never overwrites a DeactivationDate that is
            // already set.
            if (!TimeToLive.HasValue || DeactivationDate.HasValue)
            {
                return;
            }
            // A missing interval type defaults to days, and the default is kept in the field.
            if (!timeToLiveIntervalType.HasValue)
            {
                timeToLiveIntervalType = IntervalType.Day;
            }
            switch (timeToLiveIntervalType.Value)
            {
                case IntervalType.Day:
                    // For example, TimeToLive 3 on the 10th gives the 12th, covering the 10th,
                    // 11th and 12th.
                    DeactivationDate = DateTime.Now.Date.AddDays(TimeToLive.Value - 1);
                    break;
                case IntervalType.Month:
                    // For example, TimeToLive 1 on 15 January gives 14 February.
                    DeactivationDate = DateTime.Now.Date.AddMonths(TimeToLive.Value).AddDays(-1);
                    break;
                case IntervalType.Year:
                    DeactivationDate = DateTime.Now.Date.AddYears(TimeToLive.Value).AddDays(-1);
                    break;
                case IntervalType.Week:
                    // For example, TimeToLive 2 gives today plus 13 days.
                    DeactivationDate = DateTime.Now.Date.AddDays(7*TimeToLive.Value).AddDays(-1);
                    break;
            }
        }

        #region Objects overrides

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            Accessor accessor = obj as Accessor;
            if (accessor == null)
            {
                return false;
            }
            return Id.Equals(accessor.Id);
        }

        public override string ToString()
        {
            return String.Format("ExternalId = {0}, Activity = {1}", ExternalId, Activity);
        }

        #endregion Objects overrides
        #region Persistable implementation
        /// <summary>
        /// Base fields are updated before the date check, so a failed check throws after
        /// base.Update has already run.
        /// </summary>
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            Accessor accessor = ValidateClass<Accessor>(template);
            // Checks the template's dates, not this object's current ones.
            if (!ValidateActivationDates(accessor.ActivationDate, accessor.DeactivationDate))
            {
                throw new BusinessProcessException("ActivationDate should be less than DeactivationDate",
                                                   "Дата активации должна быть меньше даты деактивации");
            }
            // When the template is this same object, these fields are left as they are.
            if (this != accessor)
            {
                externalId = accessor.externalId;
                activationDate = accessor.activationDate;
                deactivationDate = accessor.deactivationDate;
                timeToLive = accessor.timeToLive;
                timeToLiveIntervalType = accessor.timeToLiveIntervalType;
            }
            // Runs even when updating from itself, so owner is always replaced with the saved
            // entity that EntitiesManager returns.
            owner = EntitiesManager.GetSavedEntity(accessor.owner);
            UpdateActivity(accessor);
        }

        /// <summary>
        /// Takes activity and both timestamps from the template, then fills in whichever timestamp
        /// the new status still lacks.
        /// </summary>
        private void UpdateActivity(Accessor accessor)
        {
            whenActivated = accessor.whenActivated;
            whenDeactivated = accessor.whenDeactivated;
            activity = accessor.activity;
            DateTime now = DateTime.Now;
            // For example, a template that is Active with no whenActivated gets the current time
            // here.
            if (activity == ActivityStatus.Active && !whenActivated.HasValue)
            {
                whenActivated = now;
            }
            else if (activity == ActivityStatus.Deactivated && !whenDeactivated.HasValue)
            {
                whenDeactivated = now;
            }
            // UpdateDeactivationDate runs only for an active card, and only while no
            // DeactivationDate is set.
            if (activity == ActivityStatus.Active)
            {
                UpdateDeactivationDate();
            }
        }

        /// <summary>
        /// Returns true when either date is missing. Equal dates pass, because only an activation
        /// date later than the deactivation date fails.
        /// </summary>
        protected virtual bool ValidateActivationDates(DateTime? actDate, DateTime? deactDate)
        {
            if (!deactDate.HasValue || !actDate.HasValue)
            {
                return true;
            }
            if (actDate.Value.CompareTo(deactDate.Value) > 0)
            {
                return false;
            }
            return true;
        }

        #endregion Persistable implementation

        #region Properties

        private Client owner;
        private string externalId;
        private AccessorGroup group;
        private DateTime? activationDate;
        private DateTime? deactivationDate;
        private DateTime? whenActivated;
        private DateTime? whenDeactivated;
        private ActivityStatus activity;
        private DateTime creationDate = DateTime.Now;
        private Int32? timeToLive;
        private IntervalType? timeToLiveIntervalType;

        #endregion
    }
}
