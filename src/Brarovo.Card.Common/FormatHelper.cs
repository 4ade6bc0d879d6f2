/*
 * Formats decimals with fixed patterns: two decimals for sums (7.456 gives "7.46") and none for
 * integer amounts (7.6 gives "8"), using the current culture's separator.
 */
namespace Brarovo.Card.Common
{
    public static class FormatHelper
    {
        public const string SumFormat = "0.00";

        public const string IntegerAmountFormat = "0";

        public static string FormatSum(decimal value)
        {
            return value.ToString(SumFormat);
        }

        public static string FormatIntegerAmount(decimal value)
        {
            return value.ToString(IntegerAmountFormat);
        }
    }
}
