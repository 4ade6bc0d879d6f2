using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    /// <summary>
    /// Period report over expense rows. Filters stay null until set, and Total is set by whoever
    /// fills the report.
    /// </summary>
    public class ExpensesPerPeriodReport : BasePeriodReport<ExpensesPerPeriodItem>
    {
        /// <summary>
        /// Фильтр организаций
        /// </summary>
        public IList<Guid> OrganizationsFilter { get; set; }

        /// <summary>
        /// Фильтр услуг
        /// </summary>
        public IList<Guid> ServicesFilter { get; set; }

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
