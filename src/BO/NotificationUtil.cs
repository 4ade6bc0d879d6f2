/*
 * Helpers for notification texts. They fill ${name} placeholders from a parameter dictionary,
 * gather a counter's named values, and merge two dictionaries with the first taking precedence.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO {
    public class NotificationUtil {

        /// <summary>
        /// Scans the original message, not the partly replaced result, so inserted values are never
        /// rescanned. Placeholders with no matching key or a null value stay as written. A null
        /// message makes GetWordForReplace throw.
        /// </summary>
        public static string FillMessage(string customMessage, IDictionary<string, string> customMessageParameters) {
            var res = customMessage;
            var nextIndex = 0;
            while (nextIndex >= 0)
            {
                var wordForReplace = GetWordForReplace(customMessage, nextIndex, out nextIndex);
                if (wordForReplace == null) break;
                // Strips the leading "${" and the closing "}". For example, "${ total }" gives "
                // total ", which is tried as is and then trimmed to "total".
                var key = wordForReplace.Substring(2, wordForReplace.Length - 3);
                if (!customMessageParameters.ContainsKey(key))
                {
                    key = key.Trim();
                    if (!customMessageParameters.ContainsKey(key)) continue;
                }
                var value = customMessageParameters[key];

                if (value != null)
                {
                    // Replace substitutes every occurrence of the same placeholder at once.
                    res = res.Replace(wordForReplace, value);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the text from "${" up to the first "}" after it, inclusive, and sets nextIndex
        /// to that brace so the next search starts there. A result of -1 ends the scan.
        /// </summary>
        private static string GetWordForReplace(string customMessage, int currentIndex, out int nextIndex) {
            var start = customMessage.IndexOf("${", currentIndex);
            if (start < 0)
            {
                nextIndex = -1;
                return null;
            }
            var end = customMessage.IndexOf("}", start);
            if (end < 0)
            {
                nextIndex = -1;
                return null;
            }
            nextIndex = end;
            return customMessage.Substring(start, end - start + 1);
        }

        /// <summary>
        /// Возвращает все названия значений счетчика и результирующее число
        /// </summary>
        /// <param name="counter">исходный счетчик, значения которого представляются</param>
        public static IDictionary<string, string> GetCounterValues(AbstractCounter counter) {
            // Starts from the counter's own values, adds each active validator's values formatted
            // with the counter's mask, then adds the active period control's values.
            var resultValues = counter.GetValuesDictionary();
            var validators = counter.GetActiveValidators();
            if (validators != null) {
                AddValuesFromList(validators, resultValues, counter.GetFormatMask());
            }
            var periodControl = counter.GetActivePeriodControl();
            if (periodControl != null) {
                resultValues.AddRange(periodControl.GetValuesDictionary());
            }

            return resultValues;
        }

        private static void AddValuesFromList<T>(IEnumerable<T> valuesSource, IDictionary<string, string> result, string format)
            where T : IValuesRetrievable{
            foreach (var currentItem in valuesSource) {
                result.AddRange(currentItem.GetValuesDictionary(format));
            }
        }

        /// <summary>
        /// Null inputs count as empty. On a shared key the value from data1 is kept, so a:1 merged
        /// with a:2 gives a:1.
        /// </summary>
        public static IDictionary<string, string> GetMerged(IDictionary<string, string> data1, IDictionary<string, string> data2) {
            IDictionary<string, string> merged = new Dictionary<string, string>();
            if (data1 != null) {
                MergeToDictionary(data1, merged);
            }
            if (data2 != null) {
                MergeToDictionary(data2, merged);
            }
            return merged;
        }

        private static void MergeToDictionary(IDictionary<string, string> source, IDictionary<string, string> destination) {
            foreach(var item in source) {
                if (!destination.ContainsKey(item.Key)) {
                    destination.Add(item);
                }
            }
        }
    }
}
