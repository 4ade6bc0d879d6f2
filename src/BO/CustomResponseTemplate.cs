/*
 * Holds a response template: an enabled flag plus a list of items that keeps deleted entries,
 * which GetActiveItems filters out. Update copies the flag and reconciles the item list with the
 * template's list through EntitiesManager, creating the list first when it is null. Equality and
 * hash code use only id.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
	public class CustomResponseTemplate : BaseUpdatableEntity
	{
		private bool enable;

		private IList<CustomResponseTemplateItem> responseItems;

		public CustomResponseTemplate()
		{
		}

		public CustomResponseTemplate(bool enable) : this()
		{
			this.enable = enable;
		}

		/// <summary>
		/// Активные и удаленные пункты шаблона ответа
		/// </summary>
		public virtual IList<CustomResponseTemplateItem> ResponseItems
		{
			get { return responseItems; }
			set { responseItems = value; }
		}

		/// <summary>
		/// Шаблон включен для использования
		/// </summary>
		public virtual bool Enable
		{
			get { return enable; }
			set { enable = value; }
		}

		/// <summary>
		/// Активные пункты шаблона ответа
		/// </summary>
		public virtual ICollection<CustomResponseTemplateItem> GetActiveItems()
		{
			return GetNotDeletedEntities(responseItems);
		}

		/// <summary>
		/// Copies only the enabled flag; Update does the same itself and also syncs the items.
		/// </summary>
		protected virtual void UpdateProperties(CustomResponseTemplate template)
		{
			if (template == null)
			{
				throw new ArgumentNullException("template");
			}

			enable = template.enable;
		}

		public override void Update(IUpdatable template)
		{
			base.Update(template);
			CustomResponseTemplate typedTemplate = ValidateClass<CustomResponseTemplate>(template);

			enable = typedTemplate.enable;

			// Ensures EntitiesManager always receives a list to merge into.
			if (responseItems == null)
			{
				responseItems = new List<CustomResponseTemplateItem>();
			}
			EntitiesManager.UpdateListWithRemoveFromDb(responseItems, typedTemplate.responseItems);
		}

		#region Методы из System.Object

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		/// <summary>
		/// Two templates are equal when their ids match, whatever their flags or items.
		/// </summary>
		public override bool Equals(object obj)
		{
			CustomResponseTemplate template = obj as CustomResponseTemplate;
			if (template == null)
			{
				return false;
			}
			return id.Equals(template.id);
		}

		#endregion
	}
}
