/*
 * Error codes for values falling below a minimum or above a maximum limit.
 */
using System.Xml.Serialization;

namespace Brarovo.Card.Domain.BO
{
    public enum ErrorCode
    {
		BELOW_MINIMUM_LIMIT,
		ABOVE_MAXIMUM_LIMIT
    }
}
