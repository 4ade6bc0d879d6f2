/*
 * Declares a displayable-name contract and a value retriever that derives a nullable decimal
 * either from a counter and an initial value or from min and max limits and a current value, with
 * each retriever reporting its kind through the ValueRetrieverType enum.
 */
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO
{
    public interface INamed
    {
        string DisplayableName { get; }
    }
    
    public interface IValueRetriever
    {
        decimal? GetValue(AbstractCounter valueSource, decimal? initialValue);
        decimal? GetValue(decimal? minLimit, decimal? maxLimit, decimal currentValue);
        ValueRetrieverType GetRetrieverType();
    }

    public enum ValueRetrieverType
    {
        VALUE_LEFT,
        MAXIMUM_LIMIT,
        SELF_VALUE,
        VALUE_LEFT_TO_MIN,
        MINIMUM_LIMIT,
        NEW_VALUE_MINUS_OLD_VALUE,
        OLD_VALUE_MINUS_NEW_VALUE
    }
}
