/*
 * Report of counter values per organization: a filter of counter type ids and a flat list of rows,
 * each pairing one organization with one counter and its type.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.OrganizationCounters
{
	public class OrganizationCountersReport
	{
		public virtual ICollection<Guid> CounterTypes { get; set; }
		/// <summary>
		/// Created empty in the constructor and settable only privately, so callers add rows to
		/// this list rather than replace it.
		/// </summary>
		public virtual List<OrganizationCountersItem> Items { get; private set; }

		public OrganizationCountersReport()
		{
			Items = new List<OrganizationCountersItem>();
		}
	}

	public class OrganizationCountersItem
	{
		public Guid Id { get; set; }
		public String ExternalId { get; set; }
		public String Name { get; set; }
		public Guid CounterId { get; set; }
		public String CounterCode { get; set; }
		public Guid CounterTypeId { get; set; }
		public String CounterTypeName { get; set; }
		public decimal CounterValue { get; set; }
	}
}
