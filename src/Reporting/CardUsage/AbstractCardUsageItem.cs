/*
 * Holds the columns shared by card usage report rows: the card's identity, number, activity status
 * and group, the counteragent and service involved, the total money value and the deleted flag.
 * Subclasses add a usage count or per-request details.
 */
using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public abstract class AbstractCardUsageItem
    {
        public virtual Guid CardId { get; set; }

        public virtual string CardExternalId { get; set; }

        public virtual string CardNumber { get; set; }

        public virtual ActivityStatus CardActivityStatus { get; set; }

        public virtual Guid CardGroupId { get; set; }

        public virtual string CardGroupName { get; set; }

        public virtual Guid CounteragentId { get; set; }

        public virtual string CounteragentName { get; set; }

        public virtual Guid ServiceId { get; set; }

        public virtual string ServiceName { get; set; }

        public virtual decimal TotalValue { get; set; }

        public virtual bool IsCardDeleted { get; set; }
    }
}
