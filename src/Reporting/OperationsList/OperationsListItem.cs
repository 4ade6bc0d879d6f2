/*
 * One row of the operations list report: time, service, source and destination with names and
 * deleted flags, an optional service type, value, request status, and flags marking financial,
 * abortable and automatic operations.
 */
using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.OperationsList
{
	public class OperationsListItem
	{
		public virtual Guid Id { get; set; }
		public virtual DateTime Time { get; set; }
		public virtual Guid ServiceId { get; set; }
		public virtual String ServiceName { get; set; }
		public virtual Guid SourceId { get; set; }
		public virtual String SourceName { get; set; }
		public virtual bool IsSourceDeleted { get; set; }
		public virtual Guid DestinationId { get; set; }
		public virtual String DestinationName { get; set; }
		public virtual bool IsDestinationDeleted { get; set; }
		/// <summary>
		/// Nullable, so a row can lack a service type.
		/// </summary>
		public virtual Guid? ServiceTypeId { get; set; }
		public virtual String ServiceTypeName { get; set; }
		public virtual decimal Value { get; set; }
		public virtual ServiceRequestStatus ServiceRequestStatus { get; set; }
		public virtual bool IsFinancial { get; set; }
		public virtual bool IsAbortable { get; set; }
		public virtual bool IsAutomatic { get; set; }
	}
}
