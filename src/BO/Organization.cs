/*
 * Represents an organization as an account holder known by a name and an id in an external
 * accounting system. Equality and hash code use only Id, so two instances with the same Id are
 * equal whatever their names. Update runs the base class update first and then copies the name and
 * external id from the template. AddAccount(AccountType) builds an account from the type's
 * template and hands it to the overload that takes an Account.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using log4net;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Организация.
    /// </summary>
    public class Organization : Accountable, IExternal
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Organization));

        /// <summary>
        /// ID организаци во внешней системе учета
        /// </summary>
        private string externalId;

        /// <summary>
        /// Имя
        /// </summary>
        private string name;

        /// <summary>
        /// создает организацию
        /// </summary>
        public Organization()
        {
        }

        /// <summary>
        /// создает организацию
        /// </summary>
        /// <param name="name">имя</param>
        /// <param name="externalId">id организаци во внешней системе учета</param>
        public Organization(string name, string externalId)
            : this()
        {
            this.name = name;
            this.externalId = externalId;
        }

        /// <summary>
        /// Имя
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// ID организаци во внешней системе учета
        /// </summary>
        public virtual string ExternalId
        {
            get { return externalId; }
            set { externalId = value; }
        }

        public override string DisplayableName
        {
            get { return Name; }
        }


        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var organization = obj as Organization;

            if (organization == null)
            {
                return false;
            }

            return Id.Equals(organization.Id);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", name, externalId);
        }

        /// <summary>
        /// Rejects a null type, creates an account named after the type (an empty string when the
        /// type's name is null), lets the type fill it from its template, then adds it through the
        /// Account overload.
        /// </summary>
        public virtual void AddAccount(AccountType accountType)
        {
            if (accountType == null)
            {
                throw new ArgumentNullException("accountType");
            }

            log.DebugFormat("Attempt to add '{0}' to '{1}'.", accountType, this);

            var account = new Account(accountType, accountType.Name ?? "");
            accountType.FillFromTemplate(account);
            AddAccount(account);
        }

        public override void Update(IUpdatable template)
        {
            base.Update(template);
            var organizationTemplate = ValidateClass<Organization>(template);
            // When the template is this same object, copying its own fields back changes nothing,
            // so the assignment is skipped.
            if (!ReferenceEquals(this, organizationTemplate))
            {
                name = organizationTemplate.name;
                externalId = organizationTemplate.externalId;
            }
        }
    }
}
