using System.Collections.Generic;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO.DB.Validators
{
    /// <summary>
    /// Базовый валидатор, проверяющий определённый тип сущности (generic-тип)
    /// </summary>
    /// <typeparam name="T">Тип проверяемой сущности</typeparam>
    public abstract class TypeBasedAbstractValidator<T> : IValidator where T : class, IEntity
    {
        #region Implementation of IValidator
                
        /// <summary>
        /// Assumes CanValidate returned true; the direct cast throws InvalidCastException for other
        /// entity types.
        /// </summary>
        public virtual IList<string> Validate(IEntity entity)
        {
            return ValidateSpecific((T)entity);
        }

        /// <summary>
        /// True for T and its subclasses, false for null.
        /// </summary>
        public virtual bool CanValidate(IEntity entity)
        {
            if (entity is T)
                return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Специфическая для данного валидатора проверка
        /// </summary>
        /// <param name="entity">Проверяемая сущность</param>
        /// <returns>Список предупреждений о нарушениях, который может принимать значение null, если все проверки прошли успешно</returns>
        protected abstract IList<string> ValidateSpecific(T entity);

        /// <summary>
        /// Set by whoever creates the validator; only subclasses can read them.
        /// </summary>
        public virtual EntitiesManager EntitiesManager { protected get; set; }
        public virtual IRepositoryFactory Repositories { protected get; set; }
    }
}
