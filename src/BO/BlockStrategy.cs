/*
 * Blocks a card: an Active card becomes Deactivated, and aborting the block returns a Deactivated
 * card to Active, using the base class's allowed-status checks.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
	public class BlockStrategy : ChangeActivityStatusStrategy
	{
		public override string GetCode()
		{
			return "BlockStrategy";
		}

		protected override ActivityStatus GetNewStatus()
		{
			return ActivityStatus.Deactivated;
		}

		protected override ActivityStatus GetAbortStatus()
		{
			return ActivityStatus.Active;
		}

		protected override ICollection<ActivityStatus> GetTransitionAllowedStatuses()
		{
			return new[] {ActivityStatus.Active};
		}

		protected override ICollection<ActivityStatus> GetAbortAllowedStatuses()
		{
			return new[] {ActivityStatus.Deactivated};
		}

		/// <summary>
		/// Runs only on the forward change, so WhenBlocked takes the transaction's Time and an
		/// abort leaves it as it is.
		/// </summary>
		protected override void StatusChanged(Accessor accessor, ServiceRequestTransaction transaction)
		{
			accessor.WhenBlocked = transaction.Time;
		}
	}
}
