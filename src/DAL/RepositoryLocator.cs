/*
 * Hands out repositories from a factory that must be assigned before use; a missing repository
 * becomes a DataAccessException.
 */
using log4net;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.DAL
{
    public class RepositoryLocator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (RepositoryLocator));

        #region Access

        public virtual IRepositoryFactory RepositoryFactory { protected get; set; }

        #endregion

        #region Операции

        /// <summary>
        /// Возвращает репозиторий для объектов типа T
        /// </summary>
        public virtual IRepository<T> GetRepository<T>() where T : class, IEntity
        {
            var type = typeof (T);
            IRepository<T> resultRepository = RepositoryFactory.GetRepository<T>();
            // A null from the factory is logged as a warning and reported together with the
            // requested type, so callers never receive null.
            if (resultRepository == null)
            {
                log.WarnFormat("Repository for object type {0} not found. Exception will be thrown.", type);
                throw new DataAccessException("Can't find repository", "Не найден требуемый репозиторий.", typeof(T));                    
            }
            return resultRepository;
        }

        #endregion
    }
}
