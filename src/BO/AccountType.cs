/*
 * Describes a kind of account by a name and an activity status, and keeps a template Account that
 * new accounts are filled from. Every constructor first runs the parameterless one, so a template
 * with an empty name exists before any other field is set. Setting Name also renames the template,
 * which keeps the two in step. Identity is the entity Id alone. Update copies name and activity
 * from another instance and merges its template through EntitiesManager.
 */
using Brarovo.Card.Domain.BO.DB;
using System;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Класс типа счета
    /// </summary>
    public class AccountType : BaseRevisionEntity
    {
        private string name;
        private Account template;
        private ActivityStatus activity = ActivityStatus.Inactive;

        /// <summary>
        /// Создание нового типа счета
        /// </summary>
        public AccountType()
        {
            // The name field is still null at this point, so the template starts with an empty
            // name.
            template = new Account(null, name ?? "");
        }

        /// <summary>
        /// Создание нового типа счета
        /// </summary>
        public AccountType(string name, ActivityStatus activity)
            : this()
        {
            Name = name;
            this.activity = activity;
        }

        /// <summary>
        /// Создание нового типа счета
        /// </summary>
        public AccountType(string name, ActivityStatus activity, Account template)
            : this()
        {
            // Assigning the field directly skips the Name setter, so the supplied template
            // replaces the one built by this() and keeps whatever name it already has.
            this.name = name;
            this.activity = activity;
            this.template = template;
        }

        /// <summary>
        /// Название типа
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set 
            {
                // A null name is stored as null, but the template receives an empty string
                // instead.
                name = value;
                template.Name = name ?? "";
            }
        }

        /// <summary>
        /// Активность типа счета
        /// </summary>
        public virtual ActivityStatus Activity
        {
            get { return activity; }
            set { activity = value; }
        }

        /// <summary>
        /// Шаблон для создания новых счетов
        /// </summary>
        public virtual Account Template
        {
            get { return template; }
            set { template = value; }
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Equality and the hash code both use only Id, so two instances with different names but
        /// the same Id compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var at = obj as AccountType;
            if (at == null)
                return false;
            return Id.Equals(at.Id);
        }

        public override string ToString()
        {
            return name ?? "";
        }

        public override void Update(IUpdatable typeTemplate)
        {
            base.Update(typeTemplate);
            var newType = ValidateClass<AccountType>(typeTemplate);
            name = newType.name;
            activity = newType.activity;
            // Name and activity are plain copies, while the template is passed to EntitiesManager
            // together with the incoming template.
            template = EntitiesManager.GetUpdatedEntityWithRemove(template, newType.template);
        }

        /// <summary>
        /// Заполняет данными "одноименный" счет из шаблона
        /// </summary>
        /// <param name="destination">Куда будут записаны данные</param>
        public virtual void FillFromTemplate(Account destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            // The template writes its data into destination, and nothing on this type changes.
            template.Fill(destination);
        }
    }
}
