/*
 * Records business and server occurrences as Event entities. Each Fire method builds an event of
 * one EventType, fills its comment and its card, organization and instance ids, then passes it to
 * SaveEvent. SaveEvent stores it through EntitiesManager and only logs a warning when storing
 * fails. EntitiesManager must be set first, because most methods read its InstanceId outside that
 * try block.
 */
using System;
using Common.Logging;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Properties;

namespace Brarovo.Card.Domain.BO.Events {
    public class EventsProcessor{
        private static readonly ILog LOG = LogManager.GetLogger(typeof(EntitiesManager));


        public virtual EntitiesManager EntitiesManager { protected get; set; }

        /// <summary>
        /// Both arguments must be non-null here, unlike FireAuthorizationFailure, which tolerates
        /// missing ones through GetId.
        /// </summary>
        public virtual void FireAuthorizationSuccess(Organization organization, Accessor accessor) {
            var e = new Event(EventType.CARD_AUTHORIZATION) {
                Organization = organization.Id,
                Card = accessor.Id,
                Comment = Resources.CommentAuthorizationRequestSuccess,
                InstanceId = EntitiesManager.InstanceId
            };
            SaveEvent(e);
        }

        public virtual void FireAuthorizationFailure(Organization organization, Accessor accessor, string frontOrganizationId, string frontAccessorId) {
            var e = new Event(EventType.CARD_AUTHORIZATION) {
                Comment = string.Format(Resources.CommentAuthorizationRequestFailure, frontAccessorId, frontOrganizationId),
                InstanceId = EntitiesManager.InstanceId,
                Organization = GetId(organization),
                Card = GetId(accessor)
            };
            SaveEvent(e);
        }

        /// <summary>
        /// The max flag selects the maximum or minimum wording for the violated limit in the
        /// comment.
        /// </summary>
        public virtual void FireOutOfLimit(string service, Accountable source, Accountable destination, string counter, decimal newValue, decimal limit, bool max) {
            var e = new Event(EventType.LIMITS_VIOLATION) {
                Comment = string.Format(Resources.CommentOutOfLimit, service, source, destination, counter, newValue, max ? "максимальный" : "минимальный", limit),
                InstanceId = EntitiesManager.InstanceId
            };
            InitCounterAgents(source, destination, e);
            SaveEvent(e);
        }

        /// <summary>
        /// Card takes the first CardAccessor, checking destination then source. Organization takes
        /// the first Organization, checking source then destination. For example, an organization
        /// source and a card destination fill both ids.
        /// </summary>
        protected virtual void InitCounterAgents(Accountable source, Accountable destination, Event e) {
            e.Card = GetId<CardAccessor>(destination, source);
            e.Organization = GetId<Organization>(source, destination);
        }

        /// <summary>
        /// Takes the instance id as an argument instead of reading EntitiesManager.InstanceId.
        /// </summary>
        public virtual void FireConnectionError(Guid instanceId) {
            var e = new Event(EventType.CONNECTION_ERROR) {
                InstanceId = instanceId
            };
            SaveEvent(e);
        }

        public virtual void FireConnectionRecovered(Guid instanceId) {
            var e = new Event(EventType.CONNECTION_RECOVERY) {
                InstanceId = instanceId
            };
            SaveEvent(e);
        }

        public virtual void FireOfflineProcessingError(Guid? instanceId, Accountable source, Accountable destination, Guid requestId, decimal value) {
            var e = new Event(EventType.OFFLINE_PROCESSING_ERROR) {
                Comment = string.Format(Resources.CommentOfflineProcessingError, requestId, value),
                InstanceId = instanceId
            };
            InitCounterAgents(source, destination, e);
            SaveEvent(e);
        }

        public virtual void FireNomenclatureImportError() {
            var e = new Event(EventType.NOMENCLATURE_IMPORT_ERROR) {
                Comment = Resources.CommentNomenclatureImportError,
                InstanceId = EntitiesManager.InstanceId
            };
            SaveEvent(e);
        }

        protected virtual Guid? GetId(IEntity entity) {
            return entity == null ? (Guid?)null : entity.Id;
        }

        /// <summary>
        /// Null entries fail the is-test and are skipped. Null is returned when no entity is a T.
        /// </summary>
        protected virtual Guid? GetId<T>(params IEntity[] entities) {
            if (entities == null) return null;
            foreach (var entity in entities)
            {
                if (entity is T) return entity.Id;
            }
            return null;
        }

        /// <summary>
        /// Catches and logs every exception, so a failed write does not propagate to the Fire
        /// method's caller.
        /// </summary>
        protected virtual void SaveEvent(Event e) {
            try {
                EntitiesManager.SaveOrUpdate(e);
            } catch (Exception ex){
                LOG.Warn(string.Format("Cannot save event of type {0}", e.EventTypeCode), ex);
            }
        }
    }
}
