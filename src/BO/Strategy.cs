/*
 * Base for an action that a service performs between a source and a destination, each either an
 * organization or a card. Four maps, keyed by organization or by card group, do two jobs. Key
 * membership decides whether a participant is acceptable, and the mapped AccountType picks which
 * of its active accounts the action uses. The general Execute dispatches on the participants'
 * runtime types to one of four abstract overloads, which subclasses implement with the validation
 * and transaction helpers here. Update merges a template's settings into the existing maps and
 * related entities.
 */
using System;
using System.Collections.Generic;
using log4net;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Действие, выполняемое услугой между источником и получателем
    /// </summary>
    public abstract class Strategy : BaseUpdatableEntity
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (Strategy));

        /// <summary>
        /// Each map starts empty, so the plain acceptability checks reject every participant until
        /// entries are added.
        /// </summary>
        private IDictionary<Organization, AccountType> sourceOrganizations = new Dictionary<Organization, AccountType>();
        private IDictionary<Organization, AccountType> destinationOrganizations = new Dictionary<Organization, AccountType>();
        private IDictionary<AccessorGroup, AccountType> sourceAccessorGroups = new Dictionary<AccessorGroup, AccountType>();
        private IDictionary<AccessorGroup, AccountType> destinationAccessorGroups = new Dictionary<AccessorGroup, AccountType>();
        /// <summary>
        /// Template used for the action's response; Update replaces it through
        /// EntitiesManager.GetUpdatedEntityWithRemove.
        /// </summary>
        private CustomResponseTemplate response;
        private StrategyType strategyType;
        private bool isSystem;

        /// <summary>
        /// Организации-источники и тип счета, с которым работает действие
        /// </summary>
        public virtual IDictionary<Organization, AccountType> SourceOrganizations
        {
            get { return sourceOrganizations; }
            set { sourceOrganizations = value; }
        }

        /// <summary>
        /// Организации-получатели и тип счета, с которым работает действие
        /// </summary>
        public virtual IDictionary<Organization, AccountType> DestinationOrganizations
        {
            get { return destinationOrganizations; }
            set { destinationOrganizations = value; }
        }

        /// <summary>
        /// Группы карт-источников и тип счета, с которым работает действие
        /// </summary>
        public virtual IDictionary<AccessorGroup, AccountType> SourceAccessorGroups
        {
            get { return sourceAccessorGroups; }
            set { sourceAccessorGroups = value; }
        }

        /// <summary>
        /// Группы карт-получателей и тип счета, с которым работает действие
        /// </summary>
        public virtual IDictionary<AccessorGroup, AccountType> DestinationAccessorGroups
        {
            get { return destinationAccessorGroups; }
            set { destinationAccessorGroups = value; }
        }

        /// <summary>
        /// Шаблон ответа действия
        /// </summary>
        public virtual CustomResponseTemplate Response
        {
            get { return response; }
            set { response = value; }
        }

        public virtual StrategyType StrategyType
        {
            get { return strategyType; }
            set { strategyType = value; }
        }

        /// <summary>
        /// Действие создано системой и не может быть удалено из услуги
        /// </summary>
        public virtual bool IsSystem
        {
            get { return isSystem; }
            set { isSystem = value; }
        }

        /// <summary>
        /// TransferStrategy overrides this to true; status-changing strategies keep false.
        /// </summary>
        public virtual bool IsFinancial
        {
            get { return false; }
        }

        /// <summary>
        /// Every strategy is abortable by default; a subclass must override this to refuse an
        /// abort.
        /// </summary>
        public virtual bool IsAbortable
        {
            get { return true; }
        }

        public abstract string GetCode();

        /// <summary>
        /// Each overload handles one participant pair; the general Execute below picks among them.
        /// </summary>
        public abstract ServiceRequestTransaction Execute(Organization source, Organization destination, decimal value);

        public abstract ServiceRequestTransaction Execute(Organization source, Accessor destination, decimal value);

        public abstract ServiceRequestTransaction Execute(Accessor source, Organization destination, decimal value);

        public abstract ServiceRequestTransaction Execute(Accessor source, Accessor destination, decimal value);

        /// <summary>
        /// Receives the transaction returned by Execute; ChangeActivityStatusStrategy reads the
        /// card back from its SourceParticipant.
        /// </summary>
        public abstract void Abort(Accountable source, Accountable destination, ServiceRequestTransaction transaction);

        /// <summary>
        /// Выполняет действие для фактических типов участников
        /// </summary>
        public virtual ServiceRequestTransaction Execute(Accountable source, Accountable destination, decimal value)
        {
            // Checks run in order and need both runtime types to match, so a null participant, or
            // one that is neither Organization nor Accessor, falls through to the error below.
            // Example: a card paying an organization takes the third branch.
            if (source is Organization && destination is Organization)
            {
                return Execute((Organization) source, (Organization) destination, value);
            }
            if (source is Organization && destination is Accessor)
            {
                return Execute((Organization) source, (Accessor) destination, value);
            }
            if (source is Accessor && destination is Organization)
            {
                return Execute((Accessor) source, (Organization) destination, value);
            }
            if (source is Accessor && destination is Accessor)
            {
                return Execute((Accessor) source, (Accessor) destination, value);
            }
            // Logged before throwing, so the strategy code appears together with the rejected
            // participants.
            log.ErrorFormat("Unsupported participants {0} and {1} for strategy {2}", source, destination, GetCode());
            throw new BusinessProcessException(
                String.Format("Unsupported participants {0} and {1}.", source, destination),
                "Действие не может быть выполнено для указанных участников.");
        }

        public virtual bool IsAcceptableSource(Accountable accountable)
        {
            // A card is checked against card groups through the virtual overload, so subclass
            // overrides apply. Anything else is cast to Organization, and a participant that is
            // neither yields null and is rejected.
            var accessor = accountable as Accessor;
            return accessor != null
                ? IsAcceptableSource(accessor)
                : IsAcceptable(accountable as Organization, sourceOrganizations);
        }

        public virtual bool IsAcceptableDestination(Accountable accountable)
        {
            // Same split as IsAcceptableSource, using the destination maps.
            var accessor = accountable as Accessor;
            return accessor != null
                ? IsAcceptableDestination(accessor)
                : IsAcceptable(accountable as Organization, destinationOrganizations);
        }

        /// <summary>
        /// Plain check, where an empty group map rejects every card, unless a subclass overrides
        /// it, as ChangeActivityStatusStrategy does with the empty-filter variant.
        /// </summary>
        public virtual bool IsAcceptableSource(Accessor accessor)
        {
            return IsAcceptable(accessor, sourceAccessorGroups);
        }

        public virtual bool IsAcceptableDestination(Accessor accessor)
        {
            return IsAcceptable(accessor, destinationAccessorGroups);
        }

        /// <summary>
        /// Пустой список групп карт-источников допускает любую карту
        /// </summary>
        public virtual bool IsAcceptableSourceWithEmptyFilterSupport(Accessor accessor)
        {
            // A null or empty group map accepts any non-null card, even one with no group; a
            // non-empty map requires the card's group to be a key. Example: with no source groups
            // set, every card passes here but fails IsAcceptableSource.
            return accessor != null && (sourceAccessorGroups == null || sourceAccessorGroups.Count == 0 || IsAcceptable(accessor, sourceAccessorGroups));
        }

        /// <summary>
        /// Пустой список групп карт-получателей допускает любую карту
        /// </summary>
        public virtual bool IsAcceptableDestinationWithEmptyFilterSupport(Accessor accessor)
        {
            return accessor != null && (destinationAccessorGroups == null || destinationAccessorGroups.Count == 0 || IsAcceptable(accessor, destinationAccessorGroups));
        }

        private static bool IsAcceptable(Organization organization, IDictionary<Organization, AccountType> map)
        {
            return organization != null && map != null && map.ContainsKey(organization);
        }

        private static bool IsAcceptable(Accessor accessor, IDictionary<AccessorGroup, AccountType> map)
        {
            // A card without a group is never acceptable through a map, since only groups are
            // keys.
            return accessor != null && accessor.Group != null && map != null && map.ContainsKey(accessor.Group);
        }

        /// <summary>
        /// Активный счет организации с типом, заданным для нее в map
        /// </summary>
        /// <exception cref="BusinessProcessException">Организации нет в map или у нее нет такого счета.</exception>
        protected virtual Account GetSuitableAccount(Organization organization, IDictionary<Organization, AccountType> map)
        {
            AccountType type;
            // Lookup fails for a null organization, a null map, a missing key or a key mapped to
            // null. The Russian message shows the participant's displayable name, or nothing when
            // the organization is null.
            if (organization == null || map == null || !map.TryGetValue(organization, out type) || type == null)
            {
                throw new BusinessProcessException(
                    String.Format("Account type for {0} not found.", organization),
                    String.Format("Для участника {0} не задан тип счета.", organization == null ? null : organization.DisplayableName));
            }
            // The map only chooses the account type; the account itself comes from the
            // organization.
            return organization.GetActiveAccount(type);
        }

        /// <summary>
        /// Активный счет карты с типом, заданным в map для ее группы
        /// </summary>
        /// <exception cref="BusinessProcessException">Группы карты нет в map или у карты нет такого счета.</exception>
        protected virtual Account GetSuitableAccount(Accessor accessor, IDictionary<AccessorGroup, AccountType> map)
        {
            AccountType type;
            // Same rules as for organizations, keyed by the card's group, so a card with no group
            // always throws.
            if (accessor == null || accessor.Group == null || map == null || !map.TryGetValue(accessor.Group, out type) || type == null)
            {
                throw new BusinessProcessException(
                    String.Format("Account type for {0} not found.", accessor),
                    String.Format("Для участника {0} не задан тип счета.", accessor == null ? null : accessor.DisplayableName));
            }
            return accessor.GetActiveAccount(type);
        }

        protected virtual void ValidateNotNullNotDeleted(IEntity source, IEntity destination)
        {
            // Both arguments are required; a null throws ArgumentNullException naming which one,
            // before the deleted check runs.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            // Deleted participants are allowed only when the request is Offline; in any other
            // request type, either side being deleted throws. When both are deleted, the message
            // names the source.
            if (ServiceRequestContext.Instance.ServiceRequestType != ServiceRequestType.Offline && (source.IsDeleted || destination.IsDeleted))
            {
                var deleted = source.IsDeleted ? source : destination;
                throw new BusinessProcessException(
                    String.Format("{0} is deleted.", deleted),
                    String.Format("Участник {0} удален. Невозможно выполнить действие.", deleted));
            }
        }

        protected virtual void ValidateAccessorIsActive(Accessor accessor)
        {
            // Only Active passes; Inactive and Deactivated cards both throw.
            if (accessor.Activity != ActivityStatus.Active)
            {
                throw new BusinessProcessException(
                    String.Format("Accessor {0} is not active.", accessor),
                    String.Format("{0} не активна.", accessor.DisplayableName));
            }
        }

        /// <summary>
        /// Заполняет участников транзакции и типы их счетов
        /// </summary>
        protected virtual void FillTransactionParticipants(Accountable source, Accountable destination, ServiceRequestTransaction transaction)
        {
            if (transaction == null)
            {
                return;
            }
            transaction.SourceParticipant = source;
            transaction.DestinationParticipant = destination;
            // Account types come from the transaction's own Source and Destination accounts, so a
            // transaction built without accounts, as status changes build them, gets null types.
            transaction.SourceAccountType = transaction.Source == null ? null : transaction.Source.AccountType;
            transaction.DestinationAccountType = transaction.Destination == null ? null : transaction.Destination.AccountType;
        }

        public override void Update(IUpdatable template)
        {
            base.Update(template);
            // The template must be a Strategy. The maps stay the same dictionary instances and are
            // updated in place by EntitiesManager, response is updated or removed through
            // EntitiesManager, and strategyType becomes the saved entity.
            var strategy = ValidateClass<Strategy>(template);
            isSystem = strategy.isSystem;
            sourceOrganizations = UpdateMap(sourceOrganizations, strategy.sourceOrganizations);
            destinationOrganizations = UpdateMap(destinationOrganizations, strategy.destinationOrganizations);
            sourceAccessorGroups = UpdateMap(sourceAccessorGroups, strategy.sourceAccessorGroups);
            destinationAccessorGroups = UpdateMap(destinationAccessorGroups, strategy.destinationAccessorGroups);
            response = EntitiesManager.GetUpdatedEntityWithRemove(response, strategy.response);
            strategyType = EntitiesManager.GetSavedEntity(strategy.strategyType);
        }

        private IDictionary<TKey, AccountType> UpdateMap<TKey>(IDictionary<TKey, AccountType> map, IDictionary<TKey, AccountType> templateMap)
            where TKey : class, IUpdatable
        {
            // A null map gets a fresh dictionary first, so EntitiesManager always updates a real
            // instance, which is returned and stored back.
            if (map == null)
            {
                map = new Dictionary<TKey, AccountType>();
            }
            EntitiesManager.UpdateEntitiesDictionary(map, templateMap);
            return map;
        }

        public override string ToString()
        {
            // Log messages that format a strategy therefore show its code.
            return GetCode();
        }
    }
}
