using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Both queries measure the window in seconds, so a delay of 300 means a five-minute window of
    /// activity.
    /// </summary>
    public interface IRegisteredServerRepository : IRepository<RegisteredServer>
    {
        /// <summary>
        /// Returns servers that hasn't been active for a specified <paramref name="delayInSeconds" /> time.
        /// </summary>
        /// <param name="delayInSeconds">maximum delay of server activity</param>
        /// <returns>inactive servers</returns>
        IList<RegisteredServer> GetProblemServers(long delayInSeconds);

        /// <summary>
        /// Returns servers that hasn't ever been active for a specified <paramref name="delayInSeconds" /> time
        /// but become active during <paramref name="delayInSeconds" /> time.
        /// </summary>
        /// <param name="delayInSeconds">maximum delay of server activity</param>
        /// <returns>servers that hasn't been active but become active after</returns>
        IList<RegisteredServer> GetRecoveredServers(long delayInSeconds);
    }
}
