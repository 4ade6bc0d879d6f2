/*
 * Base for actions that switch a card's activity status instead of moving money. Subclasses supply
 * the target status, the abort status and the statuses each may start from. ChangeStatus checks
 * the card's current Activity against the proper set, assigns the new status and calls the
 * StatusChanged or Aborted hook. Only a card can be the source: organization sources throw. With a
 * card source the destination is only validated and recorded, and value is ignored. Abort finds
 * the card through the SourceParticipant that Execute stored on the transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
	public abstract class ChangeActivityStatusStrategy : Strategy
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (ChangeActivityStatusStrategy));

		protected abstract ActivityStatus GetNewStatus();
		protected abstract ActivityStatus GetAbortStatus();
		protected abstract ICollection<ActivityStatus> GetTransitionAllowedStatuses();
		protected abstract ICollection<ActivityStatus> GetAbortAllowedStatuses();

		public override ServiceRequestTransaction Execute(Organization source, Organization destination, decimal value)
		{
			log.Error("Change status source must be accessor.");
			throw new BusinessProcessException("Change status source must be accessor.",
				"Только у карты можно менять статус активности. Источником действия должна быть карта.");
		}

		public override ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value)
		{
			log.Error("Change status source must be accessor.");
			throw new BusinessProcessException("Change status source must be accessor.",
				"Только у карты можно менять статус активности. Источником действия должна быть карта.");
		}

		public override ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			log.DebugFormat("Changing accessor {0} status on {1}", source, GetNewStatus());
			// The returned transaction has zero value and no accounts, so
			// FillTransactionParticipants sets both account types to null, but it still records
			// the participants that Abort needs.
			ServiceRequestTransaction tr = ChangeStatus(source);
			FillTransactionParticipants(source, destination, tr);
			return tr;
		}

		public override ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			log.DebugFormat("Changing accessor {0} status on {1}", source, GetNewStatus());
			ServiceRequestTransaction tr = ChangeStatus(source);
			FillTransactionParticipants(source, destination, tr);
			return tr;
		}

		public override void Abort(Accountable source, Accountable destination, ServiceRequestTransaction transaction)
		{
			// The source and destination arguments are not used; the card comes from the
			// transaction, so Abort works only on a transaction filled by Execute.
			var sourceAccessor = transaction.SourceParticipant as Accessor;
			if (sourceAccessor == null)
				throw new BusinessProcessException("Can't abort status changing. Strategy source must be accessor.",
					"Невозможно отменить смену статуса. Источником действия должна быть карта.");
			ChangeStatus(sourceAccessor, true);
		}

		/// <summary>
		/// With no destination groups configured, any non-null card is accepted, unlike the base
		/// Strategy check, which rejects everything on an empty map.
		/// </summary>
		public override bool IsAcceptableDestination(Accessor accessor)
		{
			return IsAcceptableDestinationWithEmptyFilterSupport(accessor);
		}

		public override bool IsAcceptableSource(Accessor accessor)
		{
			return IsAcceptableSourceWithEmptyFilterSupport(accessor);
		}

		protected virtual ServiceRequestTransaction ChangeStatus(Accessor accessor)
		{
			if (accessor == null)
			{
				throw new ArgumentNullException("accessor");
			}
			return ChangeStatus(accessor, false);
		}

		protected virtual ServiceRequestTransaction ChangeStatus(Accessor accessor, bool abort)
		{
			// Example for BlockStrategy: going forward, the allowed set is {Active} and newStatus
			// is Deactivated, so a card that is already Deactivated throws, and the message lists
			// "Активирована" as the required status.
			ICollection<ActivityStatus> allowedStatuses = (abort ? GetAbortAllowedStatuses() : GetTransitionAllowedStatuses());
			ActivityStatus newStatus = (abort ? GetAbortStatus() : GetNewStatus());
			if (!allowedStatuses.Contains(accessor.Activity))
			{
				throw new BusinessProcessException(
					string.Format("Can't change accessor {0} state from {1} to {2}.", accessor, accessor.Activity, newStatus),
					string.Format("Невозможно изменить статус карты с {0} на {1}.{2}Карта должна быть в одном из следующих статусов: {3}.",
						this.GetStatusName(accessor.Activity), this.GetStatusName(newStatus), Environment.NewLine, GetStatusesNames(allowedStatuses)));
			}
			accessor.Activity = newStatus;
			// Aborting returns null and calls Aborted; only the forward change creates a
			// transaction and passes it to StatusChanged, after Activity is already set.
			ServiceRequestTransaction transaction = null;
			if (abort)
			{
				Aborted(accessor);
			}
			else
			{
				transaction = new ServiceRequestTransaction(0, this, null, null);
				StatusChanged(accessor, transaction);
			}
			return transaction;
		}

		protected virtual void Aborted(Accessor accessor)
		{
		}

		protected virtual void StatusChanged(Accessor accessor, ServiceRequestTransaction transaction)
		{
		}

		protected virtual string GetStatusName(ActivityStatus status)
		{
			switch (status)
			{
				case ActivityStatus.Active:
					return "Активирована";
				case ActivityStatus.Deactivated:
					return "Заблокирована";
				case ActivityStatus.Inactive:
					return "Неактивна";
				default:
					throw new BusinessProcessException(string.Format("Unknown activity status {0}", status), "Неизвестный статус карты");
			}
		}

		/// <summary>
		/// Returns null for a null or empty set, otherwise the names joined with ", "; an unknown
		/// status in the set throws from GetStatusName.
		/// </summary>
		protected virtual string GetStatusesNames(ICollection<ActivityStatus> statuses)
		{
			if (statuses == null || statuses.Count == 0)
			{
				return null;
			}
			bool first = true;
			var result = new StringBuilder();
			foreach (ActivityStatus status in statuses)
			{
				if (!first)
				{
					result.Append(", ");
				}
				result.Append(GetStatusName(status));
				first = false;
			}
			return result.ToString();
		}
	}
}
