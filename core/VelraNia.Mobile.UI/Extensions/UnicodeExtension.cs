/*
 * Handles text by text elements (user-perceived characters such as surrogate pairs or
 * base-plus-combining sequences) instead of UTF-16 code units. GetFirstCharacter returns the first
 * element whole, and GetSelection converts code-unit indices into element positions.
 */
using System;
using System.Globalization;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class UnicodeExtension
    {
        /// <summary>
        /// Null or all-whitespace text returns empty. Otherwise the first element comes back
        /// intact, even if it spans several code units or is a leading space.
        /// </summary>
        public static string GetFirstCharacter(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            var si = new StringInfo(text);
            return si.SubstringByTextElements(0, 1);
        }

        /// <summary>
        /// Each element start matching startIndex or endIndex records that element's ordinal, and
        /// an index equal to text.Length maps to the element count. For "a", a surrogate-pair
        /// character, then "b", indices 3 and 4 map to 2 and 3. Indices inside an element or out of
        /// range stay 0.
        /// </summary>
        public static Tuple<int, int> GetSelection(this string text, int startIndex, int endIndex)
        {
            var result = new Tuple<int, int>(0, 0);
            if (!string.IsNullOrWhiteSpace(text))
            {
                int position = 0;
                int rStartIndex = 0, rEndIndex = 0;
                TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(text);
                while (enumerator.MoveNext())
                {
                    if (enumerator.ElementIndex == startIndex)
                    {
                        rStartIndex = position;
                    }

                    if (enumerator.ElementIndex == endIndex)
                    {
                        rEndIndex = position;
                    }

                    position++;
                }

                if (text.Length == startIndex)
                {
                    rStartIndex = position;
                }

                if (text.Length == endIndex)
                {
                    rEndIndex = position;
                }

                result = new Tuple<int, int>(rStartIndex, rEndIndex);
            }

            return result;
        }
    }
}
