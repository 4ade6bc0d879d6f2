using System;

namespace Brarovo.Card.Domain.Exceptions
{
    /// <summary>
    /// Нарушение бизнес-правила: сообщение для журнала и сообщение для пользователя
    /// </summary>
    public class BusinessProcessException : ApplicationException
    {
        /// <summary>
        /// With this constructor UserMessage stays null, so code that shows UserMessage must handle
        /// null.
        /// </summary>
        public BusinessProcessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is for the log, and userMessage is the text a user sees.
        /// </summary>
        public BusinessProcessException(string message, string userMessage)
            : base(message)
        {
            UserMessage = userMessage;
        }

        public BusinessProcessException(string message, string userMessage, Exception innerException)
            : base(message, innerException)
        {
            UserMessage = userMessage;
        }

        /// <summary>
        /// Сообщение для пользователя
        /// </summary>
        public virtual string UserMessage { get; protected set; }
    }
}
