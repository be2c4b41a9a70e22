/*
 * Serializable settings of one content-filtering rule: its id, whether hits are deleted, which
 * masks and format ids it detects or excludes, and whether documents with macros and
 * password-protected objects count as hits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Enterprise.Scanning.Antivirus
{
    [DataContract]
    public sealed class ContentFilteringPerRuleParameters
    {
        [DataMember]
        public Guid RuleId { get; set; }

        /// <summary>
        /// When true, a hit under this rule returns Delete to the engine instead of None.
        /// </summary>
        [DataMember]
        public bool DeleteDetectedObject { get; set; }

        [DataMember]
        public bool IsFilteringByDocumentsWithMacrosEnabled { get; set; }

        [DataMember]
        public bool IsFilteringByPasswordProtectedEnabled { get; set; }

        /// <summary>
        /// The four collections are read by the converter and the per-rule result builder without
        /// null checks, so each must be set, even if empty.
        /// </summary>
        [DataMember]
        public ICollection<String> FileMasks { get; set; }

        [DataMember]
        public ICollection<UInt32> FormatIds { get; set; }

        [DataMember]
        public ICollection<String> ExcludedFileMasks { get; set; }

        [DataMember]
        public ICollection<UInt32> ExcludedFormatIds { get; set; }

        public override string ToString()
        {
            return
                $"{nameof(RuleId)}: {RuleId}, {nameof(DeleteDetectedObject)}: {DeleteDetectedObject}, " +
                $"{nameof(IsFilteringByDocumentsWithMacrosEnabled)}: {IsFilteringByDocumentsWithMacrosEnabled}, " +
                $"{nameof(IsFilteringByPasswordProtectedEnabled)}: {IsFilteringByPasswordProtectedEnabled}, " +
                $"{nameof(FileMasks)}: {FileMasks}, {nameof(FormatIds)}: {FormatIds}, " +
                $"{nameof(ExcludedFileMasks)}: {ExcludedFileMasks}, " +
                $"{nameof(ExcludedFormatIds)}: {ExcludedFormatIds}";
        }
    }
}
