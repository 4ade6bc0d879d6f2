/*
 * Attaches one shared IServiceListener list to service-event observables and calls each entity's
 * own hooks: OnLoad after NHibernate loads an entity, and OnSave before a save. Every observable
 * receives the same list instance given to the constructor.
 */
using System.Collections.Generic;
using NHibernate.Event;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Обработчики сущностей: OnLoad после загрузки, OnSave перед сохранением через репозиторий,
    /// слушатели счетчиков для услуг и запросов
    /// </summary>
    public class EntityHooks : IPostLoadEventListener
    {
        private readonly IList<IServiceListener> listeners;

        public EntityHooks(IList<IServiceListener> listeners)
        {
            this.listeners = listeners;
        }

        public virtual void OnPostLoad(PostLoadEvent @event)
        {
            var entity = @event.Entity as IEntity;
            if (entity != null)
            {
                entity.OnLoad();
            }
            // Listeners are set on any loaded object that is observable, even when it is not an
            // IEntity.
            SetListeners(@event.Entity);
        }

        public virtual void BeforeSave(IEntity entity)
        {
            // Listeners are set before OnSave, so anything OnSave triggers already sees them.
            SetListeners(entity);
            entity.OnSave();
        }

        protected virtual void SetListeners(object entity)
        {
            var observable = entity as IServiceEventsObservable;
            if (observable != null)
            {
                // The list is assigned by reference, so later changes to it reach every
                // observable.
                observable.Listeners = listeners;
            }
        }
    }
}
