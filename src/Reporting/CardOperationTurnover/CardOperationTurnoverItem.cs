using System;

namespace Brarovo.Card.Domain.Reporting.CardOperationTurnover
{
    /// <summary>
    /// Элемент отчета по продажам по карте
    /// </summary>
    public class CardOperationTurnoverItem
    {
        /// <summary>
        /// Сумма
        /// </summary>
        public virtual decimal Sum { get; set; }

        /// <summary>
        /// Имя группы карты
        /// </summary>
        public virtual string GroupName { get; set; }

        /// <summary>
        /// id группы карты
        /// </summary>
        public virtual Guid GroupId { get; set; }

        /// <summary>
        /// Номер карты
        /// </summary>
        public virtual string CardNumber { get; set; }

        /// <summary>
        /// Id карты во внешней системе учета
        /// </summary>
        public virtual string CardExternalId { get; set; }

        /// <summary>
        /// id карты
        /// </summary>
        public virtual Guid CardId { get; set; }

        /// <summary>
        /// Имя организации
        /// </summary>
        public virtual string OrganizationName { get; set; }

        /// <summary>
        /// id Организации
        /// </summary>
        public virtual Guid OrganizationId { get; set; }

        /// <summary>
        /// Is card deleted
        /// </summary>
        public virtual bool IsCardDeleted { get; set; }

        /// <summary>
        /// ID Сервиса
        /// </summary>
        public virtual Guid ServiceId { get; set; }

        /// <summary>
        /// Имя сервиса
        /// </summary>
        public virtual string ServiceName { get; set; }

        /// <summary>
        /// Время совершения запроса на сервис
        /// </summary>
        public virtual DateTime Time { get; set; }

        /// <summary>
        /// Баланс карты до проведения операции
        /// </summary>
        public virtual decimal BalanceBeforeOperation { get; set; }
    }
}
