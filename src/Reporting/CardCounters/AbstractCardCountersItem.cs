/*
 * Holds the per-card columns shared by card counter report rows: identity and number, nullable
 * activation, deactivation, blocking and creation dates, the accessor group, activity status,
 * deleted flag and an optional client. Subclasses add the counter values.
 */
using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public abstract class AbstractCardCountersItem
    {
        public Guid Id { get; set; }

        public string ExternalId { get; set; }

        public string Number { get; set; }

        public DateTime? ActivationDate { get; set; }

        public DateTime? DeactivationDate { get; set; }

        public DateTime? WhenActivated { get; set; }

        public DateTime? WhenDeactivated { get; set; }

        public DateTime? WhenBlocked { get; set; }

        public DateTime? WhenUnBlocked { get; set; }

        public DateTime? WhenCreated { get; set; }

        public Guid AccessorGroupId { get; set; }

        public string AccessorGroupName { get; set; }

        public ActivityStatus Activity { get; set; }

        public bool IsCardDeleted { get; set; }

        public Guid? ClienId { get; set; }
        
        public string ClientName { get; set; }
    }
}
