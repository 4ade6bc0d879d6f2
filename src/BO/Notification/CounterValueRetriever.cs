/*
 * Base for retrievers that derive one figure for notifications, either from limits and a current
 * value or from a counter. The counter overload delegates to GetCounterValue, which each subclass
 * implements.
 */
namespace Brarovo.Card.Domain.BO {
    public abstract class CounterValueRetriever : IValueRetriever {

        #region Public methods
        public abstract decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue);

        public abstract ValueRetrieverType GetRetrieverType();

        protected abstract decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue);

        public decimal? GetValue(AbstractCounter valueSource, decimal? initialValue) {
            return GetCounterValue(valueSource, initialValue);
        }
        #endregion
    }
}
