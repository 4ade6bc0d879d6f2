/*
 * A service type with a name, an external id, a list of external mapping identifiers and a list of
 * mappings to groups, organizations and services. Update copies the template's name and external
 * id. It takes the template's externalMapping list itself, not a copy. It then brings the local
 * mappings in line with the template's through EntitiesManager.
 */
using System.Collections.Generic;

using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Доменное представление типа услуги.
  /// </summary>
  public class ServiceType : BaseRevisionEntity, IExternal
  {

    #region IExternal

    /// <summary>
    /// Внешний идентификатор
    /// </summary>
    public virtual string ExternalId { get; set; }

    /// <summary>
    /// Список идентификаторов исключений. 
    /// При добавлении любой услуги обменивающийся модуль записей с ними не создает записей.
    /// </summary>
    public virtual IList<string> ExternalMapping
    {
      get
      {
        return externalMapping;
      }
      set
      {
        externalMapping = value;
      }
    }

    #endregion

    public virtual string Name { get; set; }

    /// <summary>
    /// Starts as an empty list, but the setter accepts null. Update rebuilds the list when it is
    /// null.
    /// </summary>
    private IList<ServiceTypeMapping> mappings = new List<ServiceTypeMapping>();

    public virtual IList<ServiceTypeMapping> Mappings
    {
      get
      {
        return mappings;
      }
      set
      {
        mappings = value;
      }
    }

    public override void Update(IUpdatable template)
    {
      base.Update(template);
      var serviceType = this.ValidateClass(template);
      Name = serviceType.Name;
      // Assigns the template's list instance, so after this the two entities share one list.
      ExternalMapping = serviceType.externalMapping;
      ExternalId = serviceType.ExternalId;
      // Makes sure a list exists before EntitiesManager merges the template's mappings into it.
      if (mappings == null)
      {
        mappings = new List<ServiceTypeMapping>();
      }
      EntitiesManager.UpdateListWithRemoveFromDb(mappings, serviceType.mappings);
    }

    /// <summary>
    /// Declared after its uses. Field initializers still run before any constructor body, so
    /// ExternalMapping starts as an empty list.
    /// </summary>
    private IList<string> externalMapping = new List<string>();
  }
}
