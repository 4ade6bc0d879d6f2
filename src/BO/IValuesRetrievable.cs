/*
 * Exposes an object's values as a string-to-string dictionary, optionally using a format string.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    public interface IValuesRetrievable
    {
		IDictionary<string, string> GetValuesDictionary();
		IDictionary<string, string> GetValuesDictionary(string format);
    }
}
