/*
 * Decides, for one content-filtering rule, what happens to each object the engine reports during a
 * scan. Each of the four On… callbacks goes through OnDetected. Exclusions are checked first and
 * yield Skip. After that, the rule's own condition decides whether a detection record is stored
 * and whether Delete or None is returned. Exclusion and detection records build up in two
 * dictionaries keyed by object name, which Build hands out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.ExtensionAlgorithms;

namespace Enterprise.Scanning.Antivirus
{
    public sealed class ContentFilteringPerRuleResultBuilder
    {
        private readonly ContentFilteringPerRuleParameters _parameters;
        private readonly IAntivirusExclusionChecker _exclusionChecker;
        private readonly Dictionary<string, ContentFilteringPerRuleDetectInfo> _detects = new Dictionary<string, ContentFilteringPerRuleDetectInfo>();
        /// <summary>
        /// Also read by CheckExclusion, so once an object is excluded, that object and its
        /// subobjects keep being skipped.
        /// </summary>
        private readonly Dictionary<string, ContentFilteringPerRuleExclusionInfo> _exclusions = new Dictionary<string, ContentFilteringPerRuleExclusionInfo>();

        public ContentFilteringPerRuleResultBuilder(ContentFilteringPerRuleParameters parameters, IAntivirusExclusionChecker exclusionChecker)
        {
            _parameters = parameters;
            _exclusionChecker = exclusionChecker;
        }

        public ContentFilteringDetectAction OnDetectedByMask(string objectName, string mask, uint formatId)
        {
            // Exact string match: the reported mask must appear in this rule's FileMasks.
            return OnDetected(objectName, formatId,
                () => _parameters.FileMasks.Contains(mask),
                verdict =>
                {
                    verdict.IsDetectedByMask = true;
                    verdict.TriggeredMask = mask;
                });
        }

        public ContentFilteringDetectAction OnDetectedByFormat(string objectName, uint formatId)
        {
            return OnDetected(objectName, formatId,
                () => _parameters.FormatIds.Contains(formatId),
                verdict =>
                {
                    verdict.IsDetectedByFormat = true;
                    verdict.TriggeredFormatId = formatId;
                });
        }

        public ContentFilteringDetectAction OnDocumentWithMacrosDetected(string objectName, uint formatId)
        {
            return OnDetected(objectName, formatId,
                () => _parameters.IsFilteringByDocumentsWithMacrosEnabled,
                verdict => verdict.IsDetectedAsDocumentWithMacros = true);
        }

        public ContentFilteringDetectAction OnPasswordProtected(string objectName, uint formatId)
        {
            return OnDetected(objectName, formatId,
                () => _parameters.IsFilteringByPasswordProtectedEnabled,
                verdict => verdict.IsDetectedAsPasswordProtected = true);
        }

        public ContentFilteringPerRuleResult Build()
        {
            // The live dictionaries are passed on, so any later callback on this builder would
            // change the built result.
            return new ContentFilteringPerRuleResult(_detects, _exclusions);
        }

        private bool CheckExclusion(string objectName, uint formatId)
        {
            if (_exclusions.ContainsKey(objectName))
            {
                return true;
            }

            // Subobjects of an excluded object are skipped too: if "mail.eml" is recorded,
            // "mail.eml//doc.zip" starts with "mail.eml//" and matches.
            if (_exclusions.Any(exclusion => objectName.StartsWith(exclusion.Key + @"//")))
            {
                return true;
            }

            // Only new exclusions are recorded here, tagged with this rule's id; the mask test is
            // delegated to the shared exclusion checker.
            if (_exclusionChecker.IsItemExcluded(objectName, _parameters.ExcludedFileMasks)
                || _parameters.ExcludedFormatIds.Contains(formatId))
            {
                _exclusions[objectName] = new ContentFilteringPerRuleExclusionInfo { RuleId = _parameters.RuleId };
                return true;
            }

            return false;
        }

        private ContentFilteringDetectAction OnDetected(string objectName, uint formatId,
            Func<bool> isRuleApplicable,
            Action<ContentFilteringPerRuleDetectInfo> setDetectInfo)
        {
            // Exclusion runs before the rule test, so an excluded object is skipped and recorded
            // even when this rule would not have detected it.
            if (CheckExclusion(objectName, formatId))
            {
                return ContentFilteringDetectAction.Skip;
            }

            if (isRuleApplicable())
            {
                // The factory supplies a record tagged with this rule's id when the name has none
                // yet; the setter then marks the detection kind on it.
                var detectInfo = _detects.GetOrCreateValue(objectName, () => new ContentFilteringPerRuleDetectInfo { RuleId = _parameters.RuleId });
                setDetectInfo(detectInfo);

                return _parameters.DeleteDetectedObject ? ContentFilteringDetectAction.Delete : ContentFilteringDetectAction.None;
            }

            // A rule that does not apply neither records nor deletes, and does not skip either.
            return ContentFilteringDetectAction.None;
        }
    }
}
