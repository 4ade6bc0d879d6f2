/*
 * Links a service type to an accessor group, an organization and a service. Update does not take
 * these three references straight from the template. It resolves each one through
 * EntitiesManager.GetSavedEntity.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Доменное представление маппинга типа услуги
  /// </summary>
  public class ServiceTypeMapping : BaseUpdatableEntity
  {

    public virtual AccessorGroup AccessorGroup { get; set; }
    public virtual Organization Organization { get; set; }
    public virtual Service Service { get; set; }

    public override void Update(IUpdatable template)
    {
      base.Update(template);
      var serviceTypeMapping = this.ValidateClass(template);
      AccessorGroup = EntitiesManager.GetSavedEntity(serviceTypeMapping.AccessorGroup);
      Organization = EntitiesManager.GetSavedEntity(serviceTypeMapping.Organization);
      Service = EntitiesManager.GetSavedEntity(serviceTypeMapping.Service);
    }

  }
}
