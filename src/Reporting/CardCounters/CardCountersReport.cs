/*
 * Card counters report whose rows each carry a single counter.
 */
namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class CardCountersReport : AbstractCardCountersReport<CardCountersItem>
    {
    }
}
