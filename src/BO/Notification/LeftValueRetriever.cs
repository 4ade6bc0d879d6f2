/*
 * Value retriever registered as VALUE_LEFT; it reads how much a counter has left up to its
 * maximum.
 */
namespace Brarovo.Card.Domain.BO
{
    internal class LeftValueRetriever : CounterValueRetriever
    {
        protected override decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue)
        {
            return counter.GetLeftMaxValue();
        }

        public override decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue)
        {
            // This is the room remaining below the maximum: a max of 100 and a current value of 30
            // give 70, and with no maximum the result is null.
            return maxLimit != null ? maxLimit.Value - currentValue : (decimal?)null;
        }

        public override ValueRetrieverType GetRetrieverType()
        {
            return ValueRetrieverType.VALUE_LEFT;
        }
    }
}
