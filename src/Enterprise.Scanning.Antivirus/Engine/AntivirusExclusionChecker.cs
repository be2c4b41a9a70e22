/*
 * Decides whether a scanned object is excluded by testing each of its nested part names against
 * wildcard masks. Mask regexes are requested from a ConcurrentMemoizer keyed by mask text, and the
 * class carries the Concurrent attribute. A hit is logged at verbose level with the object path
 * and the matching expression.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Logging;
using Enterprise.Common.Text;
using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;
using Enterprise.Common.Threading;

namespace Enterprise.Scanning.Antivirus
{
    [Concurrent]
    public sealed class AntivirusExclusionChecker : IAntivirusExclusionChecker
    {
        #region Fields (2) 

        private readonly IComponentLogger _componentLogger;
        private readonly ConcurrentMemoizer<string, Regex> _maskExpressions = new ConcurrentMemoizer<string, Regex>();

        #endregion Fields 

        #region Constructors (1) 

        public AntivirusExclusionChecker(IComponentLogger componentLogger)
        {
            _componentLogger = componentLogger;
        }

        #endregion Constructors 

        #region IExclusionChecker Members 

        public bool IsItemExcluded(string itemPath, ICollection<string> excludeMasks)
        {
            var itemParts = AntivirusEngineObjectNameHelpers.GetSubobjectNames(itemPath).ToArray();
            // The query is lazy and pairs each mask with every part in turn, with masks as the
            // outer loop. The loop below returns on the first matching pair, so later masks are
            // never even converted. Each part is matched on its own: "a.zip/b.exe" is tested as
            // "a.zip" and as "b.exe".
            var excludeRegexesWithMatchedItemParts = excludeMasks
                .Select(GetMaskRegex)
                .SelectMany(regex => itemParts, (regex, itemPart) => new {regex, itemPart})
                .Where(regexWithItemPart => regexWithItemPart.regex.IsMatch(regexWithItemPart.itemPart))
                .Select(regexWithItemPart => regexWithItemPart.regex);

            foreach (var excludeRegexWithMatchedItemPart in excludeRegexesWithMatchedItemParts)
            {
                _componentLogger.WriteVerbose("Object " + itemPath + " was skipped. Expression: " + excludeRegexWithMatchedItemPart);
                return true;
            }
            // No masks, no parts, or no matching pair all give false.
            return false;
        }

        #endregion IExclusionChecker Members 

        #region Private Methods (2) 

        private Regex GetMaskRegex(string mask)
        {
            return _maskExpressions.GetValue(mask, () => CreateMaskRegex(mask));
        }

        private static Regex CreateMaskRegex(string mask)
        {
            return WildcardPatternFactory.Create(mask, WildcardPatternMatching.WholeString, true, false);
        }

        #endregion Private Methods 
    }
}
