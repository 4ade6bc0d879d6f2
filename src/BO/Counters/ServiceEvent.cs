/*
 * Carries a service with its source and destination parties to service listeners. All three are
 * settable and unchecked, and CountersListener skips a null party.
 */
namespace Brarovo.Card.Domain.BO {
    public class ServiceEvent{
        public ServiceEvent(Service service, Accountable source, Accountable destination) {
            this.service = service;
            this.source = source;
            this.destination = destination;
        }

        private Accountable destination;

        private Service service;

        private Accountable source;

        public virtual Service Service {
            get { return service; }
            set { service = value; }
        }

        public virtual Accountable Source {
            get { return source; }
            set { source = value; }
        }

        public virtual Accountable Destination {
            get { return destination; }
            set { destination = value; }
        }

    }
}
