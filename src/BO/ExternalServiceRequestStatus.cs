/*
 * Processing states an external service request can be in.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    public enum ExternalServiceRequestStatus
    {
        New,
        Processed,
        ProcessingFailed,
        Sent
    }
}
