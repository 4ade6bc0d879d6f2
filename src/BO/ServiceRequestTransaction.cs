using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Транзакция RestCard
    /// </summary>
    public class ServiceRequestTransaction : BaseEntity
    {
        /// <summary>
        /// Аккаунт, получивший дебиторскую задолженность по результатам выполнения транзакции
        /// </summary>
        private Account destination;

        /// <summary>
        /// Аккаунт, получивший кредиторскую задолженность по результатам выполнения транзакции
        /// </summary>
        private Account source;

        /// <summary>
        /// Стратегия исполнения транзакции
        /// </summary>
        private Strategy strategy;

        /// <summary>
        /// Время совершения транзакции
        /// </summary>
        private DateTime time;

        /// <summary>
        /// Сумма транзакции
        /// </summary>
        private decimal value;

        /// <summary>
        /// Тип стратегии транзакции.
        /// Применяется для репликации.
        /// </summary>
        private StrategyType strategyType;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ServiceRequestTransaction()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="value">Сумма транзакции</param>
        /// <param name="strategy">Стратегия исполнения транзакции</param>
        /// <param name="source">Аккаунт, получивший кредиторскую задолженность</param>
        /// <param name="destination">Аккаунт, получивший дебиторскую задолженность</param>
        public ServiceRequestTransaction(decimal value, Strategy strategy, Account source, Account destination)
            : this()
        {
            // The time is taken from the current ServiceRequestContext, not from a parameter. A
            // context must therefore exist when a transaction is constructed.
            this.value = value;
            time = ServiceRequestContext.Instance.ServiceTime;
            this.strategy = strategy;
            this.source = source;
            this.destination = destination;
            // The strategy type is stored in its own field, next to the strategy reference. A null
            // strategy throws here.
            strategyType = strategy.StrategyType;
        }

        /// <summary>
        /// Денежная сумма транзакции
        /// </summary>
        public virtual decimal Value
        {
            get { return value; }
            protected set { this.value = value; }
        }

        /// <summary>
        /// Время совершения транзакции
        /// </summary>
        public virtual DateTime Time
        {
            get { return time; }
            protected set { time = value; }
        }

        /// <summary>
        /// Стратегия исполнения транзакции
        /// </summary>
        public virtual Strategy Strategy
        {
            get { return strategy; }
            protected set { strategy = value; }
        }

        /// <summary>
        /// Аккаунт, получивший кредиторскую задолженность по результатам выполнения транзакции
        /// </summary>
        public virtual Account Source
        {
            get { return source; }
            protected set { source = value; }
        }

        /// <summary>
        /// Аккаунт, получивший дебиторскую задолженность по результатам выполнения транзакции
        /// </summary>
        public virtual Account Destination
        {
            get { return destination; }
            protected set { destination = value; }
        }

        /// <summary>
        /// Тип стратегии транзакции.
        /// Применяется для репликации.
        /// </summary>
        public virtual StrategyType StrategyType
        {
            get { return strategyType; }
            protected set { strategyType = value; }
        }

        /// <summary>
        /// Получает/задает участника, отправившего запрос.
        /// </summary>
        public virtual Accountable SourceParticipant { get; set; }

        /// <summary>
        /// Получает/задает тип аккаунта участника, отправившего запрос.
        /// </summary>
        public virtual AccountType SourceAccountType { get; set; }

        /// <summary>
        /// Получает/задает участника - получателя.
        /// </summary>
        public virtual Accountable DestinationParticipant { get; set; }

        /// <summary>
        /// Получает/задает тип аккаунта участника - получателя.
        /// </summary>
        public virtual AccountType DestinationAccountType { get; set; }

        /// <summary>
        /// Equality and hashing use only id, like ServiceRequest.
        /// </summary>
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        /// <summary>
        /// Null and other types compare unequal. Transactions with equal ids are equal even if
        /// their values differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var transaction = obj as ServiceRequestTransaction;
            if (transaction == null)
            {
                return false;
            }
            return id.Equals(transaction.id);
        }
    }
}
