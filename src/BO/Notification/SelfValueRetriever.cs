/*
 * Value retriever registered as SELF_VALUE; it reads a counter's validated value and, given raw
 * limits, returns the current value itself and ignores both limits.
 */
namespace Brarovo.Card.Domain.BO
{
    public class SelfValueRetriever : CounterValueRetriever
    {
        protected override decimal? GetCounterValue(AbstractCounter counter, decimal? initialValue)
        {
            return counter.GetValidatedValue();
        }

        public override decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue)
        {
            return currentValue;
        }

        public override ValueRetrieverType GetRetrieverType()
        {
            return ValueRetrieverType.SELF_VALUE;
        }
    }
}
