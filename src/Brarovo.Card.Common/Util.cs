/*
 * Small list and arithmetic helpers that accept null inputs.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Common
{
    public static class Util
    {
        /// <summary>
        /// Добавляет элементы в список; список создается, только когда есть что добавить
        /// </summary>
        public static IList<T> AddToList<T>(IList<T> list, ICollection<T> items)
        {
            // With nothing to add, the list is returned untouched even when it is null, so callers
            // must keep the returned reference.
            if (items == null || items.Count == 0)
            {
                return list;
            }
            if (list == null)
            {
                list = new List<T>();
            }
            foreach (var item in items)
            {
                list.Add(item);
            }
            return list;
        }

        public static IList<T> AddToList<T>(IList<T> list, T item)
        {
            // Unlike the collection overload, this one always adds, creating the list when needed.
            if (list == null)
            {
                list = new List<T>();
            }
            list.Add(item);
            return list;
        }

        public static decimal? NullSafeSubtract(decimal? minuend, decimal? subtrahend)
        {
            // Null if either operand is null, e.g. (10, null) gives null and (10, 3) gives 7.
            return minuend.HasValue && subtrahend.HasValue ? minuend.Value - subtrahend.Value : (decimal?) null;
        }

        /// <summary>
        /// Процент percent от суммы sum
        /// </summary>
        public static decimal GetSumByRatio(decimal sum, decimal percent)
        {
            // Example: sum 1000 at percent 5 gives 1000 * 5 / 100 = 50.
            return sum * percent / 100;
        }
    }
}
