/*
 * Gives a counter's change as its validated value minus the initial value, so 120 after 100 gives
 * 20. The limits-based overload always returns 0.
 */
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO.Notification.ValueRetrievers {
    class NewMinusOldValueRetriever : CounterValueRetriever{

        public override decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue) {
            return 0;
        }

        public override ValueRetrieverType GetRetrieverType() {
            return ValueRetrieverType.NEW_VALUE_MINUS_OLD_VALUE;
        }

        protected override decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue) {
            return Util.NullSafeSubtract(counter.GetValidatedValue(), initialValue);
        }
    }
}
