using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public abstract class AbstractCardCountersReport<TItem>
        where TItem : AbstractCardCountersItem
    {
        // Группы карт (если указаны - фильтруем по ним)
        public ICollection<Guid> AccessorGroups { get; set; }

        // Типы счетчиков (если указаны - фильтруем по ним)
        public ICollection<Guid> CounterTypes { get; set; }

        // Указывает, нужно ли включать удаленные карты
        public bool IncludeDeletedCards { get; set; }

        /// <summary>
        /// Items is created in the constructor and never null. The filter collections stay null
        /// until set.
        /// </summary>
        public List<TItem> Items { get; private set; }

        protected AbstractCardCountersReport()
        {
            Items = new List<TItem>();
        }
    }
}
