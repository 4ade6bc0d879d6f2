/*
 * Represents a named account of a given AccountType that holds a list of counters. Update merges a
 * template account into this one, resolving the type through EntitiesManager and reconciling the
 * counter list with the template's. Clone and Fill make a copy with the same type and name and a
 * fresh clone of every counter. Equality and hashing use Id only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NHibernate.Proxy;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO
{
    public class Account : BaseUpdatableEntity, IRecursiveCloneable<Account>, ICountable<AccountCounter>
    {
        private String name;
        private AccountType accountType;
        /// <summary>
        /// Starts as an empty list; the Counters setter turns null into an empty list, but Fill can
        /// store null.
        /// </summary>
        private IList<AccountCounter> counters = new List<AccountCounter>();

        #region Constructors

        public Account()
        {}

        public Account(AccountType accountType, String name) : this()
        {
            this.accountType = accountType;
            this.name = name;
        }

        /// <summary>
        /// Copies the given sequence into a new list, so later changes to the caller's collection
        /// do not show here; a null sequence makes the List constructor throw.
        /// </summary>
        public Account(AccountType accountType, String name, IEnumerable<AccountCounter> counters)
            : this(accountType, name)
        {
            this.counters = new List<AccountCounter>(counters);
        }

        #endregion

        #region Properties

        public virtual String Name
        {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        public virtual IList<AccountCounter> Counters
        {
            get
            {
                return counters;
            }
            set
            {
                counters = value ?? new List<AccountCounter>();
            }
        }

        public virtual AccountType AccountType
        {
            get
            {
                return accountType;
            }
            set
            {
                accountType = value;
            }
        }

        #endregion Properties

        #region Persistable implementation
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            Account account = ValidateClass<Account>(template);
            name = account.name;
            // Needed because Fill can leave counters null, and the list reconciliation below needs
            // a list to work on.
            if (counters == null)
            {
                counters = new List<AccountCounter>();
            }
            // The type is replaced by the saved entity from EntitiesManager rather than the
            // template's instance.
            accountType = EntitiesManager.GetSavedEntity(account.accountType);
            EntitiesManager.UpdateListWithRemoveFromDb(counters, account.counters);
        }

        #endregion

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// The clone shares the same AccountType instance but does not copy Id, so it does not
        /// equal its source.
        /// </summary>
        public virtual Account Clone()
        {
            Account clone = new Account(accountType, null);
            Fill(clone);
            return clone;
        }

        /// <summary>
        /// Copies every counter, including ones the active filter would leave out, and a null
        /// source list stays null in the destination.
        /// </summary>
        public virtual void Fill(Account destination)
        {
            destination.name = name;
            IList<AccountCounter> counters = this.counters == null ? null : new List<AccountCounter>();
            if (this.counters != null)
            {
                foreach (var counter in this.counters)
                {
                    counters.Add((AccountCounter) counter.Clone());
                }
            }
            destination.counters = counters;
        }

        public override bool Equals(Object obj)
        {
            Account account = obj as Account;
            if (account == null)
            {
                return false;
            }
            return Id.Equals(account.Id);
        }

        /// <summary>
        /// Filters through the base GetNotDeletedEntities instead of returning the raw list.
        /// </summary>
        public virtual IList<AccountCounter> GetActiveCounters()
        {
            return GetNotDeletedEntities(counters);
        }

        public override string ToString()
        {
            return String.Format("Account '{0}'.", name);
        }
    }
}
