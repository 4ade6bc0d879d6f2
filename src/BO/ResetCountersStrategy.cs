/*
 * Resets the counters of the source party and returns a zero-amount transaction. It resets the
 * source's own active counters and those of each of its active accounts. The destination is only
 * validated and recorded as a participant. An organization source is not checked for activity, a
 * card source is, and a card destination never is. Abort does nothing.
 */
using System;
using Common.Logging;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Common;
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
    public class ResetCountersStrategy : Strategy
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (ResetCountersStrategy));

        public override ServiceRequestTransaction Execute(Organization source, Organization destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            log.Debug(String.Format("Reseting counters of organization {0}", source));
            // The destination organization is never reset.
            ServiceRequestTransaction response = ResetAccountableCounters(source);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        public override ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            log.Debug(String.Format("Reseting counters of organization {0}", source));
            ServiceRequestTransaction response = ResetAccountableCounters(source);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        public override ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(source);
            log.Debug(String.Format("Reseting counters of accessor {0}", source));
            ServiceRequestTransaction response = ResetAccountableCounters(source);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        public override ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(source);
            log.Debug(String.Format("Reseting counters of accessor {0}", source));
            ServiceRequestTransaction response = ResetAccountableCounters(source);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        /// <summary>
        /// Intentionally empty: a reset is not undone on abort.
        /// </summary>
        public override void Abort(Accountable source, Accountable destination, ServiceRequestTransaction transaction)
        {}

        public override String GetCode()
        {
            return "ResetCountersStrategy";
        }

        /// <summary>
        /// Each counter is saved right after its reset, so counters reset before a failure stay
        /// reset. DateTime.Now is read once per counter, so their reset times can differ slightly.
        /// </summary>
        protected virtual void ResetCounters<T>(ICountable<T> countable) where T :AbstractCounter
        {
            if (countable.GetActiveCounters() == null || countable.GetActiveCounters().Count == 0)
            {
                return;
            }
            foreach (var counter in countable.GetActiveCounters())
            {
                counter.ResetValue(DateTime.Now);
                counter.SaveOrUpdate();
            }
        }

        protected virtual ServiceRequestTransaction ResetAccountableCounters(Accountable accountable)
        {
            // The transaction has no accounts; the caller fills in participants afterwards.
            var response = new ServiceRequestTransaction(0.0M, this, null, null);
            if (accountable == null)
            {
                return response;
            }
            // The party's own counters are reset before its accounts'.
            ResetCounters(accountable);
            var accounts = accountable.GetActiveAccounts();
            if (accounts == null || accounts.Count == 0)
            {
                // Returns before the party itself is saved when it has no active accounts; its
                // counters were already saved one by one.
                return response;
            }
            foreach (Account account in accounts)
            {
                ResetCounters(account);
            }
            accountable.SaveOrUpdate();
            return response;
        }
    }
}
