// Replacement of outside code that can't be had: the product's common library.
using System.Text.RegularExpressions;

namespace Enterprise.Common.Text
{
    public enum WildcardPatternMatching
    {
        WholeString
    }

    public static class WildcardPatternFactory
    {
        public static Regex Create(string mask, WildcardPatternMatching matching, bool ignoreCase, bool compiled)
        {
            var pattern = Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".");
            if (matching == WildcardPatternMatching.WholeString)
            {
                pattern = @"\A" + pattern + @"\z";
            }

            var options = RegexOptions.Singleline
                          | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                          | (compiled ? RegexOptions.Compiled : RegexOptions.None);
            return new Regex(pattern, options);
        }
    }
}
