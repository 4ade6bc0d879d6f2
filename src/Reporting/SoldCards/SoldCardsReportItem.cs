/*
 * Per-date, per-group counts of cards: total sold, and how many are not activated, active or
 * blocked.
 */
using System;

namespace Brarovo.Card.Domain.Reporting.SoldCards
{
	public class SoldCardsReportItem
	{
		public DateTime Date { get; set; }
		public Guid GroupId { get; set; }
		public String GroupName { get; set; }

		public int TotalSold { get; set; }
		public int NotActivated { get; set; } 
		public int Active { get; set; }
		public int Blocked { get; set; }
	}
}
