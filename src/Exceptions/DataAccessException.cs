using System;

namespace Brarovo.Card.Domain.Exceptions
{
    /// <summary>
    /// Ошибка доступа к данным сущности
    /// </summary>
    public class DataAccessException : BusinessProcessException
    {
        public DataAccessException(string message, string userMessage)
            : base(message, userMessage)
        {
        }

        /// <summary>
        /// EntityType is set only by this constructor; the two-argument form leaves it null.
        /// </summary>
        public DataAccessException(string message, string userMessage, Type entityType)
            : base(message, userMessage)
        {
            EntityType = entityType;
        }

        /// <summary>
        /// Тип сущности, с которой произошла ошибка
        /// </summary>
        public virtual Type EntityType { get; protected set; }
    }
}
