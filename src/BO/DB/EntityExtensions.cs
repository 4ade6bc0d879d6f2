using System;

namespace Brarovo.Card.Domain.BO.DB
{
    public static class EntityExtensions
    {
        /// <summary>
        /// Проверяет, что шаблон того же типа, что и сущность, и приводит его к этому типу
        /// </summary>
        public static TType ValidateClass<TType>(this TType entity, object classInstance) where TType : IEntity
        {
            Type classType = typeof (TType);
            if (!classType.IsInstanceOfType(classInstance))
            {
                throw new ArgumentException("classInstance should be of type: " + classType);
            }

            return (TType) classInstance;
        }
    }
}
