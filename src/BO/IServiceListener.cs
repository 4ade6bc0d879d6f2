/*
 * Callbacks fired around service execution: before a service executes or aborts, before a strategy
 * executes, and as transactions are created or about to be aborted.
 */
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.BO
{
	public interface IServiceListener
	{
		void FireBeforeServiceExecuted(ServiceEvent serviceEvent);

		void FireBeforeServiceAborted(ServiceEvent serviceEvent);

		void FireBeforeStrategyExecuted(ServiceStrategyEvent strategyEvent);

		void FireTransactionCreated(ServiceTransactionEvent transactionEvent);

		void FireBeforeTransactionAborted(ServiceTransactionEvent transactionEvent);
	}
}
