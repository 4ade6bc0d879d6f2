using System.Reflection;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Репозиторий, каждый вызов которого вне идущей транзакции выполняется в своей транзакции (и сессии),
    /// а внутри нее присоединяется к ней
    /// </summary>
    public class TransactedRepository : DispatchProxy
    {
        private object repository;
        private SessionManager sessionManager;

        public static TRepository Create<TRepository>(TRepository repository, SessionManager sessionManager) where TRepository : class
        {
            var proxy = DispatchProxy.Create<TRepository, TransactedRepository>();
            var transacted = (TransactedRepository) (object) proxy;
            transacted.repository = repository;
            transacted.sessionManager = sessionManager;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            return sessionManager.CallTransacted(session => targetMethod.Invoke(repository, BindingFlags.DoNotWrapExceptions, null, args, null));
        }
    }
}
