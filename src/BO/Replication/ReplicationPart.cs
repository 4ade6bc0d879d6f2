/*
 * One numbered portion of a replication revision for a server instance, holding a list of entity
 * ids.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.Replication {
    public sealed class ReplicationPart : ReplicationPartBase {
        public ReplicationPart() {}

        public ReplicationPart(Guid instanceId, long revision, long part, IList<Guid> items)
            : base(instanceId, revision) {
            Part = part;
            // Takes the given list as it is, so a null argument replaces the default empty list.
            Items = items;
        }

        private long part;

        public long Part {
            get { return part; }
            set { part = value; }
        }

        private IList<Guid> items = new List<Guid>();

        public IList<Guid> Items {
            get { return items; }
            set { items = value; }
        }
    }
}
