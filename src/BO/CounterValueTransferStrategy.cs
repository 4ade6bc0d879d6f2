/*
 * Transfers an amount taken from an account counter instead of from the request. Transfer ignores
 * the value it is given and uses the default value of the counter with CounterCode, read from the
 * source account when UseSource is set and from the destination otherwise. Account lookup,
 * validation and transaction creation stay in TransferStrategy.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
	/// <summary>
	/// Стратегия перевода бонусов, основанная на значении свойства
	/// </summary>
	public class CounterValueTransferStrategy : TransferStrategy
	{
		public static readonly string CODE = "CounterValueTransferStrategy";

		private bool useSource;

		private string counterCode;

		/// <summary>
		/// Брать значения свойства из источника или назначения
		/// </summary>
		public virtual bool UseSource
		{
			get { return useSource; }
			set { useSource = value; }
		}

		/// <summary>
		/// Код свойства, значение которого представляет сумму перевода
		/// </summary>
		public virtual string CounterCode
		{
			get { return counterCode; }
			set { counterCode = value; }
		}

		protected override ServiceRequestTransaction Transfer(Account source, Account destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			// The value argument is discarded here, so the request sum has no effect on the amount
			// moved.
			return base.Transfer(source, destination, GetCounterValue(source, destination));
		}

		private decimal GetCounterValue(Account source, Account destination)
		{
			decimal? counterValue = CountersUtil.GetDefaultCounterValueByCode<AccountCounter>(useSource ? source : destination, counterCode);
			if (!counterValue.HasValue)
			{
				throw new BusinessProcessException(
					String.Format("Counter with code {0} not found", counterCode),
					String.Format("Значение свойства с кодом {0} не найдено", counterCode));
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
			CounterValueTransferStrategy typedTemplate = ValidateClass<CounterValueTransferStrategy>(template);
			// Null, empty and whitespace-only codes are refused before either field changes, so
			// useSource and counterCode keep their old values when this throws.
			if (typedTemplate.counterCode == null || typedTemplate.counterCode.Trim().Length == 0)
			{
				throw new BusinessProcessException("Counter code not specified", "Не установлен параметр \"Свойство\" для действия .");
			}
			useSource = typedTemplate.useSource;
			counterCode = typedTemplate.counterCode;
		}
	}
}
