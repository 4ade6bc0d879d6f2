/*
 * Service request queries: the latest active requests for an accessor, its last abortable one,
 * requests within a time period, child requests of a request, and lookup by client request id.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
	public interface IServiceRequestRepository : IRepository<ServiceRequest>
	{
		IList<ServiceRequest> GetLastActiveByAccessor(Accessor accessor, bool includeNotAbortable, int number);
		ServiceRequest GetLastActiveAbortableByAccessor(Accessor accessor);
		ICollection<ServiceRequest> GetByPeriod(DateTime periodStart, DateTime periodEnd);
		ICollection<ServiceRequest> GetChildRequests(ServiceRequest request);
		ServiceRequest GetByClientRequestId(Guid clientRequestId);
	}
}
