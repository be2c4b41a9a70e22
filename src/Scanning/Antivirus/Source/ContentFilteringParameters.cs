/*
 * Serializable content-filtering settings for one scan: the rules and a root-object flag. The
 * scanner and the converter read PerRuleParameters without null checks, so it must be set.
 */
using System.Runtime.Serialization;

namespace Enterprise.Scanning.Antivirus
{
    [DataContract]
    public sealed class ContentFilteringParameters
    {
        [DataMember]
        public ContentFilteringPerRuleParameters[] PerRuleParameters { get; set; }

        [DataMember]
        public bool CheckRootObject { get; set; }

        public override string ToString()
        {
            return
                $"{nameof(PerRuleParameters)}: {PerRuleParameters}, " +
                $"{nameof(CheckRootObject)}: {CheckRootObject}";
        }
    }
}
