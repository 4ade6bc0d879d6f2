using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Исполнитель — сущность, имеющая счета.
    /// </summary>
    [Serializable]
    public abstract class Accountable : BaseRevisionEntity, ICountable<AccountableCounter>, INamed
    {
        /// <summary>
        /// Equality and hashing for every performer rely on Id only, and derived classes inherit
        /// that rule.
        /// </summary>
        private IList<Account> accounts = new List<Account>();

        private IList<AccountableCounter> counters = new List<AccountableCounter>();

        public abstract string DisplayableName { get; }

        public virtual IList<Account> Accounts
        {
            get { return accounts; }
            protected set { accounts = value; }
        }

        public virtual IList<AccountableCounter> Counters
        {
            get { return counters; }
            set { counters = value; }
        }

        /// <summary>
        /// Есть ли среди активных счетов счет с заданным типом.
        /// </summary>
        public virtual bool ContainsActiveAccount(AccountType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (Account account in GetActiveAccounts())
            {
                if (type.Equals(account.AccountType))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual ICollection<Account> GetActiveAccounts()
        {
            // In offline requests, at most one account per type is returned. Accounts with a null
            // type are skipped, and a null list gives an empty result. A non-deleted account
            // replaces a deleted one of the same type. When several are non-deleted, the first is
            // kept and the others are only logged. Example: deleted A1, active A2 and active A3,
            // all of type T, give A2, and A3 is logged.
            if (ServiceRequestContext.Instance.ServiceRequestType == ServiceRequestType.Offline)
            {
                var accountsDic = new Dictionary<AccountType, Account>();
                if (accounts != null)
                {
                    foreach (Account account in accounts.Where(account => account.AccountType != null))
                    {
                        if (!accountsDic.ContainsKey(account.AccountType)
                            || (accountsDic[account.AccountType].IsDeleted && !account.IsDeleted))
                        {
                            accountsDic[account.AccountType] = account;
                        }
                        else if (!accountsDic[account.AccountType].IsDeleted && !account.IsDeleted)
                        {
                            Log.ErrorFormat("Multiple active accounts found for type {0}: {1} and {2}", account.AccountType, accountsDic[account.AccountType], account);
                        }
                    }
                }
                return accountsDic.Values;
            }

            // Outside offline requests, every non-deleted account is returned, so one type can
            // appear more than once.
            return GetNotDeletedEntities(accounts);
        }

        /// <summary>
        /// Возвращает активный счет пользователя заданного типа.
        /// </summary>
        /// <exception cref="ArgumentNullException">Аргумент type не должен быть null.</exception>
        /// <exception cref="BusinessProcessException">Активный счет заданного типа не найден.</exception>
        public virtual Account GetActiveAccount(AccountType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (Account account in GetActiveAccounts())
            {
                // This returns the first match in GetActiveAccounts order. That order decides
                // which account wins when one type has several non-deleted accounts.
                if (type.Equals(account.AccountType))
                {
                    return account;
                }
            }
            // The technical message names the type object and the user message uses type.Name, so
            // a type without a name still throws here.
            throw new BusinessProcessException(String.Format("{0} not found.", type), String.Format("Активный счета с типом {0} не найден.", type.Name));
        }

        /// <summary>
        /// Добавить данный счет к текущему исполнителю.
        /// Счет добавляется, только если он с активным типом и к исполнителю еще нет активного счета данного типа.
        /// </summary>
        public virtual void AddAccount(Account account)
        {
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }

            var type = account.AccountType;
            if (type == null)
            {
                throw new ArgumentException("account.AccountType should not be null");
            }

            // The checks run in this order: null account, null type, inactive type, existing
            // active account. Only an inactive type raises a business error.
            if (type.Activity == ActivityStatus.Inactive)
            {
                throw new BusinessProcessException(
                    String.Format("Can't add account to {0}. {1} not activated.", this, type),
                    String.Format("Нельзя добавить счет. Тип счета {0} не активирован.", type.Name));
            }

            // A duplicate of an already active type is ignored without any signal, so the caller
            // cannot tell that nothing was added.
            if (ContainsActiveAccount(type))
            {
                return;
            }

            accounts.Add(account);
        }

        /// <summary>
        /// Добавляет доп. валидаторы к валидации карты.
        /// </summary>
        /// <returns>Список доп. валидаторов, где ключ - счетчик, для которого проверяем,
        /// null - для счета, когда не проверяем счетчики или не хотим уточнять.</returns>
        public virtual IDictionary<string, IEnumerable<AbstractValidator>> GetAdditionalAccountsValidators(AccountType accountType)
        {
            // The validator hooks all return null by default, so callers must treat null as no
            // extra validators. Derived performers override them.
            return null;
        }

        /// <summary>
        /// Добавляет доп. валидаторы к валидации карты.
        /// </summary>
        /// <param name="counterCode">Код счетчика, если необходимо уточнить, null - не указывать.</param>
        public virtual IEnumerable<AbstractValidator> GetAdditionalAccountsValidators(AccountType accountType, string counterCode)
        {
            return null;
        }

        /// <summary>
        /// Добавляет доп. валидаторы к валидации карты.
        /// </summary>
        /// <returns>Список доп. валидаторов, где ключ - счетчик, для которого проверяем,
        /// null - для счета, когда не проверяем счетчики или не хотим уточнять.</returns>
        public virtual IDictionary<string, IEnumerable<AbstractValidator>> GetAdditionalValidators()
        {
            return null;
        }

        /// <summary>
        /// Добавляет доп. валидаторы к валидации карты.
        /// </summary>
        /// <param name="counterCode">Код счетчика, если необходимо уточнить, null - не указывать.</param>
        public virtual IEnumerable<AbstractValidator> GetAdditionalValidators(string counterCode)
        {
            return null;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override void Update(IUpdatable template)
        {
            base.Update(template);
            var templ = ValidateClass<Accountable>(template);

            EntitiesManager.UpdateEntitiesListWithRemove(accounts, templ.accounts);
            // Counters has a public setter and may have been set to null, so it is recreated
            // before merging. Otherwise the merge would receive a null target list.
            if (counters == null)
            {
                counters = new List<AccountableCounter>();
            }

            EntitiesManager.UpdateListWithRemoveFromDb(counters, templ.counters);
        }

        public virtual IList<AccountableCounter> GetActiveCounters()
        {
            return GetNotDeletedEntities(counters);
        }

        public override bool Equals(object obj)
        {
            var entity = obj as Accountable;
            if (entity == null)
            {
                return false;
            }
            return Id.Equals(entity.Id);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof (Accountable));
    }
}
