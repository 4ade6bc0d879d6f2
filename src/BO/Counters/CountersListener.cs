/*
 * Updates counters on both parties of a service operation when service or transaction events fire.
 * Service events count one unit and pass the service's upper-case id. Transaction events count the
 * transaction value and pass the strategy code. Each abort notification counts the same figure
 * negated, so it undoes the earlier call. Every Count call passes true for the source side and
 * false for the destination side, along with extra validators for that counter's code.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO {
    public class CountersListener : IServiceListener {

        /// <summary>
        /// Counts one unit on every active counter of the source and of the destination. A missing
        /// party is skipped, so an event with neither party changes nothing.
        /// </summary>
        public virtual void FireBeforeServiceExecuted(ServiceEvent serviceEvent) {
            var value = 1m;
            var source = serviceEvent.Source;
            if (source != null) {
                foreach (var counter in source.GetActiveCounters()) {
                    counter.Count(serviceEvent.Service.GetStringUpperId(), value, true, source.GetAdditionalValidators(counter.Code));
                }
            }
            var destination = serviceEvent.Destination;
            if (destination != null) {
                foreach (var counter in destination.GetActiveCounters()) {
                    counter.Count(serviceEvent.Service.GetStringUpperId(), value, false, destination.GetAdditionalValidators(counter.Code));
                }
            }
        }

        /// <summary>
        /// Mirrors FireBeforeServiceExecuted with value -1, so a service counted once and then
        /// aborted nets to zero on each counter.
        /// </summary>
        public virtual void FireBeforeServiceAborted(ServiceEvent serviceEvent) {
            var value = -1m;
            var source = serviceEvent.Source;
            if (source != null) {
                foreach (var counter in source.GetActiveCounters()) {
                    counter.Count(serviceEvent.Service.GetStringUpperId(), value, true, source.GetAdditionalValidators(counter.Code));
                }
            }
            var destination = serviceEvent.Destination;
            if (destination != null) {
                foreach (var counter in destination.GetActiveCounters()) {
                    counter.Count(serviceEvent.Service.GetStringUpperId(), value, false, destination.GetAdditionalValidators(counter.Code));
                }
            }
        }

        /// <summary>
        /// Strategy events are ignored; counters change only on service and transaction events.
        /// </summary>
        public virtual void FireBeforeStrategyExecuted(ServiceStrategyEvent strategyEvent) {}

        /// <summary>
        /// The parties come from the transaction itself, not from the event's Source and
        /// Destination. A null transaction leaves counters untouched.
        /// </summary>
        public virtual void FireTransactionCreated(ServiceTransactionEvent transactionEvent) {
            var transaction = transactionEvent.Transaction;
            if (transaction == null) return;

	        var source = transaction.Source;
		    if (source!= null) {
                foreach (var counter in source.GetActiveCounters()) {
                    // Validators here come from the participant's account type rather than from
                    // the account, via GetAdditionalAccountValidators.
                    counter.Count(transaction.Strategy.GetCode(), transaction.Value, true, GetAdditionalAccountValidators(transaction.SourceParticipant, source, counter));
                }
            }

        	var destination = transaction.Destination;
            if(destination != null) {
                foreach (var counter in destination.GetActiveCounters()) {
                    counter.Count(transaction.Strategy.GetCode(), transaction.Value, false, GetAdditionalAccountValidators(transaction.DestinationParticipant, destination, counter));
                }
            }
        }

        /// <summary>
        /// Counts the negated transaction value. For example, a created transaction of 250 adds 250
        /// and its abort adds -250, leaving the counter where it started.
        /// </summary>
        public virtual void FireBeforeTransactionAborted(ServiceTransactionEvent transactionEvent) {
            var transaction = transactionEvent.Transaction;
            if (transaction == null) return;

            var source = transaction.Source;
            if (source != null) {
                foreach (var counter in source.GetActiveCounters()) {
                    counter.Count(transaction.Strategy.GetCode(), -transaction.Value, true, GetAdditionalAccountValidators(transaction.SourceParticipant, source, counter));
                }
            }
            var destination = transaction.Destination;
            if (destination != null) {
                foreach (var counter in destination.GetActiveCounters()) {
                    counter.Count(transaction.Strategy.GetCode(), -transaction.Value, false, GetAdditionalAccountValidators(transaction.DestinationParticipant, destination, counter));
                }
            }
        }

        /// <summary>
        ///  Получение валидаторов для дополнительных счетов accountable
        /// </summary>
        /// <param name="accountable"> владелец счета</param>
        /// <param name="account"> счет обрабатываемой транзакции</param>
        /// <param name="counter"> счетчик</param>
        /// <returns> валидаторы, которые будут применяться при счетчике counter для аккаунта account
        /// при обработке транзакции</returns>
        private static IEnumerable<AbstractValidator> GetAdditionalAccountValidators(Accountable accountable, Account account, AbstractCounter counter) {
            // Returns null, meaning no extra validators, when any argument is missing or the owner
            // has no active accounts.
            if (accountable == null || account == null || counter == null
                || accountable.GetActiveAccounts() == null || accountable.GetActiveAccounts().Count == 0)
                return null;
            AccountType type = null;
            // Finds the owner's active account equal to the transaction's account to learn its
            // type. If several entries are equal, the last one's type is kept.
            foreach (var accountableAccount in accountable.GetActiveAccounts()) {
                if (account.Equals(accountableAccount)) {
                    type = accountableAccount.AccountType;
                }
            }
            // An account that is not among the owner's active accounts gets no extra validators.
            if (type == null) {
                return null;
            }
            return accountable.GetAdditionalAccountsValidators(type, counter.Code);
        }
    }
}
