/*
 * Wraps an NHibernate session factory: native and query-string updates, actions run inside a
 * transaction with or without the session, transacted calls that return a value, and the highest
 * revision stored for an entity type.
 */
using System;
using JetBrains.Annotations;
using NHibernate;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
	public interface ISessionManager
	{
		ISessionFactory SessionFactory { get; }

		int MaxBlockSize { get; set; }

		void ExecuteNativeUpdate(string query, params object[] parameters);

		void ExecuteUpdate(string queryString);

		void RunTransacted(Action action);

		void RunTransacted(Action<ISession> action);

		long GetMaxRevision<T>() where T : class, IEntity;

		TResult CallTransacted<TResult>(Func<ISession, TResult> action);
	}
}
