/*
 * Converts between UTF-16 positions and user-visible characters (text elements), so a surrogate
 * pair or a letter with combining marks counts as one character.
 */
using System;
using System.Globalization;

namespace VelraNia.Mobile.UI.Helpers
{
    public static class UnicodeHelper
    {
        public static string GetFirstCharacter(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // Taking the first text element keeps a multi-unit character whole, whereas text[0]
            // could return half of a surrogate pair.
            var si = new StringInfo(text);
            return si.SubstringByTextElements(0, 1);
        }

        /// <summary>
        /// Maps UTF-16 start and end indexes to text-element indexes. In a three-character string
        /// whose middle character is a surrogate pair, elements start at 0, 1 and 3, so startIndex
        /// 3 gives 2. An index inside an element, such as 2, matches no start and stays 0. Null or
        /// whitespace-only text gives (0, 0).
        /// </summary>
        public static Tuple<int, int> GetSelection(string text, int startIndex, int endIndex)
        {
            var selection = new Tuple<int, int>(0, 0);

            if (!string.IsNullOrWhiteSpace(text))
            {
                var index = 0;
                var newStart = 0;
                var newEnd = 0;

                // don't use foreach
                var enumerator = StringInfo.GetTextElementEnumerator(text);

                while (enumerator.MoveNext())
                {
                    if (enumerator.ElementIndex == startIndex)
                        newStart = index;

                    if (enumerator.ElementIndex == endIndex)
                        newEnd = index;

                    index++;
                }
                
                // in case enumerator's last element index == endIndex
                if (enumerator.ElementIndex == startIndex)
                    newStart = index;

                if (enumerator.ElementIndex == endIndex)
                    newEnd = index;

                selection = new Tuple<int, int>(newStart, newEnd);
            }

            return selection;
        }
    }
}
