using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardUsageCounts
{
    /// <summary>
    /// Period report with optional group and service filters. Both filters stay null until set.
    /// </summary>
    public class CardUsageCountsReport : BasePeriodReport<CardUsageCountsReportItem>
    {
        /// <summary>
        /// Группы карт (если указаны - фильтруем по ним)
        /// </summary>
        public virtual ICollection<Guid> AccessorGroups { get; set; }

        /// <summary>
        /// Сервисы (если указаны - фильтруем по ним)
        /// </summary>
        public virtual ICollection<Guid> Services { get; set; }

        /// <summary>
        /// Включать ли в отчет удаленные карты
        /// </summary>
        public virtual bool IncludeDeletedCards { get; set; }
    }
}
