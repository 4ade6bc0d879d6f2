/*
 * One card's row in the expenses-per-period report: organization, card and owner names, the
 * deleted flag, a grand total, and PeriodResults mapping each period's DateTime key to its amount.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public class ExpensesPerPeriodItem
    {
        public string OrganizationName { get; set; }

        public string CardNumber { get; set; }

        public string CardExternalId { get; set; }

        public Guid CardId { get; set; }

        public string CardOwnerName { get; set; }

        public bool IsCardDeleted { get; set; }

        public decimal Total { get; set; }

        public IDictionary<DateTime, decimal> PeriodResults { get; set; }
    }
}
