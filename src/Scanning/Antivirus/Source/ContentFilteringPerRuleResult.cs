/*
 * Holds one rule's outcome from a scan: detection and exclusion records keyed by object name. The
 * builder hands over its own dictionaries, not copies.
 */
using System.Collections.Generic;
using Enterprise.AmPDK.Interfaces;

namespace Enterprise.Scanning.Antivirus
{
    public sealed class ContentFilteringPerRuleResult
    {
        public ContentFilteringPerRuleResult(
            Dictionary<string, ContentFilteringPerRuleDetectInfo> detects,
            Dictionary<string, ContentFilteringPerRuleExclusionInfo> exclusions)
        {
            Detects = detects;
            Exclusions = exclusions;
        }
        public Dictionary<string, ContentFilteringPerRuleDetectInfo> Detects { get; }
        public Dictionary<string, ContentFilteringPerRuleExclusionInfo> Exclusions { get; }
    }
}
