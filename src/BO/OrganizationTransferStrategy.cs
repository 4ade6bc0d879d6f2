/*
 * Runs a transfer in which every card party is replaced by its owner's organization. Each overload
 * validates the parties and checks that each card is active. It then delegates to the
 * organization-to-organization Execute inherited from TransferStrategy, so the transfer always
 * happens between organizations.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Common;
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
    public class OrganizationTransferStrategy : TransferStrategy
    {
        public override ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(destination);
            // Only the card side is converted; the organization source is passed through
            // unchanged.
            return Execute(source, GetOrganization(destination), value);
        }

        public override ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(source);
            return Execute(GetOrganization(source), destination, value);
        }

        public override ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value)
        {
            ValidateNotNullNotDeleted(source, destination);
            ValidateAccessorIsActive(source);
            ValidateAccessorIsActive(destination);
            return Execute(GetOrganization(source), GetOrganization(destination), value);
        }

        /// <summary>
        /// Resolves owner and then organization through the active-entity lookups, so a deleted
        /// owner or organization counts as missing.
        /// </summary>
        protected static Organization GetOrganization([NotNull] Accessor accessor)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var owner = accessor.GetActiveOwner();
            if (owner == null)
            {
                // The message embeds the card through its ToString, which includes its external id
                // and activity.
                throw new BusinessProcessException(
                    String.Format("Owner of accessor's {0} is null", accessor),
                    String.Format("Владелец карты {0} не задан", accessor));
            }

            var organization = owner.GetActiveOrganization();
            if (organization == null)
            {
                throw new BusinessProcessException(
                    String.Format("Organization of accessor's {0} owner is null", accessor),
                    String.Format("Организация у владельца карты {0} не задана", accessor));
            }
            return organization;
        }

        public override String GetCode() { return "OrganizationTransferStrategy"; }
    }
}
