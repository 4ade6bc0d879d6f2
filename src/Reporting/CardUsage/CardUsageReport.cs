/*
 * Card usage report built from CardUsageReportItem rows that carry usage counts.
 */
namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class CardUsageReport : AbstractCardUsageReport<CardUsageReportItem>
    {
    }
}
