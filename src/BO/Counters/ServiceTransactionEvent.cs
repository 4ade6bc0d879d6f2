/*
 * Extends the service event with the transaction being processed. CountersListener reads the
 * parties and amount from this transaction, not from the inherited Source and Destination.
 */
namespace Brarovo.Card.Domain.BO {
    public class ServiceTransactionEvent : ServiceEvent {

        private ServiceRequestTransaction transaction;

        public ServiceTransactionEvent(Service service, ServiceRequestTransaction transaction, Accountable source, Accountable destination)
            : base(service, source, destination) {
            this.transaction = transaction;
        }

        public virtual ServiceRequestTransaction Transaction {
            get { return transaction; }
            set { transaction = value; }
        }
    }
}
