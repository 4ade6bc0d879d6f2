/*
 * Describes a card turnover report over a date range: flags choose grouping and which cards to
 * show, and three Guid lists filter services, card types and organizations. Result rows go into
 * the Items list that BasePeriodReport creates. The constructor writes the inherited dateFrom and
 * dateTo fields directly. It also creates the filter lists empty, and since their setters are
 * private they are never null, so callers add to them in place.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.Reporting;

namespace Brarovo.Card.Domain.BO
{
    public class CardTurnoverReport : BasePeriodReport<CardTurnoverReportItem>
    {
        public bool ShowOnlyUsedCards { get; set; }

        public bool GroupByCards { get; set; }

        public bool GroupByOrganizations { get; set; }

        public List<Guid> ServicesFilter { get; private set; }

        public List<Guid> CardTypesFilter { get; private set; }

        public List<Guid> OrganizationsFilter { get; private set; }

        public bool IncludeDeletedCards { get; set; }

        public CardTurnoverReport(DateTime from, DateTime to)
        {
            dateFrom = from;
            dateTo = to;
            ServicesFilter = new List<Guid>();
            CardTypesFilter = new List<Guid>();
            OrganizationsFilter = new List<Guid>();
        }

        /// <summary>
        /// Copies the dates, the four flags and the filter contents into new lists, so editing a
        /// filter on the clone leaves this report untouched; Items is not copied, so the clone
        /// starts with no rows.
        /// </summary>
        public CardTurnoverReport Clone()
        {
            var report = new CardTurnoverReport(DateFrom, DateTo)
            {
                GroupByCards = GroupByCards, GroupByOrganizations = GroupByOrganizations, ShowOnlyUsedCards = ShowOnlyUsedCards,
                IncludeDeletedCards = IncludeDeletedCards
            };
            report.CardTypesFilter.AddRange(CardTypesFilter);
            report.OrganizationsFilter.AddRange(OrganizationsFilter);
            report.ServicesFilter.AddRange(ServicesFilter);
            return report;
        }
    }

    public class CardTurnoverReportItem
    {
        public virtual decimal InitialBalance { get; set; }

        public virtual decimal Income { get; set; }

        public virtual decimal Expenses { get; set; }

        public virtual string GroupName { get; set; }

        public virtual Guid GroupId { get; set; }

        public virtual string CardExternalId { get; set; }

        public virtual string CardNumber { get; set; }

        public virtual Guid CardId { get; set; }

        public virtual string OrganizationName { get; set; }

        public virtual Guid OrganizationId { get; set; }
        
        public virtual bool IsCardDeleted { get; set; }
    }
}
