using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
	/// <summary>
	/// Represents a BO with attached counters
	/// </summary>
	public interface ICountable<TCounter> where TCounter : AbstractCounter
	{
		/// <summary>
		/// Count only <code>CounterState.ACTIVE</code>
		/// </summary>
		IList<TCounter> GetActiveCounters();
	}
}
