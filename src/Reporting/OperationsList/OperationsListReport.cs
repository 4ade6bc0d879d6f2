/*
 * Period report of operation rows, with an option to include deleted cards.
 */
namespace Brarovo.Card.Domain.Reporting.OperationsList
{
	public class OperationsListReport : BasePeriodReport<OperationsListItem>
	{
		public bool IncludeDeletedCards { get; set; }
	}
}
