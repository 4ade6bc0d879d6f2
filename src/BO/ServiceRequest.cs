using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;
using log4net;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Запрос на сервис
    /// </summary>
    public class ServiceRequest : BaseEntity, IServiceEventsObservable
    {
        /// <summary>
        /// One logger is shared by all instances. It is used only to trace aborts.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof (ServiceRequest));

        /// <summary>
        /// Идентификатор на стороне клиента
        /// </summary>
        private Guid clientRequestId;

        /// <summary>
        /// Держатель карты, который получили балансы
        /// в результате проведения операции
        /// </summary>
        private Accountable destination;

        /// <summary>
        /// Ответ на запрос сервиса
        /// </summary>
        private ServiceResponse response;

        /// <summary>
        /// Сервис, отвечающий за операцию карты
        /// </summary>
        private Service service;

        /// <summary>
        /// Держатель карты, с которого списаны балансы
        /// в результате проведения операции
        /// </summary>
        private Accountable source;

        /// <summary>
        /// Статус обработки запроса на сервис операции с картой RestCard
        /// </summary>
        private ServiceRequestStatus status;

        /// <summary>
        /// Время совершения запроса
        /// </summary>
        private DateTime time;

        /// <summary>
        /// Транзакции запроса
        /// </summary>
        private IList<ServiceRequestTransaction> transactions = new List<ServiceRequestTransaction>();

        /// <summary>
        /// Денежная сумма запроса
        /// </summary>
        private decimal value;

        /// <summary>
        /// Является ли сервис, вызывавший запрос, финансовым
        /// </summary>
        private bool isFinancial;

        /// <summary>
        /// Может ли быть сервис, вызывавший запрос, отменен
        /// </summary>
        private bool isAbortable;

        /// <summary>
        /// Порядковый номер
        /// </summary>
        private int orderIndex;

        /// <summary>
        /// Слушатели сервиса
        /// </summary>
        public virtual IList<IServiceListener> Listeners { protected get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ServiceRequest()
        {
            // Every constructor chains here, so each new request starts as Processed until Abort
            // or a caller changes the status.
            status = ServiceRequestStatus.Processed;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="service">Сервис, отвечающий за операцию карты</param>
        /// <param name="response">Ответ на запрос сервиса</param>
        /// <param name="time">Время совершения запроса</param>
        /// <param name="value">Денежная сумма запроса</param>
        /// <param name="source">Держатель карты, с которого списаны балансы</param>
        /// <param name="destination">Держатель карты, который получили балансы</param>
        /// <param name="requestId">Идентификатор на стороне клиента</param>
        public ServiceRequest(Service service, ServiceResponse response, DateTime time, decimal value, Accountable source,
                              Accountable destination, Guid requestId)
            : this()
        {
            this.service = service;
            // The financial and abortable flags are read from the service once and stored. The
            // setters can still overwrite them later. A null service throws here.
            isFinancial = service.IsFinancial();
            isAbortable = service.IsAbortable();
            this.response = response;
            this.time = time;
            this.value = value;
            this.source = source;
            this.destination = destination;
            clientRequestId = requestId;
            // Each new request starts with order index 0. Callers that need an order set
            // OrderIndex afterwards.
            orderIndex = 0;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="service">Сервис, отвечающий за операцию карты</param>
        /// <param name="response">Ответ на запрос сервиса</param>
        /// <param name="transactions">Транзакции запроса</param>
        /// <param name="time">Время совершения запроса</param>
        /// <param name="value">Денежная сумма запроса</param>
        /// <param name="source">Держатель карты, с которого списаны балансы</param>
        /// <param name="destination">Держатель карты, который получили балансы</param>
        /// <param name="requestId">Идентификатор на стороне клиента</param>
        public ServiceRequest(Service service, ServiceResponse response, IEnumerable<ServiceRequestTransaction> transactions,
                              DateTime time, decimal value, Accountable source, Accountable destination, Guid requestId)
            : this(service, response, time, value, source, destination, requestId)
        {
            // The passed transactions are copied into a new list, so later changes to the caller's
            // collection do not affect this request. A null sequence throws ArgumentNullException.
            this.transactions = new List<ServiceRequestTransaction>(transactions);
        }

        /// <summary>
        /// Сервис, отвечающий за операцию карты
        /// </summary>
        public virtual Service Service
        {
            get { return service; }
            protected set { service = value; }
        }

        /// <summary>
        /// Ответ на запрос сервиса
        /// </summary>
        public virtual ServiceResponse Response
        {
            get { return response; }
            protected set { response = value; }
        }

        /// <summary>
        /// Транзакции запроса
        /// </summary>
        public virtual IList<ServiceRequestTransaction> Transactions
        {
            get { return transactions; }
            protected set { transactions = value; }
        }

        /// <summary>
        /// Время совершения запроса
        /// </summary>
        public virtual DateTime Time
        {
            get { return time; }
            protected set { time = value; }
        }

        /// <summary>
        /// Денежная сумма запроса
        /// </summary>
        public virtual decimal Value
        {
            get { return value; }
            protected set { this.value = value; }
        }

        /// <summary>
        /// Держатель карты, с которого списаны балансы
        /// в результате проведения операции
        /// </summary>
        public virtual Accountable Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Держатель карты, который получили балансы
        /// в результате проведения операции
        /// </summary>
        public virtual Accountable Destination
        {
            get { return destination; }
            set { destination = value; }
        }

        /// <summary>
        /// Идентификатор на стороне клиента
        /// </summary>
        public virtual Guid ClientRequestId
        {
            get { return clientRequestId; }
            set { clientRequestId = value; }
        }

        /// <summary>
        /// Статус обработки запроса на сервис операции с картой RestCard
        /// </summary>
        public virtual ServiceRequestStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Является ли сервис, вызывавший запрос, финансовым
        /// </summary>
        public virtual bool IsFinancial
        {
            get { return isFinancial; }
            set { isFinancial = value; }
        }

        /// <summary>
        /// Возможно ли отменить запрос
        /// </summary>
        public virtual bool IsAbortable
        {
            get { return isAbortable; }
            set { isAbortable = value; }
        }

        /// <summary>
        /// The index for sorting request.
        /// </summary>
        public virtual int OrderIndex
        {
            get { return orderIndex; }
            set { orderIndex = value; }
        }

        /// <summary>
        /// Was the request sent via automaton operation or by physical person.
        /// </summary>
        public virtual bool IsAutomatic { get; set; }

        /// <summary>
        /// Request where this request is a part of execution.
        /// </summary>
        public virtual ServiceRequest ParentRequest { get; set; }

        /// <summary>
        /// Type of service described by this entity (e.g. cashback service or cash withdrawal service or deposit service...).
        /// </summary>
        public virtual ServiceType ServiceType { get; set; }

        /// <summary>
        /// Equals and GetHashCode both depend only on id, so they stay consistent. Two requests
        /// with the same id are equal whatever their other fields hold.
        /// </summary>
        public override int GetHashCode()
       {
           return id.GetHashCode();
       }

        /// <summary>
        /// Null and objects of other types compare unequal. Any subclass instance with the same id
        /// compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var serviceRequest = obj as ServiceRequest;
            if (serviceRequest == null)
            {
                return false;
            }
            return id.Equals(serviceRequest.id);
        }

        public override string ToString()
        {
            return string.Format("'{0}' - '{1}' на сумму {2} (id = {3})", service, time, value, id);
        }

        /// <summary>
        /// Null is rejected. Duplicates are not checked, so the same transaction can be added twice
        /// and would then be undone twice by Abort.
        /// </summary>
        public virtual void AddTransaction(ServiceRequestTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            transactions.Add(transaction);
        }

        /// <summary>
        /// Отменяет запрос на сервис. 
        /// После отмены сервис не сможет выполняться. 
        /// Попытка выполнить отмененный сервис приводит к BusinessProcessException.
        /// </summary>
        public virtual void Abort()
        {
            // A second Abort throws before anything is undone. This stops the strategies from
            // reversing the same transactions twice.
            if (Status == ServiceRequestStatus.Aborted)
            {
                throw new BusinessProcessException(
                    string.Format("Service request {0} aborted already.", this),
                    string.Format("Запрос {0} уже отменен.", this));
            }

            LOG.DebugFormat("Aborting service request {0}.", this);

            // Enumerable.Reverse is deferred, so the list is read when the loop starts, after the
            // service-aborted event. Transactions are undone last-first: for transactions A, B, C
            // the order is C, B, A.
            IEnumerable<ServiceRequestTransaction> reversedTransactions = Transactions.Reverse();
            // Listeners hear about the whole request before any transaction is touched.
            FireBeforeServiceAborted();

            foreach (var transaction in reversedTransactions)
            {
                // Each listener is notified before the strategy undoes that transaction, so it
                // still sees the transaction in its pre-abort state.
                FireBeforeTransactionAborted(transaction);
                transaction.Strategy.Abort(source, destination, transaction);
            }

            // Status changes only after every strategy has returned. If one throws, the request
            // keeps its old status and neither participant is saved.
            Status = ServiceRequestStatus.Aborted;
            // Source and destination must both be non-null here. Both are saved after the status
            // change.
            source.SaveOrUpdate();
            destination.SaveOrUpdate();
        }

        /// <summary>
        /// Получает первого участника запроса определенного типа.
        /// Если определнного участника нет, то кидает исключение.
        /// </summary>
        /// <typeparam name="T">Какого типа должен быть участник</typeparam>
        /// <returns>Участник определенного типа</returns>
        public virtual T GetFirstParticipantOfType<T>() where T : Accountable
        {
            // Source is checked first, so when both participants are of type T, the source is
            // returned.
            if (Source is T)
            {
                return (T) Source;
            }
            if (Destination is T)
            {
                return (T) Destination;
            }
            // Also thrown when both participants are null, since a null reference never matches
            // "is T".
            throw new BusinessProcessException(string.Format("Participant of type {0} not found for {1}", typeof(T), this));
        }

        /// <summary>
        /// Получает сумму по транзакциям данной карты.
        /// В конечном итоге будет "проторчено" столько денег.
        /// </summary>
        /// <param name="card">Карта, чья сумма интересует.</param>
        /// <returns>Сумма по запросу данной карты</returns>
        public virtual decimal GetSumFor(CardAccessor card)
        {
            // Only transactions whose strategy is financial count. Money out is negative and money
            // in is positive. Example: the card is source of 100 and destination of 30, so the
            // result is -70. No matching transactions gives 0.
            return Transactions.Where(transaction => transaction.Strategy.IsFinancial)
                .Sum(transaction => GetTransactionSum(transaction, card));
        }

        /// <summary>
        /// Получает сумму транзакции для определенного участника.
        /// </summary>
        /// <param name="transaction">Транзакция, чья сумма получается.</param>
        /// <param name="card">Аккаунт, для которого получается сумма.</param>
        /// <returns>Сумма транзакции для аккаунта</returns>
        private static decimal GetTransactionSum(ServiceRequestTransaction transaction, CardAccessor card)
        {
            // The card must be non-null. When the card is both source and destination of one
            // transaction, this branch wins and the result is -Value rather than 0.
            if (card.Equals(transaction.SourceParticipant))
            {
                return -transaction.Value;
            }
            if (card.Equals(transaction.DestinationParticipant))
            {
                return transaction.Value;
            }
            // Transactions that do not involve the card add nothing to the sum.
            return 0;
        }

        /// <summary>
        /// Посылает событие: транзакция запроса отменена
        /// </summary>
        /// <param name="transaction">Транзакция запроса</param>
        protected virtual void FireBeforeTransactionAborted(ServiceRequestTransaction transaction)
        {
            // A null listener list means no events are sent. The abort itself still proceeds.
            if (Listeners == null)
            {
                return;
            }

            foreach (IServiceListener listener in Listeners)
            {
                // A separate event object is built for each listener.
                listener.FireBeforeTransactionAborted(new ServiceTransactionEvent(service, transaction, source,
                                                                                  destination));
            }
        }

        /// <summary>
        /// Посылает событие: запрос на сервис отменен
        /// </summary>
        protected virtual void FireBeforeServiceAborted()
        {
            if (Listeners == null)
            {
                return;
            }

            // Called once per Abort, before the transaction loop.
            foreach (IServiceListener listener in Listeners)
            {
                listener.FireBeforeServiceAborted(new ServiceEvent(service, source, destination));
            }
        }
    }
}
