/*
 * Gives a counter's drop as the initial value minus its validated value, so 100 before 120 gives
 * -20. The limits-based overload always returns 0.
 */
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO.Notification.ValueRetrievers {
    class OldMinusNewValueRetriever : CounterValueRetriever {

        public override decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue) {
            return 0;
        }

        public override ValueRetrieverType GetRetrieverType() {
            return ValueRetrieverType.OLD_VALUE_MINUS_NEW_VALUE;
        }

        protected override decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue) {
            return Util.NullSafeSubtract(initialValue,counter.GetValidatedValue());
        }
    }
}
