/*
 * Period report of sold cards filtered by accessor group ids, optionally including deleted cards.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.SoldCards
{
	public class SoldCardsReport : BasePeriodReport<SoldCardsReportItem>
	{
		public ICollection<Guid> AccessorGroups { get; set; }
		public bool IncludeDeletedCards { get; set; }
	}
}
