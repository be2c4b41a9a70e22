/*
 * Derives threat, disinfection, content-filtering and attachment-name facts from an
 * ObjectProcessingInfo, reading only its Threats, IsDeleted, ContentFilteringPerRuleDetects and
 * ObjectName.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.ExtensionAlgorithms;

namespace Enterprise.Scanning.Antivirus
{
    public static class ObjectProcessingInfoExtensions
    {
        public static IEnumerable<string> GetThreatNames(this ObjectProcessingInfo processingInfo)
        {
            // Callers must check ContainsThreats first, because an empty threat list fails this
            // guard; duplicate names are returned once.
            Guard.CheckTrue(processingInfo.Threats.Any(), "processingInfo.Threats.Any()");
            return processingInfo.Threats.Select(threat => threat.ThreatName).Distinct();
        }

        public static bool ContainsThreats(this ObjectProcessingInfo processingInfo)
        {
            return processingInfo.Threats.Any();
        }

        public static bool IsDisinfectedOrDeleted(this ObjectProcessingInfo processingInfo)
        {
            return processingInfo.IsDisinfected() || processingInfo.IsDeleted;
        }
        
        public static bool IsContentUpdated(this ObjectProcessingInfo processingInfo)
        {
            // True if any threat was disinfected, unlike IsDisinfected, which needs all of them:
            // threats [disinfected, not disinfected] give true here and false there.
            return processingInfo.Threats.Any(threat => threat.IsDisinfected);
        }

        public static bool IsDisinfected(this ObjectProcessingInfo processingInfo)
        {
            // Any() is needed because All is true on an empty list, which would otherwise make an
            // object with no threats count as disinfected.
            return processingInfo.Threats.Any() && processingInfo.Threats.All(threat => threat.IsDisinfected);
        }

        public static bool IsDetectedByContentFiltering(this ObjectProcessingInfo processingInfo)
        {
            // True if any rule recorded a detection; the Contains… methods below narrow this to
            // one detection kind across all rules.
            return processingInfo.ContentFilteringPerRuleDetects.Any();
        }

        public static bool ContainsDetectsByMask(this ObjectProcessingInfo processingInfo)
        {
            return processingInfo.ContentFilteringPerRuleDetects.Any(detectInfo => detectInfo.IsDetectedByMask);
        }

        public static bool ContainsDetectsByFormat(this ObjectProcessingInfo processingInfo)
        {
            return processingInfo.ContentFilteringPerRuleDetects.Any(detectInfo => detectInfo.IsDetectedByFormat);
        }

        public static bool ContainsDetectsAsDocumentWithMacros(this ObjectProcessingInfo processingInfo)
        {
            return processingInfo.ContentFilteringPerRuleDetects.Any(detectInfo => detectInfo.IsDetectedAsDocumentWithMacros);
        }

        public static bool ContainsDetectsAsPasswordProtected(this ObjectProcessingInfo processingInfo)
        {
            return processingInfo.ContentFilteringPerRuleDetects.Any(detectInfo => detectInfo.IsDetectedAsPasswordProtected);
        }

        public static string GetAttachmentName(this ObjectProcessingInfo objectProcessingInfo)
        {
            // First subobject name, or an empty string when the name has no subobjects.
            return AntivirusEngineObjectNameHelpers.GetSubobjectNames(objectProcessingInfo.ObjectName).FirstOrDefault().GetEmptyIfNull();
        }

        public static string GetAttachmentPath(this ObjectProcessingInfo objectProcessingInfo)
        {
            // Joins all subobject names with "//", the same separator the per-rule builder uses to
            // match subobjects of excluded objects.
            return AntivirusEngineObjectNameHelpers.GetSubobjectNames(objectProcessingInfo.ObjectName).JoinToString("//");
        }
    }
}
