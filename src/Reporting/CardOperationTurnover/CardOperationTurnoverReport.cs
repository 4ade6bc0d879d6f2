using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardOperationTurnover
{
    /// <summary>
    /// Лист фильтров отчета по продажам по карте
    /// </summary>
    public class CardOperationTurnoverReport : BasePeriodReport<CardOperationTurnoverItem>
    {
        /// <summary>
        /// Фильтр услуг
        /// </summary>
        public List<Guid> ServicesFilter { get; private set; }

        /// <summary>
        /// Фильтр типов карт
        /// </summary>
        public List<Guid> CardTypesFilter { get; private set; }

        /// <summary>
        /// Фильтр карты
        /// </summary>
        public List<Guid> CardsFilter { get; private set; }
        
        /// <summary>
        /// Фильтр организаций
        /// </summary>
        public List<Guid> OrganizationsFilter { get; private set; }

        /// <summary>
        /// Включать ли в отчет удаленные карты
        /// </summary>
        public bool IncludeDeletedCards { get; set; }

        /// <summary>
        /// Skip balance before operation calculation
        /// </summary>
        public bool SkipBalanceBeforeOperation { get; set; }

        /// <summary>
        /// Вычислить начальные балансы карт
        /// </summary>
        public bool CalculateInitialBalances { get; set; }

        /// <summary>
        /// All four filters start empty and are never null. Their setters are private, so callers
        /// fill these lists rather than replace them.
        /// </summary>
        public CardOperationTurnoverReport(DateTime from, DateTime to)
        {
            dateFrom = from;
            dateTo = to;
            ServicesFilter = new List<Guid>();
            CardTypesFilter = new List<Guid>();
            OrganizationsFilter = new List<Guid>();
            CardsFilter = new List<Guid>();
        }

        /// <summary>
        /// Each filter's contents are copied into the clone's own list, so changing the clone's
        /// filters does not touch this report. A new property also needs a line here, or the clone
        /// will not have it.
        /// </summary>
        public CardOperationTurnoverReport Clone()
        {
            var report = new CardOperationTurnoverReport(DateFrom, DateTo);
            report.CardTypesFilter.AddRange(CardTypesFilter);
            report.OrganizationsFilter.AddRange(OrganizationsFilter);
            report.ServicesFilter.AddRange(ServicesFilter);
            report.CardsFilter.AddRange(CardsFilter);
            report.SkipBalanceBeforeOperation = SkipBalanceBeforeOperation;
            report.IncludeDeletedCards = IncludeDeletedCards;
            report.CalculateInitialBalances = CalculateInitialBalances;
            return report;
        }
    }
}
