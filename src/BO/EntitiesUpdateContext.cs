/*
 * Hands out increasing revision numbers to transactions. Each issued number stays recorded as
 * unsaved until its transaction is released, and the lowest pending number can be queried. A
 * per-thread instance holds the update mode and that thread's current revision, while the counter
 * and the pending table are shared by all threads. Init must run once first. Until then, issuing
 * and releasing do nothing, and queries throw. Import mode suspends revision issuing.
 */
using System;
using System.Linq;
using System.Threading;
using NHibernate;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Исполняющийся контекст для работы с сущностями (не будет работать с асинхронными свойствами, такими как Task, Factory).
    /// </summary>
    public class EntitiesUpdateContext
    {
        private static bool initialized;

        /// <summary>
        /// Because this field is thread-static, the update mode and Revision are per thread, while
        /// the static counter and table below are shared.
        /// </summary>
        [ThreadStatic]
        private static EntitiesUpdateContext instance;

        private EntitiesUpdateType entitiesUpdateType;

        private static long currentRevision;

        private EntitiesUpdateContext()
        {
            entitiesUpdateType = EntitiesUpdateType.Simple;
        }

        // ReSharper disable once UnusedMember.Global
        public static void Init(long revision)
        {
            if (initialized)
            {
                // Init may run only once per process.
                throw new BusinessProcessException("Context is already initialized");
            }
            initialized = true;
            // The first revision issued is one above the stored one. For example, Init(100) makes
            // the first transaction get 101.
            currentRevision = revision + 1L;
        }

        /// <summary>
        /// При получении базы из резерва revisionа апдейтятся и сохраняются, как при импорте
        /// </summary>
        public void BeginImport()
        {
            Clear();
            // Clear only resets the mode to Simple, which is then overwritten here.
            entitiesUpdateType = EntitiesUpdateType.EntitiesImport;
        }

        //SCD-5454: при выполнении смен, чтобы изменения не помечались как imported, но не затирали ревизию
        public void BeginOfflineProcessing()
        {
            Clear();
            entitiesUpdateType = EntitiesUpdateType.OfflineProcessing;
        }

        public virtual EntitiesUpdateType EntitiesUpdateType
        {
            get { return entitiesUpdateType; }
        }

        public void Clear()
        {
            entitiesUpdateType = EntitiesUpdateType.Simple;
        }

        /// <summary>Ревизия обновляемых в данный момент сущностей.</summary>
        public virtual long Revision { get; protected set; }

        /// <summary>Минимальная ревизия среди еще не сохраненных транзакций.</summary>
        public long GetMinUnsavedRevision()
        {
            ValidateInitialized();
            var lockTaken = false;
            try
            {
                revisionLock.Enter(ref lockTaken);
                // Takes the smaller of the lowest pending revision and this thread's Revision. For
                // example, with A pending at 101 and this thread at 102, the result is 101.
                return notSavedRevisions.Count > 0
                    ? Math.Min(notSavedRevisions.Values.Min(), Revision)
                    : Revision;
            }
            finally
            {
                if (lockTaken) revisionLock.Exit();
            }
        }

        public static void ValidateInitialized()
        {
            if (!initialized)
                throw new BusinessProcessException("Context is not initialized");
        }

        public static void InitNewRevision(ITransaction tx)
        {
            // During an import no revision is assigned or recorded, so this thread's Revision
            // keeps its previous value.
            if (!initialized || Instance.EntitiesUpdateType == EntitiesUpdateType.EntitiesImport) return;
            var lockTaken = false;
            try
            {
                revisionLock.Enter(ref lockTaken);
                // The thread takes the current value, the transaction is recorded as pending, and
                // the counter advances. Two transactions after Init(100) get 101 and 102.
                Instance.Revision = currentRevision;
                notSavedRevisions.Add(tx, currentRevision);
                currentRevision++;
            }
            finally
            {
                if (lockTaken) revisionLock.Exit();
            }
        }

        public static void ReleaseRevision(ITransaction tx)
        {
            if (!initialized || Instance.EntitiesUpdateType == EntitiesUpdateType.EntitiesImport) return;
            var lockTaken = false;
            try
            {
                revisionLock.Enter(ref lockTaken);
                // Removing the entry lets GetMinUnsavedRevision rise past this revision. Releasing
                // an unknown transaction has no effect.
                notSavedRevisions.Remove(tx);
            }
            finally
            {
                if (lockTaken) revisionLock.Exit();
            }
        }

        public static EntitiesUpdateContext Instance
        {
            // ReSharper disable once ConvertToNullCoalescingCompoundAssignment - MediumTrust
            get { return instance ?? (instance = new EntitiesUpdateContext()); }
        }

        /// <summary>
        /// SpinLock is a struct, so this field must stay non-readonly. With readonly, Enter and
        /// Exit would act on copies.
        /// </summary>
        private static SpinLock revisionLock = new SpinLock();
        /// <summary>
        /// Keyed by transaction, so adding the same transaction twice throws.
        /// </summary>
        private static readonly Dictionary<ITransaction, Int64> notSavedRevisions = new Dictionary<ITransaction, long>();
    }
}
