using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO.DB;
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
			var sourceAccessor = transaction.SourceParticipant as Accessor;
			if (sourceAccessor == null)
				throw new BusinessProcessException("Can't abort status changing. Strategy source must be accessor.",
					"Невозможно отменить смену статуса. Источником действия должна быть карта.");
			ChangeStatus(sourceAccessor, true);
		}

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
			var statuses = new[] {default(ActivityStatus)};
			return statuses;
		}

		protected override ICollection<ActivityStatus> GetAbortAllowedStatuses()
		{
			var statuses = new[] {ActivityStatus.Deactivated};
			return statuses;
		}

		protected override void StatusChanged(Accessor accessor, ServiceRequestTransaction transaction)
		{
			accessor.WhenBlocked = transaction.Time;
		}
	}

	/// <summary>
	/// Стратегия перевода бонусов с одного счета на другой
	/// </summary>
	public class TransferStrategy : Strategy
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (TransferStrategy));

		public static readonly string CODE = "TransferStrategy";

		public override ServiceRequestTransaction Execute(Organization source, Organization destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);

			Account sourceAccount, destinationAccount;
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceOrganizations);
				destinationAccount = GetSuitableAccount(destination, DestinationOrganizations);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			ValidateAccessorIsActive(destination);

			Account sourceAccount, destinationAccount;
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceOrganizations);
				destinationAccount = GetSuitableAccount(destination, DestinationAccessorGroups);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			ValidateAccessorIsActive(source);

			Account sourceAccount, destinationAccount;
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceAccessorGroups);
				destinationAccount = GetSuitableAccount(destination, DestinationOrganizations);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			ValidateAccessorIsActive(source);
			ValidateAccessorIsActive(destination);

			Account sourceAccount, destinationAccount;
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceAccessorGroups);
				destinationAccount = GetSuitableAccount(destination, DestinationAccessorGroups);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override void Abort(Accountable source, Accountable destination, ServiceRequestTransaction transaction)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
			log.DebugFormat("Rollback transfer {2} from {0} to {1}.", source, destination, transaction);
		}

		protected virtual ServiceRequestTransaction Transfer(Account source, Account destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			return new ServiceRequestTransaction(value, this, source, destination);
		}

		public override string GetCode()
		{
			return CODE;
		}

		public override bool IsFinancial
		{
			get { return true; }
		}
	}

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
			BonusTransferStrategy typedTemplate = ValidateClass<BonusTransferStrategy>(template);
			this.percent = typedTemplate.percent;
		}
	}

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
			if (typedTemplate.CounterType == null)
			{
				throw new BusinessProcessException("Counter code not specified", "Не установлен параметр \"Тип свойства\" для действия .");
			}
			this.useSource = typedTemplate.useSource;
			this.CounterType = EntitiesManager.GetSavedEntity(typedTemplate.CounterType);
		}
	}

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
			if (typedTemplate.counterCode == null || typedTemplate.counterCode.Trim().Length == 0)
			{
				throw new BusinessProcessException("Counter code not specified", "Не установлен параметр \"Свойство\" для действия .");
			}
			useSource = typedTemplate.useSource;
			counterCode = typedTemplate.counterCode;
		}
	}

	public class CustomResponseTemplate : BaseUpdatableEntity
	{
		private bool enable;

		private IList<CustomResponseTemplateItem> responseItems;

		public CustomResponseTemplate()
		{
		}

		public CustomResponseTemplate(bool enable) : this()
		{
			this.enable = enable;
		}

		/// <summary>
		/// Активные и удаленные пункты шаблона ответа
		/// </summary>
		public virtual IList<CustomResponseTemplateItem> ResponseItems
		{
			get { return responseItems; }
			set { responseItems = value; }
		}

		/// <summary>
		/// Шаблон включен для использования
		/// </summary>
		public virtual bool Enable
		{
			get { return enable; }
			set { enable = value; }
		}

		/// <summary>
		/// Активные пункты шаблона ответа
		/// </summary>
		public virtual ICollection<CustomResponseTemplateItem> GetActiveItems()
		{
			return GetNotDeletedEntities(responseItems);
		}

		protected virtual void UpdateProperties(CustomResponseTemplate template)
		{
			if (template == null)
			{
				throw new ArgumentNullException("template");
			}

			enable = template.enable;
		}

		public override void Update(IUpdatable template)
		{
			base.Update(template);
			CustomResponseTemplate typedTemplate = ValidateClass<CustomResponseTemplate>(template);

			enable = typedTemplate.enable;

			if (responseItems == null)
			{
				responseItems = new List<CustomResponseTemplateItem>();
			}
			EntitiesManager.UpdateListWithRemoveFromDb(responseItems, typedTemplate.responseItems);
		}

		#region Методы из System.Object

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			CustomResponseTemplate op = obj as CustomResponseTemplate;
			if (op == null)
			{
				return false;
			}
			return id.Equals(op.id);
		}

		#endregion
	}
}
