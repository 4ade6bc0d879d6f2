/*
 * Holds the services registered for activation, deactivation and blocking. During Update it
 * replaces each of them with the entity EntitiesManager returns for the template's matching
 * service.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    [Serializable]
    public class SystemServicesRegister : BaseRevisionEntity
    {
        private Service systemActivationService;
        private Service systemDeactivationService;
        private Service systemBlockService;

        /// <summary>
        /// Служба активации.
        /// </summary>
        public virtual Service SystemActivationService
        {
            get { return systemActivationService; }
            set { systemActivationService = value; }
        }

        /// <summary>
        /// Служба деактивации.
        /// </summary>
        public virtual Service SystemDeactivationService
        {
            get { return systemDeactivationService; }
            set { systemDeactivationService = value; }
        }

        /// <summary>
        /// Служба блокировки.
        /// </summary>
        public virtual Service SystemBlockService
        {
            get { return systemBlockService; }
            set { systemBlockService = value; }
        }

        #region Overrides of BaseEntity

        public SystemServicesRegister()
        {

        }

        /// <summary>
        /// base.Update rejects a null template and copies its deletion state before the type check
        /// and field copy. The AccessorGroup update uses GetUpdatedEntityWithRemove, but this one
        /// calls GetUpdatedEntity for each service.
        /// </summary>
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            var systemServicesRegister = ValidateClass<SystemServicesRegister> (template);

            systemActivationService = EntitiesManager.GetUpdatedEntity(systemServicesRegister.systemActivationService);
            systemDeactivationService = EntitiesManager.GetUpdatedEntity(systemServicesRegister.systemDeactivationService);
            systemBlockService = EntitiesManager.GetUpdatedEntity(systemServicesRegister.systemBlockService);
        }

        #endregion
    }
}
