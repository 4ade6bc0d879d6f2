/*
 * Card counter row that keeps counter details in a dictionary keyed by counter type id, with one
 * list per type; the dictionary is created empty and filled in place.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class ConfigurableCardCountersItem : AbstractCardCountersItem
    {
        public IDictionary<Guid, IList<CounterInfo>> CounterInfoByCounterType { get { return counterInfoByCounterType; } }
        private readonly IDictionary<Guid, IList<CounterInfo>> counterInfoByCounterType = new Dictionary<Guid, IList<CounterInfo>>();
    }
}
