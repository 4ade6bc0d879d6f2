/*
 * Persisted record of the running server's identity and state, held in virtual properties over
 * private fields and auto-properties.
 */
using System;

namespace Brarovo.Card.Domain.BO.DB
{
    /// <summary>
    /// Singleton-сущность, хранящая информацию о текущем экземпляре сервера
    /// </summary>
    public class ServerInstance : BaseEntity
    {
        private Guid instanceId;
        private string instanceName;
        private ServerInstanceStatus status;        

        /// <summary>
        /// Leaves every field at its default; only the public constructor sets id, name and status
        /// together.
        /// </summary>
        protected ServerInstance()
        {
        }

        public ServerInstance(
            Guid instanceId,
            string instanceName,
            ServerInstanceStatus status)
        {      
            this.instanceId = instanceId;
            this.instanceName = instanceName;
            this.status = status;
        }
        
        public virtual Guid InstanceId
        {
            get { return instanceId; }
            // After construction the id can be changed only from this class or a subclass, unlike
            // the other members, which are publicly settable.
            protected set { instanceId = value; }
        }

        public virtual string InstanceName
        {
            get { return instanceName; }
            set { instanceName = value; }
        }

        public virtual ServerInstanceStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public virtual string BanReason
        {
            get; set;
        }

        public virtual bool ReplicationDisabled
        {
            get; set;
        }        
    }
}
