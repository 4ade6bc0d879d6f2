/*
 * Adds a revision number and a change hash to an entity. On the main server, after the base save
 * checks pass, each save stamps the current thread's EntitiesUpdateContext revision and resets the
 * hash to 0.
 */
using System;
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO.DB
{
    [Serializable]
    public abstract class BaseRevisionEntity : BaseUpdatableEntity, IRevisionEntity
    {
        protected long revision;

        public virtual long Revision
        {
            get { return revision; }
            set { revision = value; }
        }

        public virtual int LastModifiedHash { get; set; }

        public override void OnSave()
        {
            base.OnSave();

            if (EntitiesManager.ServerType == ServerType.MainServer)
            {
                Revision = EntitiesUpdateContext.Instance.Revision;
                LastModifiedHash = 0;
            }
        }
    }
}
