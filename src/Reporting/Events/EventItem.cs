using System;

namespace Brarovo.Card.Domain.Reporting.Events
{
    /// <summary>
    /// Card, Organization and InstanceId are nullable because an event need not involve them. Each
    /// id has a matching name string.
    /// </summary>
    public class EventItem
    {
        /// <summary>
        /// Идентификатор события
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Код события
        /// </summary>
        public virtual string EventTypeCode { get; set; }

        /// <summary>
        /// Дата операции
        /// </summary>
        public virtual DateTime Date { get; set; }

        /// <summary>
        /// Карта, с которой проведена операция (если присутствует)
        /// </summary>
        public virtual Guid? Card { get; set; }

        /// <summary>
        /// Карта, с которой проведена операция (если присутствует)
        /// </summary>
        public virtual string CardName { get; set; }

        /// <summary>
        /// Организация, от которой проведена операция (если присутствует)
        /// </summary>
        public virtual Guid? Organization { get; set; }

        /// <summary>
        /// Организация, от которой проведена операция (если присутствует)
        /// </summary>
        public virtual string OrganizationName { get; set; }

        /// <summary>
        /// Идентификатор инстанции, от которой проведена операция (если присутствует)
        /// </summary>
        public virtual Guid? InstanceId { get; set; }

        /// <summary>
        /// Имя инстанции, от которой проведена операция (если присутствует)
        /// </summary>
        public virtual string InstanceName { get; set; }

        /// <summary>
        /// Комментарий к событию
        /// </summary>
        public virtual string Comment { get; set; }
    }
}
