/*
 * Transfers a bonus worked out as a percentage of the payment sum. Each Execute overload scales
 * the incoming value by Percent through Util.GetSumByRatio, then passes the result to the matching
 * TransferStrategy overload, which finds the accounts and builds the transaction. The static
 * GetBonusSum lets other strategies apply the same ratio with a percent of their own.
 */
using System;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
	/// <summary>
	/// Стратегия перевода бонусов, основанная на проценте
	/// </summary>
	public class BonusTransferStrategy : TransferStrategy
	{
		public static readonly string CODE = "BonusTransferStrategy";

		private decimal percent;

		/// <summary>
		/// Процент возврата бонусов от суммы платежа [0-100]
		/// </summary>
		public virtual decimal Percent
		{
			get { return percent; }
			set
			{
				// Zero is accepted; a negative value throws ArgumentOutOfRangeException and leaves
				// the stored percent unchanged.
				if (value >= 0)
				{
					percent = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("value", "Percent " + value + " should be between 0 and 100");
				}
			}
		}

		public override ServiceRequestTransaction Execute(Organization source, Organization destination, decimal value)
		{
			return base.Execute(source, destination, GetBonusSum(value));
		}

		public override ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value)
		{
			return base.Execute(source, destination, GetBonusSum(value));
		}

		public override ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value)
		{
			return base.Execute(source, destination, GetBonusSum(value));
		}

		public override ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value)
		{
			return base.Execute(source, destination, GetBonusSum(value));
		}

		public virtual decimal GetBonusSum(decimal fullSum)
		{
			return GetBonusSum(fullSum, percent);
		}

		public static decimal GetBonusSum(decimal fullSum, decimal percent)
		{
			return Util.GetSumByRatio(fullSum, percent);
		}

		public override string GetCode()
		{
			return CODE;
		}

		public override void Update(IUpdatable template)
		{
			base.Update(template);
			// Base settings and maps are merged first, then the template is cast to
			// BonusTransferStrategy through ValidateClass before its percent is copied.
			BonusTransferStrategy typedTemplate = ValidateClass<BonusTransferStrategy>(template);
			this.percent = typedTemplate.percent;
		}
	}
}
