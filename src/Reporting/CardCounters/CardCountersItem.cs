/*
 * Adds one counter's id, code, type and decimal value to the shared card row.
 */
using System;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class CardCountersItem : AbstractCardCountersItem
    {
        public Guid CounterId { get; set; }

        public string CounterCode { get; set; }

        public Guid CounterTypeId { get; set; }

        public string CounterTypeName { get; set; }

        public decimal CounterValue { get; set; }
    }
}
