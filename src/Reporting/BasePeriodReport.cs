using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting
{
    /// <summary>
    /// Базовый отчет с периодами
    /// </summary>
    /// <typeparam name="TItem">Тип объекта, который лежит в строках отчета</typeparam>
    public abstract class BasePeriodReport<TItem>
    {
        /// <summary>
        /// DateFrom and DateTo are plain values. Nothing here checks that DateFrom is not later
        /// than DateTo.
        /// </summary>
        public virtual DateTime DateFrom
        {
            get { return dateFrom; }
            set { dateFrom = value; }
        }

        public virtual DateTime DateTo
        {
            get { return dateTo; }
            set { dateTo = value; }
        }

        /// <summary>
        /// Строки отчета
        /// </summary>
        public virtual List<TItem> Items { get; private set; }

        /// <summary>
        /// Items is never null. Its setter is private, so rows are added to the list rather than
        /// the list being replaced.
        /// </summary>
        protected BasePeriodReport()
        {
            Items = new List<TItem>();
        }

        protected DateTime dateFrom;
        protected DateTime dateTo;
    }
}
