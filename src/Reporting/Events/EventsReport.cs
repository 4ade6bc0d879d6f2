using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.Events
{
    /// <summary>
    /// PageNum is zero-based. Example: PageNum 2 with PageSize 50 covers rows 100 to 149.
    /// </summary>
    public class EventsReport : BasePeriodReport<EventItem>
    {
        /// <summary>
        /// Номер страницы (базовый 0)
        /// </summary>
        public virtual int PageNum { get; set; }

        /// <summary>
        /// Размер страницы
        /// </summary>
        public virtual int PageSize { get; set; }

        /// <summary>
        /// Перечень кодов событий, включённых в выборку. Пустая коллекция означает, что фильтр не используется
        /// </summary>
        public virtual ICollection<string> EventCodes { get; set; }
    }
}
