/*
 * Card counters report whose rows group counter details by counter type.
 */
namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class ConfigurableCardCountersReport : AbstractCardCountersReport<ConfigurableCardCountersItem>
    {
    }
}
