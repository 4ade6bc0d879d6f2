/*
 * Exception type for failures while working with the database; it derives from
 * ApplicationException and offers the standard constructor set.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Исключение, возникающее в случае проблем при работе с БД
    /// </summary>
    public class DataAccessManagingException : ApplicationException
    {
        public DataAccessManagingException()
        {
        }

        public DataAccessManagingException(string message)
            : base(message)
        {
        }

        public DataAccessManagingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This constructor rebuilds an instance from serialized data.
        /// </summary>
        protected DataAccessManagingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
