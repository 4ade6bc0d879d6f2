/*
 * Replication part holding a long value per entity id. The Items property exposes the entities
 * field, which starts as an empty dictionary.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.Replication {
    /// <summary>
    /// Хранит ссылки на учетные сущности
    /// </summary>
    public sealed class ReplicationPermanentPart : ReplicationPartBase {
        public ReplicationPermanentPart() {}

        public ReplicationPermanentPart(Guid instanceId, long revision) : base(instanceId, revision) {}

        private IDictionary<Guid, long> entities = new Dictionary<Guid, long>();

        public IDictionary<Guid, long> Items {
            get { return entities; }
            set { entities = value; }
        }
    }
}
