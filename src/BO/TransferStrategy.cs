/*
 * Moves an amount from one participant's account to another's. Each Execute overload validates
 * both participants and requires any card among them to be Active. It picks each side's account
 * from the source or destination map that matches its kind, then passes the pair to the virtual
 * Transfer, which builds the transaction; subclasses override Transfer to change the amount. The
 * participants and account types are then written onto the returned transaction.
 */
using System;
using log4net;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
	/// <summary>
	/// Стратегия перевода бонусов с одного счета на другой
	/// </summary>
	public class TransferStrategy : Strategy
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (TransferStrategy));

		public static readonly string CODE = "TransferStrategy";

		public override ServiceRequestTransaction Execute(Organization source, Organization destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);

			Account sourceAccount, destinationAccount;
			// A failed account lookup is rewrapped with a general message that keeps the original
			// exception as the inner one; other exception types pass through unchanged.
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceOrganizations);
				destinationAccount = GetSuitableAccount(destination, DestinationOrganizations);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			// Transfer is virtual, so a subclass decides the amount here; BonusTransferStrategy
			// instead scales value before calling this overload.
			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			// Organizations are not checked for activity, only the card side.
			ValidateAccessorIsActive(destination);

			Account sourceAccount, destinationAccount;
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceOrganizations);
				destinationAccount = GetSuitableAccount(destination, DestinationAccessorGroups);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			ValidateAccessorIsActive(source);

			Account sourceAccount, destinationAccount;
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceAccessorGroups);
				destinationAccount = GetSuitableAccount(destination, DestinationOrganizations);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value)
		{
			ValidateNotNullNotDeleted(source, destination);
			// Both cards must be Active, and the source is checked first.
			ValidateAccessorIsActive(source);
			ValidateAccessorIsActive(destination);

			Account sourceAccount, destinationAccount;
			try
			{
				sourceAccount = GetSuitableAccount(source, SourceAccessorGroups);
				destinationAccount = GetSuitableAccount(destination, DestinationAccessorGroups);
			}
			catch (BusinessProcessException e)
			{
				throw new BusinessProcessException("Transfer account not found.", "Не найден счет для передачи данных.", e);
			}

			ServiceRequestTransaction transaction = Transfer(sourceAccount, destinationAccount, value);
			FillTransactionParticipants(source, destination, transaction);
			return transaction;
		}

		public override void Abort(Accountable source, Accountable destination, ServiceRequestTransaction transaction)
		{
			// Only a null transaction is refused; otherwise the rollback is just logged, and no
			// account or balance is touched here.
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
			log.DebugFormat("Rollback transfer {2} from {0} to {1}.", source, destination, transaction);
		}

		protected virtual ServiceRequestTransaction Transfer(Account source, Account destination, decimal value)
		{
			// Accounts are validated again, so a null account, or a deleted one outside Offline
			// requests, fails here too; the transaction carries the value exactly as given.
			ValidateNotNullNotDeleted(source, destination);
			return new ServiceRequestTransaction(value, this, source, destination);
		}

		public override string GetCode()
		{
			return CODE;
		}

		/// <summary>
		/// Marks transfers as financial, unlike the base default.
		/// </summary>
		public override bool IsFinancial
		{
			get { return true; }
		}
	}
}
