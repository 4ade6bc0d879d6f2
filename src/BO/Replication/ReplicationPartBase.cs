/*
 * Shared base for replication parts, carrying the server instance id and the revision number. The
 * constructors are protected, so only subclasses create it.
 */
using System;

namespace Brarovo.Card.Domain.BO.Replication {
    public abstract class ReplicationPartBase {
        protected ReplicationPartBase() {}

        protected ReplicationPartBase(Guid instanceId, long revision) {
            this.instanceId = instanceId;
            this.revision = revision;
        }

        private Guid instanceId;

        public virtual Guid InstanceId {
            get { return instanceId; }
            set { instanceId = value; }
        }

        private long revision;

        public virtual long Revision {
            get { return revision; }
            set { revision = value; }
        }
    }
}
