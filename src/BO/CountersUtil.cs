using System;
using System.Linq;
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO
{
    public static class CountersUtil
    {
        /// <summary>
        /// Начало следующего дня, недели, месяца или года после date
        /// </summary>
        public static DateTime GetNextDate(IntervalType intervalType, DateTime date)
        {
            // The next boundary is counted from the period start, not from date. For Month, 15
            // March 14:00 gives 1 April 00:00.
            var initTime = GetInitTime(intervalType, date);
            switch (intervalType)
            {
                case IntervalType.Day:
                    return initTime.AddDays(1);
                case IntervalType.Week:
                    return initTime.AddDays(7);
                case IntervalType.Month:
                    return initTime.AddMonths(1);
                // GetInitTime has already thrown for unknown interval types, so this branch is
                // reached only for Year.
                default:
                    return initTime.AddYears(1);
            }
        }

        /// <summary>
        /// Начало дня, недели (с понедельника), месяца или года, в которые попадает date
        /// </summary>
        public static DateTime GetInitTime(IntervalType intervalType, DateTime date)
        {
            switch (intervalType)
            {
                case IntervalType.Day:
                    return date.Date;
                case IntervalType.Week:
                    // Weeks start on Monday. DayOfWeek counts Sunday as 0, so (d + 6) % 7 is the
                    // number of days since Monday: Sunday gives 6, Wednesday (3) gives 2.
                    return date.Date.AddDays(-(((int) date.DayOfWeek + 6) % 7));
                case IntervalType.Month:
                    return new DateTime(date.Year, date.Month, 1);
                case IntervalType.Year:
                    return new DateTime(date.Year, 1, 1);
                default:
                    throw new ArgumentOutOfRangeException("intervalType", intervalType, "Unknown interval type");
            }
        }

        /// <summary>
        /// Значение по умолчанию активного счетчика с кодом code или null
        /// </summary>
        public static decimal? GetDefaultCounterValueByCode<T>(ICountable<T> countable, string code) where T : AbstractCounter
        {
            // countable must not be null here, unlike the type-based lookup below. A counter that
            // is not found gives null.
            var counter = countable.GetCounterByCode(code);
            return counter == null ? (decimal?) null : counter.DefaultValue;
        }

        /// <summary>
        /// Значение по умолчанию активного счетчика с типом counterType или null
        /// </summary>
        public static decimal? GetDefaultCounterValueByCounterType<T>(ICountable<T> countable, CounterType counterType) where T : AbstractCounter
        {
            // A null countable, a null counterType or no match all give null. Matching is by type
            // id, and the first active match wins.
            var counters = countable == null ? null : countable.GetActiveCounters();
            var counter = counters == null ? null : counters.FirstOrDefault(c => c.CounterType != null && counterType != null && c.CounterType.Id == counterType.Id);
            return counter == null ? (decimal?) null : counter.DefaultValue;
        }
    }
}
