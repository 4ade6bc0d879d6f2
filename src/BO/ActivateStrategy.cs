/*
 * Fills in the hooks of ChangeActivityStatusStrategy for activation: it moves a card from Inactive
 * to Active and can abort back from Active to Inactive. A successful change records the
 * transaction time as WhenActivated and then derives the deactivation date from the card's
 * time-to-live.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Common;
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
    public class ActivateStrategy : ChangeActivityStatusStrategy
    {
        [NotNull]
        public override String GetCode()
        {
            return "ActivateStrategy";
        }

        protected override ActivityStatus GetNewStatus()
        {
            return ActivityStatus.Active;
        }

        protected override ActivityStatus GetAbortStatus()
        {
            return ActivityStatus.Inactive;
        }

        protected override ICollection<ActivityStatus> GetTransitionAllowedStatuses()
        {
            return new[] {ActivityStatus.Inactive};
        }

        protected override ICollection<ActivityStatus> GetAbortAllowedStatuses()
        {
            return new[] {ActivityStatus.Active};
        }

        /// <summary>
        /// An abort stamps the current time as the deactivation moment.
        /// </summary>
        protected override void Aborted(Accessor accessor)
        {
            accessor.WhenDeactivated = DateTime.Now;
        }

        protected override void StatusChanged(Accessor accessor, ServiceRequestTransaction transaction)
        {
            // WhenActivated must be set before UpdateDeactivationDate, which counts from the
            // current date and only when no deactivation date exists.
            accessor.WhenActivated = transaction.Time;
            accessor.UpdateDeactivationDate();
        }
    }
}
