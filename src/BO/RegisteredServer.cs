/*
 * Persisted record of a registered server instance. It holds the instance name, registration time,
 * status, ban reason, and the times of its last connection, entity replication and exports.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO {
    public class RegisteredServer : BaseEntity {
        protected RegisteredServer() {}

        public RegisteredServer(Guid id, string instanceName, DateTime whenRegistered, ServerInstanceStatus status) : base(id) {
            this.instanceName = instanceName;
            this.whenRegistered = whenRegistered;
            this.status = status;
        }

        private string instanceName;

        public virtual string InstanceName {
            get { return instanceName; }
            set { instanceName = value; }
        }

        private DateTime whenRegistered;

        public virtual DateTime WhenRegistered {
            get { return whenRegistered; }
            // Set only at construction or by subclasses, so the registration time is fixed for
            // other callers.
            protected set { whenRegistered = value; }
        }

        public virtual string Version { get; set; }

        public virtual long ImportedRevision { get; set; }

        public virtual DateTime? WhenLastConnected { get; set; }

        public virtual bool ConnectionErrorEventCreated { get; set; }

        public virtual DateTime? WhenLastEntitiesReplicated { get; set; }

        public virtual DateTime? WhenLastRequestsExported { get; set; }

        public virtual DateTime? WhenLastEventsExported { get; set; }

        private ServerInstanceStatus status;

        public virtual ServerInstanceStatus Status {
            get { return status; }
            set { status = value; }
        }

        public virtual string BanReason { get; set; }

        /// <summary>
        /// Shows the instance name, which may be null.
        /// </summary>
        public override string ToString()
        {
 	        return instanceName;
        }
    }
}
