/*
 * Answers yes/no and listing questions about an AntivirusScannerResult by querying its
 * ObjectProcessingInfos. Threat state is read through per-object helpers such as ContainsThreats
 * and IsDisinfectedOrDeleted, while errors and timeouts are separate flags checked on their own.
 * Several helpers are built from others, so changing one also changes those composed from it.
 */
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Enterprise.Common.Collections;

namespace Enterprise.Scanning.Antivirus
{
    public static class AntivirusScannerResultExtensions
    {
        #region Methods (15) 

        public static bool ContainsErrorsOrTimeouted(this AntivirusScannerResult scannerResult)
        {
            return scannerResult.ObjectProcessingInfos.Any(info => info.IsErrorOccurred || info.IsTimedOut);
        }

        public static bool CuredOrUncuredThreatsDetected(this AntivirusScannerResult scannerResult)
        {
            return scannerResult.ObjectProcessingInfos.Any(info => info.ContainsThreats());
        }

        /// <summary>
        /// Keeps only objects whose threats are still present. A threat object that was disinfected
        /// or deleted is left out, so this can be empty while CuredOrUncuredThreatsDetected is
        /// true.
        /// </summary>
        public static ReadOnlyCollection<ObjectProcessingInfo> GetInfectedOrSuspicious(this AntivirusScannerResult scannerResult)
        {
            return scannerResult
                .ObjectProcessingInfos
                .Where(info => info.ContainsThreats() && !info.IsDisinfectedOrDeleted())
                .ToList()
                .AsReadOnly();
        }

        public static bool ContainsInfectedOrSuspicious(this AntivirusScannerResult scannerResult)
        {
            return scannerResult.GetInfectedOrSuspicious().Any();
        }

        public static bool ContainsPasswordProtected(this AntivirusScannerResult scannerResult)
        {
            return scannerResult.ObjectProcessingInfos.Any(info => info.ContainsDetectsAsPasswordProtected());
        }

        public static bool ContainsKsnDetect(this AntivirusScannerResult scannerResult)
        {
            return GetThreats(scannerResult)
                .Any(objectProcessingInfoWithThreat => objectProcessingInfoWithThreat.Threats
                                                                                     .Any(threat => threat.IsDetectedByKsn));
        }

        /// <summary>
        /// Returns false if any of these holds: no object has threats, any object in the result
        /// timed out (not only a threat object), or some threat object is not disinfected or
        /// deleted. GetThreats returns a list, so Any and All walk the same materialized objects.
        /// </summary>
        public static bool HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected(this AntivirusScannerResult scannerResult)
        {
            var threats = GetThreats(scannerResult);
            return threats.Any() && !scannerResult.ContainsTimedOut() && threats.All(info => info.IsDisinfectedOrDeleted());
        }

        /// <summary>
        /// Only threats count, so a result whose objects only errored or timed out is still clean;
        /// ContainsAntivirusSpecificThreats covers those cases too. An empty result is clean.
        /// </summary>
        public static bool IsClean(this AntivirusScannerResult scannerResult)
        {
            return !scannerResult.CuredOrUncuredThreatsDetected();
        }

        public static bool IsContentUpdated(this AntivirusScannerResult scannerResult)
        {
            // Deleted objects count as updated content, whatever IsContentUpdated reports for
            // them.
            return scannerResult.ObjectProcessingInfos.Any(info => info.IsDeleted || info.IsContentUpdated());
        }

        /// <summary>
        /// Names are collected only from objects with threats and deduplicated across objects.
        /// </summary>
        public static IEnumerable<string> GetThreatNames(this AntivirusScannerResult scannerResult)
        {
            return GetThreats(scannerResult)
                .SelectMany(info => info.GetThreatNames())
                .Distinct();
        }

        public static string GetThreatNames(this AntivirusScannerResult scannerResult, string threatSeparator)
        {
            return scannerResult.GetThreatNames()
                                .JoinToString(threatSeparator);
        }

        public static bool ContainsErrors(this AntivirusScannerResult scannerResult)
        {
            return scannerResult.ObjectProcessingInfos.Any(info => info.IsErrorOccurred);
        }

        public static bool ContainsTimedOut(this AntivirusScannerResult scannerResult)
        {
            return scannerResult.ObjectProcessingInfos.Any(info => info.IsTimedOut);
        }

        public static bool ContainsAntivirusSpecificThreats(this AntivirusScannerResult scanResult)
        {
            return scanResult.CuredOrUncuredThreatsDetected() || scanResult.ContainsErrorsOrTimeouted();
        }

        #endregion Methods 

        #region Private Methods

        private static List<ObjectProcessingInfo> GetThreats(AntivirusScannerResult scannerResult)
        {
            return scannerResult.ObjectProcessingInfos.Where(info => info.ContainsThreats()).ToList();
        }

        #endregion
    }
}
