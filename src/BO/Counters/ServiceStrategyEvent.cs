/*
 * Extends the service event with the strategy being executed. CountersListener receives it but
 * does nothing with it.
 */
namespace Brarovo.Card.Domain.BO {
    public class ServiceStrategyEvent : ServiceEvent{
        public ServiceStrategyEvent(Strategy strategy, Service service, Accountable source, Accountable destination)
            : base(service, source, destination) {
            this.strategy = strategy;
        }

        private Strategy strategy;

        public virtual Strategy Strategy {
            get { return strategy; }
            set { strategy = value; }
        }
    }
}
