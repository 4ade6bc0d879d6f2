using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    public interface IValuesRetrievable
    {
		System.Collections.Generic.IDictionary<string, string> GetValuesDictionary();
		System.Collections.Generic.IDictionary<string, string> GetValuesDictionary(string format);
    }
}
