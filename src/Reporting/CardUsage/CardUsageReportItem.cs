/*
 * Card usage row that adds the number of usages, UsagesNum.
 */
namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class CardUsageReportItem : AbstractCardUsageItem
    {
        public virtual int UsagesNum { get; set; }
    }
}
