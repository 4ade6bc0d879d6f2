/*
 * Extends the card with a number and two flags. When UseParentValidators is true, validator
 * lookups are drawn from the active template of the card's group. Validators come from the
 * template's own active counters and, per account type, from the active counters of its active
 * accounts. Each lookup is a dictionary keyed by counter code, and every method returns null when
 * the flag is off or nothing matches.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
    public class CardAccessor : Accessor
    {
        public virtual string Number { get; set; }
        public virtual bool UseParentValidators { get; set; }
        public virtual bool UseParentDefaultValue { get; set; }

        public override string DisplayableName
        {
            get { return "Карта " + Number; }
        }

        public override string ToString()
        {
            return String.Format("{0}; {1} ({2}).", base.ToString(), Number,
                                 Group != null ? Group.ToString() : "Неизвестная группа");
        }

        /// <summary>
        /// Accessor.Update does not copy the group, so it is resolved here from the template
        /// through EntitiesManager, even when updating from itself.
        /// </summary>
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            CardAccessor accessor = ValidateClass<CardAccessor>(template);
            if (this != accessor)
            {
                Number = accessor.Number;
                UseParentValidators = accessor.UseParentValidators;
                UseParentDefaultValue = accessor.UseParentDefaultValue;
            }
            Group = EntitiesManager.GetSavedEntity(accessor.Group);
        }

        /// <summary>
        /// Returns null, not an empty dictionary, when the flag is off or the group has no template
        /// or no active template counters.
        /// </summary>
        public override IDictionary<String, IEnumerable<AbstractValidator>> GetAdditionalValidators()
        {
            if (!UseParentValidators)
            {
                return null;
            }
            if (Group == null || Group.GetActiveTemplate() == null || Group.GetActiveTemplate().GetActiveCounters() == null || Group.GetActiveTemplate().GetActiveCounters().Count == 0)
            {
                return null;
            }
            return GetCountersValidators(Group.GetActiveTemplate().GetActiveCounters());
        }

        /// <summary>
        /// Returns null when the code is null or has no entry, so callers cannot tell "no
        /// validators configured" from "flag off".
        /// </summary>
        public override IEnumerable<AbstractValidator> GetAdditionalValidators(string counterCode)
        {
            var validators = GetAdditionalValidators();
            if (counterCode == null || validators == null || validators.Count == 0 || !validators.ContainsKey(counterCode))
            {
                return null;
            }
            return validators[counterCode];
        }

        /// <summary>
        /// Looks up the per-account-type map built fresh by GetGroupValidators on every call.
        /// </summary>
        public override IDictionary<String, IEnumerable<AbstractValidator>> GetAdditionalAccountsValidators(
            AccountType accountType)
        {
            if (!UseParentValidators)
            {
                return null;
            }
            var groupValidators = GetGroupValidators();
            if (groupValidators != null && groupValidators.ContainsKey(accountType))
            {
                return groupValidators[accountType];
            }
            return null;
        }

        public override IEnumerable<AbstractValidator> GetAdditionalAccountsValidators(AccountType accountType,
                                                                                       string counterCode)
        {
            var accountsValidators = GetAdditionalAccountsValidators(accountType);
            if (counterCode == null || accountsValidators == null || accountsValidators.Count == 0 ||
                !accountsValidators.ContainsKey(counterCode))
            {
                return null;
            }
            return accountsValidators[counterCode];
        }

        /// <summary>
        /// Skips accounts with no type or no active counters, and can return an empty dictionary.
        /// If two accounts have AccountType keys that compare equal, Dictionary.Add throws
        /// ArgumentException.
        /// </summary>
        protected virtual IDictionary<AccountType, IDictionary<String, IEnumerable<AbstractValidator>>> GetGroupValidators()
        {
            if (Group == null || Group.GetActiveTemplate() == null || Group.GetActiveTemplate().GetActiveAccounts() == null)
            {
                return null;
            }
            var accounts = Group.GetActiveTemplate().GetActiveAccounts();
            var result = new Dictionary<AccountType, IDictionary<string, IEnumerable<AbstractValidator>>>();
            foreach (var account in accounts)
            {
                if (account != null && account.AccountType != null && account.GetActiveCounters() != null && account.GetActiveCounters().Count != 0)
                {
                    var validators = GetCountersValidators(account.GetActiveCounters());
                    if (validators != null && validators.Count > 0)
                    {
                        result.Add(account.AccountType, validators);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps only the first counter for each code and skips counters without a code. For
        /// example, counters coded A, A and B give two entries, and A maps to the first counter's
        /// active validators.
        /// </summary>
        protected virtual IDictionary<String, IEnumerable<AbstractValidator>> GetCountersValidators<T>(IEnumerable<T> counters) where  T : AbstractCounter
        {
            if (counters == null)
            {
                return null;
            }
            IDictionary<string, IEnumerable<AbstractValidator>> validators =
                new Dictionary<string, IEnumerable<AbstractValidator>>();
            foreach (var counter in counters)
            {
                if (counter.Code != null && !validators.ContainsKey(counter.Code))
                {
                    validators.Add(counter.Code, counter.GetActiveValidators());
                }
            }
            return validators;
        }
    }
}
