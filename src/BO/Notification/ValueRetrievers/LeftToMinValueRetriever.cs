/*
 * Gives the distance above the minimum limit. From a counter it uses GetLeftMinValue; from values
 * it computes current minus minimum, so 150 and 100 give 50, and a missing minimum gives null.
 */
namespace Brarovo.Card.Domain.BO.Notification.ValueRetrievers {
    class LeftToMinValueRetriever : CounterValueRetriever {

        protected override decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue) {
            return counter.GetLeftMinValue();
        }

        public override decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue) {
            return minLimit.HasValue ? currentValue - minLimit.Value : (decimal?)null;
        }

        public override ValueRetrieverType GetRetrieverType() {
            return ValueRetrieverType.VALUE_LEFT_TO_MIN;
        }
    }
}
