/*
 * Turns lists of referencing entities into validation messages. Each list becomes one string, a
 * header followed by the names, one per line. That string plus an empty string is then passed to
 * Util.AddToList with the caller's running error list.
 */
using System.Collections.Generic;
using System.Text;
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO.DB.Validators
{
    public class ValidatorsUtil
    {
        public const int MAX_OTPUT_SIZE = 5;

        private static IList<string> GetRefResult(string header, IList<string> references) {
            if (references == null || references.Count == 0) return null;

            var stringBuilder = new StringBuilder(header + ":");
            for (int i = 0; i < references.Count; i++)
            {
                stringBuilder.AppendLine().Append(references[i]);
                // Caps output at MAX_OTPUT_SIZE names. With 7 references, i reaches 4 after the
                // fifth name while more remain, so "..." is added and the loop stops; with exactly
                // 5 names no ellipsis appears.
                if (i >= MAX_OTPUT_SIZE - 1 && i < references.Count - 1) {
                    stringBuilder.AppendLine().Append("...");
                    break;
                }
            }
            return new[] { stringBuilder.ToString() };
        }

        public static IList<string> AppendRefMessages(IList<string> errors, string header, IList<string> references)
        {
            return AppendMessages(errors, GetRefResult(header, references));
        }

        private static IList<string> AppendMessages(IList<string> errors, ICollection<string> errorsToAppend) {
            if (errorsToAppend != null && errorsToAppend.Count > 0) {
                // A non-empty block gains an empty entry after it. A null or empty block is passed
                // on unchanged.
                errorsToAppend = new List<string>(errorsToAppend) { string.Empty };
            }
            return Util.AddToList(errors, errorsToAppend);
        }
    }
}
