/*
 * Card usage row that adds the request's time, its id and the client-side request id.
 */
using System;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class DetailedCardUsageReportItem : AbstractCardUsageItem
    {
        public virtual DateTime Time { get; set; }

        public virtual Guid RequestId { get; set; }

        public virtual Guid ClientRequestId { get; set; }
    }
}
