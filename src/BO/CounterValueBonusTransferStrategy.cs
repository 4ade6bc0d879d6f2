/*
 * Transfers a bonus whose percentage is read from an account counter. Transfer takes the default
 * value of the first active counter whose CounterType Id matches, on the source account when
 * UseSource is set and on the destination otherwise. It applies that value to the incoming sum
 * with BonusTransferStrategy.GetBonusSum before the base class creates the transaction.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
	/// <summary>
	/// Стратегия перевода бонусов, основанная на значении свойства
	/// </summary>
	public class CounterValueBonusTransferStrategy : TransferStrategy
	{
		public static readonly string CODE = "CounterValueBonusTransferStrategy";

		private bool useSource;

		/// <summary>
		/// Брать значения свойства из источника или назначения
		/// </summary>
		public virtual bool UseSource
		{
			get { return useSource; }
			set { useSource = value; }
		}

		/// <summary>
		/// Тип свойства, значение которого представляет процент начисления бонусов
		/// </summary>
		public virtual CounterType CounterType { get; set; }

		protected override ServiceRequestTransaction Transfer(Account source, Account destination, decimal value)
		{
			// Accounts are checked before their counters are read; a missing counter throws
			// BusinessProcessException instead of transferring nothing.
			ValidateNotNullNotDeleted(source, destination);
			return base.Transfer(source, destination, BonusTransferStrategy.GetBonusSum(value, GetCounterValue(source, destination)));
		}

		private decimal GetCounterValue(Account source, Account destination)
		{
			decimal? counterValue = CountersUtil.GetDefaultCounterValueByCounterType<AccountCounter>(useSource ? source : destination, CounterType);
			if (!counterValue.HasValue)
			{
				throw new BusinessProcessException(
					String.Format("Counter with type {0} not found", CounterType),
					String.Format("Значение свойства с типом {0} не найдено", CounterType));
			}
			return counterValue.Value;
		}

		public override string GetCode()
		{
			return CODE;
		}

		public override void Update(IUpdatable template)
		{
			base.Update(template);
			CounterValueBonusTransferStrategy typedTemplate = ValidateClass<CounterValueBonusTransferStrategy>(template);
			// A template without a counter type is refused; an accepted type is replaced with the
			// saved entity from EntitiesManager.
			if (typedTemplate.CounterType == null)
			{
				throw new BusinessProcessException("Counter code not specified", "Не установлен параметр \"Тип свойства\" для действия .");
			}
			this.useSource = typedTemplate.useSource;
			this.CounterType = EntitiesManager.GetSavedEntity(typedTemplate.CounterType);
		}
	}
}
