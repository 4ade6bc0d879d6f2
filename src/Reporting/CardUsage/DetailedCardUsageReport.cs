/*
 * Card usage report built from per-request DetailedCardUsageReportItem rows.
 */
namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class DetailedCardUsageReport : AbstractCardUsageReport<DetailedCardUsageReportItem>
    {
    }
}
