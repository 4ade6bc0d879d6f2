/*
 * Gives the minimum limit itself, taken from the counter or from the passed value. The maximum,
 * current and initial values are ignored.
 */
namespace Brarovo.Card.Domain.BO.Notification.ValueRetrievers {
    class MinLimitValueRetriever : CounterValueRetriever {
        protected override decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue) {
            return counter.GetMinLimit();
        }

        public override decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue) {
            return minLimit;
        }

        public override ValueRetrieverType GetRetrieverType() {
            return ValueRetrieverType.MINIMUM_LIMIT;
        }
    }
}
