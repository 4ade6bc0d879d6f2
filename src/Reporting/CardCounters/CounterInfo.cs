/*
 * One counter reading: a nullable decimal, a text value, the IsTextValue flag and a
 * ValueRetrieverType.
 */
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class CounterInfo
    {
        public decimal? Value { get; set; }

        public ValueRetrieverType ValueRetrieverType { get; set; }

        public string TextValue { get; set; }

        public bool IsTextValue { get; set; }
    }
}
