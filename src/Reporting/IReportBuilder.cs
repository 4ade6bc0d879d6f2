/*
 * Builder contract that fills a report object passed in, returning nothing.
 */
namespace Brarovo.Card.Domain.Reporting
{
	public interface IReportBuilder<TReport>
	{
		void FillReport(TReport report);
	}
}
