/*
 * Represents a named group that owns one accessor template. Group identity rests on Id alone.
 * Update copies the name and the template from another group of the same type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    ///  Группа допусков назначенных полям карты. 
    ///  В группу входит один экземпляр шаблона допуска.
    /// </summary>
    [Serializable]
    public class AccessorGroup : BaseRevisionEntity
    {
        private string name;
        private Accessor template;

        public AccessorGroup()
        {
            // The template is created inactive, with an empty name, and linked back to this group,
            // so Template is set as soon as the default constructor finishes.
            template = new Accessor("", ActivityStatus.Inactive, DateTime.Now, this, null);
        }

        public AccessorGroup(string name, Accessor template)
        {
            this.name = name;
            // The template is stored as given, so a group built this way can hold a null template.
            this.template = template;
        }

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public virtual Accessor Template
        {
            get { return template; }
            set { template = value; }
        }

        public virtual Accessor GetActiveTemplate()
        {
            // Returns null when the template is null or marked deleted, so callers must check the
            // result before using it.
            return GetNotDeletedEntity(template);
        }

        #region Overrides of Object

        public override int GetHashCode()
        {
            // Equality and hashing use only Id, so two instances with the same Id count as equal
            // even if their names differ.
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var targetAccessorGroup = obj as AccessorGroup;

            return targetAccessorGroup != null && Id.Equals(targetAccessorGroup.Id);
        }

        #endregion

        #region Implementation of IUpdatable

        public override void Update(IUpdatable accessorTemplate)
        {
            base.Update(accessorTemplate);
            // This local variable hides the template field, which is why the field is reached
            // through this.template below.
            var template = ValidateClass<AccessorGroup>(accessorTemplate);

            name = template.name;
            this.template = EntitiesManager.GetUpdatedEntityWithRemove(this.template, template.template);
        }

        #endregion

        #region Overrides of Object

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public override string ToString()
        {
            // A null name prints as an empty string.
            return Name ?? "";
        }

        #endregion
    }
}
