using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    /// <summary>
    /// The period and Items come from BasePeriodReport. The filters stay null until set. Total is a
    /// settable value and is not computed from Items here.
    /// </summary>
    public abstract class AbstractCardUsageReport<TItem> : BasePeriodReport<TItem>
        where TItem : AbstractCardUsageItem
    {
        /// <summary>
        /// Фильтр контрагентов
        /// </summary>
        public IList<Guid> CounteragentsFilter { get; set; }

        /// <summary>
        /// Фильтр услуг
        /// </summary>
        public IList<Guid> ServicesFilter { get; set; }

        /// <summary>
        /// Фильтр групп карт
        /// </summary>
        public IList<Guid> CardGroupsFilter { get; set; }

        /// <summary>
        /// Всего в денежном выражении
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// Включать ли в отчет удаленные карты
        /// </summary>
        public bool IncludeDeletedCards { get; set; }
    }
}
