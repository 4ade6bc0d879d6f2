/*
 * Value retriever registered as MAXIMUM_LIMIT; it reads a counter's maximum limit and, given raw
 * limits, returns the maximum unchanged and ignores the current value.
 */
namespace Brarovo.Card.Domain.BO
{
    internal class MaxLimitValueRetriever : CounterValueRetriever
    {
        protected override decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue)
        {
            return counter.GetMaxLimit();
        }

        public override decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue)
        {
            return maxLimit;
        }

        public override ValueRetrieverType GetRetrieverType()
        {
            return ValueRetrieverType.MAXIMUM_LIMIT;
        }
    }
}
