/*
 * One row of the external requests report: processing time, the service, source and destination
 * each by id and name, the value, both the service request status and the external request status,
 * and an instance id and name.
 */
using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExternalRequests
{
	public class ExternalRequestItem
	{
		public virtual Guid Id { get; set; }
		public virtual DateTime ProcessingTime { get; set; }
		public virtual Guid ServiceId { get; set; }
		public virtual String ServiceName { get; set; }
		public virtual Guid SourceId { get; set; }
		public virtual String SourceName { get; set; }
		public virtual Guid DestinationId { get; set; }
		public virtual String DestinationName { get; set; }
		public virtual decimal Value { get; set; }
		public virtual ServiceRequestStatus ServiceRequestStatus { get; set; }
		public virtual ExternalServiceRequestStatus Status { get; set; }
		public virtual Guid InstanceId { get; set; }
		public virtual String InstanceName { get; set; }
	}
}
