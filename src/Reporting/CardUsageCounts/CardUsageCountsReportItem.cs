using System;

namespace Brarovo.Card.Domain.Reporting.CardUsageCounts
{
    /// <summary>
    /// One row per card group. It holds per-card, card and total usage counts as separate integers.
    /// </summary>
    public class CardUsageCountsReportItem
    {
        /// <summary>
        /// ID группы карт
        /// </summary>
        public virtual Guid GroupId { get; set; }

        /// <summary>
        /// Имя группы карт
        /// </summary>
        public virtual string GroupName { get; set; }

        /// <summary>
        /// Кол-во использований на карту
        /// </summary>
        public virtual int UsagesPerCardCount { get; set; }

        /// <summary>
        /// Кол-во карт
        /// </summary>
        public virtual int CardsCount { get; set; }

        /// <summary>
        /// Кол-во использований
        /// </summary>
        public virtual int TotalUsagesCount { get; set; }
    }
}
