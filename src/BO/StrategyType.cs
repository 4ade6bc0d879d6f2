/*
 * Persisted entity that holds only a name.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO
{
    public class StrategyType : BaseUpdatableEntity
    {
        #region Properties

        public virtual String Name { get; set; }

        #endregion Properties

        #region Persistable implementation
        /// <summary>
        /// Replaces the name with the template's after the base update.
        /// </summary>
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            StrategyType strategy = ValidateClass<StrategyType>(template);
            Name = strategy.Name;
        }

        #endregion Persistable implementation

    }
}
