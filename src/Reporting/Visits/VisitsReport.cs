/*
 * Visits report: filters for accessor groups and deleted cards, external ids of the came and left
 * services, a date range with hour bounds, and a result table keyed first by date and then by
 * hour.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.Visits
{
	public class VisitsReport
	{
		public virtual ICollection<Guid> AccessorGroups { get; set; }
		public virtual bool IncludeDeletedCards { get; set; }

        public virtual String CameServiceExternalId { get; set; }
        public virtual String LeftServiceExternalId { get; set; }

		public virtual DateTime DateFrom { get; set; }
		public virtual DateTime DateTo { get; set; }
		public virtual int MaxHour { get; set; }
		public virtual int MinHour { get; set; }

		/// <summary>
		/// Readonly and exposed only through a getter, so the table is filled in place and never
		/// replaced.
		/// </summary>
		private readonly Dictionary<DateTime, IDictionary<int, VisitsReportItem>> items =
			new Dictionary<DateTime, IDictionary<int, VisitsReportItem>>(); 

		public virtual Dictionary<DateTime, IDictionary<int, VisitsReportItem>> Items
		{
			get { return items; }
		}
	}

	public class VisitsReportItem
	{
		public virtual int CameCount { get; set; }
		public virtual int PresentCount { get; set; }
	}
}
