/*
 * Null-tolerant helpers for dictionaries, and for finding an active counter by code on anything
 * that exposes active counters.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Copies each entry through the indexer, so keys already present are overwritten and the
        /// incoming value wins; a null items argument does nothing.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Значение по ключу; null, если нет словаря, ключа или значения
        /// </summary>
        public static TValue NullSafeGet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : class
        {
            TValue value;
            // TryGetValue runs only after both null checks, so a null dictionary or key returns
            // null without throwing.
            return dictionary != null && key != null && dictionary.TryGetValue(key, out value) ? value : null;
        }

        public static TValue? NullSafeGetStruct<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : struct
        {
            TValue value;
            // The cast to TValue? lets a missing key return null while a found value comes back
            // wrapped, e.g. a stored 0 returns 0, not null.
            return dictionary != null && key != null && dictionary.TryGetValue(key, out value) ? value : (TValue?) null;
        }

        /// <summary>
        /// Активный счетчик с данным кодом или null
        /// </summary>
        public static TCounter GetCounterByCode<TCounter>(this ICountable<TCounter> countable, string code) where TCounter : AbstractCounter
        {
            if (countable == null || countable.GetActiveCounters() == null)
            {
                return null;
            }
            // GetActiveCounters is called twice; the first counter whose Code equals code by
            // ordinal string comparison is returned.
            return countable.GetActiveCounters().FirstOrDefault(counter => counter.Code == code);
        }

        public static decimal? GetCounterValueByCode<TCounter>(this ICountable<TCounter> countable, string code) where TCounter : AbstractCounter
        {
            var counter = countable.GetCounterByCode(code);
            // Null when countable is null, has no active counters or has none with the code;
            // otherwise the counter's GetValidatedValue.
            return counter == null ? (decimal?) null : counter.GetValidatedValue();
        }
    }
}
