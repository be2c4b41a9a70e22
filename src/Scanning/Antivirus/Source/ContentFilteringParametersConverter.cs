/*
 * Merges all per-rule content-filtering settings into one engine parameter set. Masks and format
 * ids are unioned across rules, and the macro and password flags are on if any rule enables them.
 * With no rules, both collections are empty and both flags are false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.AmPDK.Interfaces;

namespace Enterprise.Scanning.Antivirus
{
    public static class ContentFilteringParametersConverter
    {
        public static ContentFilteringScanningParameters Convert(ContentFilteringParameters contentFilteringParameters)
        {
            return new ContentFilteringScanningParameters(
                GetMasksToDetect(contentFilteringParameters.PerRuleParameters),
                GetFormatsToDetect(contentFilteringParameters.PerRuleParameters),
                contentFilteringParameters.PerRuleParameters.Any(parameters => parameters.IsFilteringByDocumentsWithMacrosEnabled),
                contentFilteringParameters.PerRuleParameters.Any(parameters => parameters.IsFilteringByPasswordProtectedEnabled),
                contentFilteringParameters.CheckRootObject);
        }

        private static ICollection<String> GetMasksToDetect(ContentFilteringPerRuleParameters[] perRuleParameters)
        {
            // Included and excluded masks of every rule are merged and deduplicated: a rule with
            // {"*.exe"} and excluded {"*.tmp"} plus another rule with {"*.exe"} give {"*.exe",
            // "*.tmp"}. Format ids below follow the same rule.
            return perRuleParameters.SelectMany(parameters => parameters.FileMasks.Concat(parameters.ExcludedFileMasks)).Distinct().ToArray();
        }

        private static ICollection<UInt32> GetFormatsToDetect(ContentFilteringPerRuleParameters[] perRuleParameters)
        {
            return perRuleParameters.SelectMany(parameters => parameters.FormatIds.Concat(parameters.ExcludedFormatIds)).Distinct().ToArray();
        }
    }
}
