/*
 * Persisted record of a notable occurrence: its type code, when it happened, optional card,
 * organization and server instance ids, and a comment.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO.Events {
    public class Event : BaseEntity {
        private string eventTypeCode;
        private DateTime date;

        public Event() {
        }

        /// <summary>
        /// Keeps only the type's code, which EventType.GetByCode can map back, and stamps the local
        /// time. A null type throws ArgumentNullException.
        /// </summary>
        public Event(EventType type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            eventTypeCode = type.Code;
            date = DateTime.Now;
        }

        public virtual string EventTypeCode {
            get { return eventTypeCode; }
            set { eventTypeCode = value; }
        }

        public virtual DateTime Date {
            get { return date; }
            set { date = value; }
        }

        public virtual Guid? Card { get; set; }

        public virtual Guid? Organization { get; set; }

        public virtual Guid? InstanceId { get; set; }

        public virtual string Comment { get; set; }
    }
}
