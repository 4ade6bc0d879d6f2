/*
 * Queries external service requests: those not yet processed, those in any of the given statuses,
 * or one by its request id. The overloads taking maxSize and idsToSkip cap the number of results
 * and exclude the listed request ids, so the same query can be repeated in batches.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IExternalServiceRequestRepository : IRepository<ExternalServiceRequest>
    {
        IList<ExternalServiceRequest> GetNotProcessedRequests();
        IList<ExternalServiceRequest> GetNotProcessedRequests(int maxSize, ICollection<Guid> idsToSkip);
        IList<ExternalServiceRequest> GetRequestsByStatuses(ICollection<ExternalServiceRequestStatus> statuses);
        IList<ExternalServiceRequest> GetRequestsByStatuses(ICollection<ExternalServiceRequestStatus> statuses, int maxSize, ICollection<Guid> idsToSkip);
        ExternalServiceRequest GetByRequestId(Guid requestId);
    }
}
