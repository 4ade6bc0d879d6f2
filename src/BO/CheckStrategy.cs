/*
 * Checks that an account exists on both sides of an operation without moving any value. Each
 * Execute overload validates that both parties are present and not deleted, and checks that any
 * accessor party is active. It then looks up a suitable account for each side from the strategy's
 * source and destination organizations or accessor groups. It returns a zero-amount transaction
 * between the two accounts, with participants filled in. The value argument is ignored, and
 * aborting is not supported.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Common;
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
    public class CheckStrategy : Strategy
    {
        /// <summary>
        /// Выполняет проверку и проверяет необходимые ограничения
        /// </summary>
        /// <param name="value">Сумма операции</param>
        /// <returns>Совершенная транзакция</returns>
        public override ServiceRequestTransaction Execute(Organization source, Organization destination, decimal value)
        {
            // Organizations are not checked for activity; only accessor parties are.
            ValidateNotNullNotDeleted(source, destination);
            Account sourceAccount;
            Account destinationAccount;
            try
            {
                // The source side is always resolved before the destination side, so a failure on
                // the source hides any problem on the destination.
                sourceAccount = GetSuitableAccount(source, SourceOrganizations);
                destinationAccount = GetSuitableAccount(destination, DestinationOrganizations);
            }
            catch (BusinessProcessException exc)
            {
                // Wraps any lookup failure in a single message, keeping the original exception as
                // the inner one.
                throw new BusinessProcessException("Checking account not found.", "Не найден счет для проверки.", exc);
            }
            var response = Check(sourceAccount, destinationAccount);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        /// <summary>
        /// The organization source is matched against SourceOrganizations and the card destination
        /// against DestinationAccessorGroups.
        /// </summary>
        public override ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(destination);
            Account sourceAccount;
            Account destinationAccount;
            try
            {
                sourceAccount = GetSuitableAccount(source, SourceOrganizations);
                destinationAccount = GetSuitableAccount(destination, DestinationAccessorGroups);
            }
            catch (BusinessProcessException exc)
            {
                throw new BusinessProcessException("Checking account not found.", "Не найден счет для проверки.", exc);
            }
            var response = Check(sourceAccount, destinationAccount);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        /// <summary>
        /// The card source is matched against SourceAccessorGroups and the organization destination
        /// against DestinationOrganizations.
        /// </summary>
        public override ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(source);
            Account sourceAccount;
            Account destinationAccount;
            try
            {
                sourceAccount = GetSuitableAccount(source, SourceAccessorGroups);
                destinationAccount = GetSuitableAccount(destination, DestinationOrganizations);
            }
            catch (BusinessProcessException exc)
            {
                throw new BusinessProcessException("Checking account not found.", "Не найден счет для проверки.", exc);
            }
            var response = Check(sourceAccount, destinationAccount);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        /// <summary>
        /// Both cards must be active before any account lookup is made.
        /// </summary>
        public override ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(source);
            ValidateAccessorIsActive(destination);
            Account sourceAccount;
            Account destinationAccount;
            try
            {
                sourceAccount = GetSuitableAccount(source, SourceAccessorGroups);
                destinationAccount = GetSuitableAccount(destination, DestinationAccessorGroups);
            }
            catch (BusinessProcessException exc)
            {
                throw new BusinessProcessException("Checking account not found.", "Не найден счет для проверки.", exc);
            }
            var response = Check(sourceAccount, destinationAccount);
            FillTransactionParticipants(source, destination, response);
            return response;
        }

        /// <summary>
        /// Matches IsAbortable being false: any attempt to abort throws.
        /// </summary>
        public override void Abort(Accountable source, Accountable destination, ServiceRequestTransaction transaction)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws ArgumentNullException if either account lookup produced null; otherwise it builds
        /// a zero-amount transaction.
        /// </summary>
        protected virtual ServiceRequestTransaction Check(Account source, Account destination)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            return new ServiceRequestTransaction(0.0M, this, source, destination);
        }

        public override String GetCode()
        {
            return "CheckStrategy";
        }

        public override Boolean IsAbortable
        {
            get { return false; }
        }
    }
}
