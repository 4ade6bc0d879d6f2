using System.Collections.Generic;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Нарушение ограничения счетчика, найденное валидатором
    /// </summary>
    public class ValidatorException : BusinessProcessException
    {
        public ValidatorException(string message, string userMessage, ErrorCode errorCode)
            : base(message, userMessage)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The counter uses this code to look up its CustomMessages override. The setter is
        /// protected, so outside code cannot change it after construction.
        /// </summary>
        public virtual ErrorCode ErrorCode { get; protected set; }

        /// <summary>
        /// Сообщение счетчика для данного кода ошибки
        /// </summary>
        public virtual string CustomMessage { get; set; }

        /// <summary>
        /// Значения для подстановки в сообщение (NotificationUtil.FillMessage)
        /// </summary>
        public virtual IDictionary<string, string> CustomMessageParameters { get; set; }
    }
}
