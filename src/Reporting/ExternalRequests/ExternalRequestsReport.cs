/*
 * Period report whose rows are external request items, adding nothing to its base.
 */
namespace Brarovo.Card.Domain.Reporting.ExternalRequests
{
    public class ExternalRequestsReport : BasePeriodReport<ExternalRequestItem>
	{}
}
