/*
 * Lets a set-only list of service listeners be assigned to an observable.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.BO
{
	public interface IServiceEventsObservable
	{
		IList<IServiceListener> Listeners
		{
			set;
		}
	}
}
