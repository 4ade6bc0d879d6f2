/*
 * Copies a template's deletion state through MarkDeleted. It rejects a null or wrong-typed
 * template, and subclass Update overrides call it first.
 */
using System;

namespace Brarovo.Card.Domain.BO.DB
{
    [Serializable]
    public abstract class BaseUpdatableEntity : BaseEntity, IUpdatable
    {
        public virtual void Update(IUpdatable template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            var templ = ValidateClass<BaseUpdatableEntity>(template);
            MarkDeleted(templ.IsDeleted);
        }
    }
}
