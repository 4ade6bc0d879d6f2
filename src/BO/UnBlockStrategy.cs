using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Действие разблокирование
    /// </summary>
    public class UnBlockStrategy : ChangeActivityStatusStrategy
    {
        public override string GetCode()
        {
            return "UnBlockStrategy";
        }

        protected override ActivityStatus GetNewStatus()
        {
            return ActivityStatus.Active;
        }

        protected override ActivityStatus GetAbortStatus()
        {
            return ActivityStatus.Deactivated;
        }

        /// <summary>
        /// Unblocking is allowed only from Deactivated. Aborting is allowed only once the card is
        /// Active again, and it returns the card to Deactivated.
        /// </summary>
        protected override ICollection<ActivityStatus> GetTransitionAllowedStatuses()
        {
            return new[] { ActivityStatus.Deactivated };
        }

        protected override ICollection<ActivityStatus> GetAbortAllowedStatuses()
        {
            return new[] { ActivityStatus.Active };
        }

        protected override void Aborted(Accessor accessor)
        {
            // при отмене разблокировки карта снова заблокирована - запоминаем время блокировки
            accessor.WhenBlocked = DateTime.Now;
        }

        /// <summary>
        /// This uses the transaction time rather than the clock, unlike Aborted, which stamps
        /// DateTime.Now.
        /// </summary>
        protected override void StatusChanged(Accessor accessor, ServiceRequestTransaction transaction)
        {
            //в этой транзации узнаем, что карта была разблокирована и сохраяняем время ЭТОГО события, как время разблокирования
            accessor.WhenUnBlocked = transaction.Time;
        }
    }
}
