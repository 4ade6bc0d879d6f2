using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Класс клиента, использующего для своих бизнес-процессов систему "Карточки"
    /// </summary>
    public class Client : BaseRevisionEntity
    {
        private LegalPosition legalPosition;
        private string name;
        private Organization organization;
        private IList<IntervalType> notificationPeriods = new List<IntervalType>();

        /// <summary>
        /// Создание нового клиента
        /// </summary>
        public Client()
        {
        }

        /// <summary>
        /// Создание нового клиента
        /// </summary>
        /// <param name="legalPosition">Тип клиента</param>
        /// <param name="name">Имя клиента</param>
        /// <param name="organization">Обслуживаемое предприятие</param>
        public Client(LegalPosition legalPosition, string name, Organization organization)
            : this()
        {
            this.legalPosition = legalPosition;
            this.name = name;
            this.organization = organization;
        }

        /// <summary>
        /// Тип клиента
        /// </summary>
        public virtual LegalPosition LegalPosition
        {
            get { return legalPosition; }
            set { legalPosition = value; }
        }

        /// <summary>
        /// Обслуживаемое предприятие
        /// </summary>
        public virtual Organization Organization
        {
            get { return organization; }
            set { organization = value; }
        }

        /// <summary>
        /// Имя клиента
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Email-адрес клиента
        /// </summary>
        public virtual string EMail { get; set; }

        /// <summary>
        /// Периоды уведомления о подходе к установленной норме счетчика.
        /// Можно указывать различные интервалы; оповещения будут разосланы, когда счетчик "измерит" каждый из них
        /// </summary>
        public virtual IList<IntervalType> NotificationPeriods
        {
            get { return notificationPeriods; }
            set { notificationPeriods = value; }
        }

        /// <summary>
        /// Внешний код клиента в системе внешнего учета
        /// </summary>
        public virtual string Code { get; set; }

        /// <summary>
        /// Возвращает активное обслуживаемое предприятие клиента
        /// </summary>
        /// <returns>Активное обслуживаемое предприятие</returns>
        public virtual Organization GetActiveOrganization()
        {
            return GetActiveEntity(organization);
        }

        /// <summary>
        /// The base update runs first. The field copy is skipped when the template is this same
        /// instance, but Organization is always re-resolved through EntitiesManager.GetSavedEntity.
        /// </summary>
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            var clientTemplate = ValidateClass<Client>(template);
            // A self-update must not copy: UpdateNotificationPeriods clears this list before
            // reading the template's, so with the same list the periods would be lost.
            if (!ReferenceEquals(this, clientTemplate))
            {
                Name = clientTemplate.name;
                LegalPosition = clientTemplate.legalPosition;
                EMail = clientTemplate.EMail;
                Code = clientTemplate.Code;
                UpdateNotificationPeriods(clientTemplate);
            }
            // This sits outside the check so that even a self-update swaps the organization for
            // its saved entity.
            Organization = EntitiesManager.GetSavedEntity(clientTemplate.organization);
        }

        /// <summary>
        /// The contents are replaced in place rather than taking the template's list, so the two
        /// clients never share one list. A null list on either side leaves an empty list here.
        /// </summary>
        private void UpdateNotificationPeriods(Client client)
        {
            if (notificationPeriods == null)
                notificationPeriods = new List<IntervalType>();
            notificationPeriods.Clear();
            if (client.notificationPeriods == null)
                return;
            foreach (var period in client.notificationPeriods)
                notificationPeriods.Add(period);
        }

        /// <summary>
        /// Equality and hash use only Id, so two clients with the same Id are equal whatever their
        /// other fields. Changing Id while a client sits in a hash set or dictionary makes it
        /// unreachable there.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var client = obj as Client;
            if (client == null)
                return false;
            return Id.Equals(client.Id);
        }

        public override string ToString()
        {
            // Prints "not set" when there is no active organization. GetActiveOrganization is
            // evaluated twice.
            return string.Format("{0} ({1}; {2})", Name, GetActiveOrganization() != null ? GetActiveOrganization().ToString()
                : "not set", legalPosition);
        }
    }
}
