// Replacement of outside code that can't be had: the antivirus engine's interfaces and data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Enterprise.AmPDK.Interfaces
{
    public enum CleaningMode
    {
        TreateOnly
    }

    public enum ScanType
    {
        Regular,
        Test,
        Dump
    }

    public enum ContentFilteringDetectAction
    {
        None,
        Skip,
        Delete
    }

    public sealed class AntivirusScannerResult
    {
        public AntivirusScannerResult(IEnumerable<ObjectProcessingInfo> objectProcessingInfos)
        {
            ObjectProcessingInfos = objectProcessingInfos.ToArray();
        }

        public ObjectProcessingInfo[] ObjectProcessingInfos { get; }
    }

    public sealed class ObjectProcessingInfo
    {
        public ObjectProcessingInfo(string objectName)
        {
            ObjectName = objectName;
        }

        public string ObjectName { get; }
        public string AttachmentName { get; set; }
        public bool IsErrorOccurred { get; set; }
        public bool IsTimedOut { get; set; }
        public bool IsDeleted { get; set; }
        public List<ThreatInfo> Threats { get; } = new List<ThreatInfo>();
        public ContentFilteringPerRuleDetectInfo[] ContentFilteringPerRuleDetects { get; set; } = new ContentFilteringPerRuleDetectInfo[0];
        public ContentFilteringPerRuleExclusionInfo[] ContentFilteringPerRuleExclusions { get; set; } = new ContentFilteringPerRuleExclusionInfo[0];
    }

    public sealed class ThreatInfo
    {
        public string ThreatName { get; set; }
        public bool IsDisinfected { get; set; }
        public bool IsDetectedByKsn { get; set; }
    }

    public sealed class ContentFilteringPerRuleDetectInfo
    {
        public Guid RuleId { get; set; }
        public bool IsDetectedByMask { get; set; }
        public string TriggeredMask { get; set; }
        public bool IsDetectedByFormat { get; set; }
        public uint TriggeredFormatId { get; set; }
        public bool IsDetectedAsDocumentWithMacros { get; set; }
        public bool IsDetectedAsPasswordProtected { get; set; }
    }

    public sealed class ContentFilteringPerRuleExclusionInfo
    {
        public Guid RuleId { get; set; }
    }

    public sealed class ContentFilteringScanningParameters
    {
        public ContentFilteringScanningParameters(ICollection<string> masks, ICollection<uint> formatIds, bool detectDocumentsWithMacros, bool detectPasswordProtected, bool checkRootObject)
        {
            Masks = masks;
            FormatIds = formatIds;
            DetectDocumentsWithMacros = detectDocumentsWithMacros;
            DetectPasswordProtected = detectPasswordProtected;
            CheckRootObject = checkRootObject;
        }

        public ICollection<string> Masks { get; }
        public ICollection<uint> FormatIds { get; }
        public bool DetectDocumentsWithMacros { get; }
        public bool DetectPasswordProtected { get; }
        public bool CheckRootObject { get; }
    }

    public sealed class AntivirusScanningParameters
    {
        public AntivirusScanningParameters(CleaningMode cleaningMode, bool scanArchives, TimeSpan timeOut, TimeSpan udsTimeOut, bool useMaxDepth, int maxDepth, bool useUds, ICollection<string> excludeMasks)
        {
            CleaningMode = cleaningMode;
            ScanArchives = scanArchives;
            TimeOut = timeOut;
            UdsTimeOut = udsTimeOut;
            UseMaxDepth = useMaxDepth;
            MaxDepth = maxDepth;
            UseUds = useUds;
            ExcludeMasks = excludeMasks;
        }

        public CleaningMode CleaningMode { get; }
        public bool ScanArchives { get; }
        public TimeSpan TimeOut { get; }
        public TimeSpan UdsTimeOut { get; }
        public bool UseMaxDepth { get; }
        public int MaxDepth { get; }
        public bool UseUds { get; }
        public ICollection<string> ExcludeMasks { get; }
    }

    public sealed class ScanObjectDescriptor
    {
        public ScanObjectDescriptor(Guid objectId, ScanType scanType)
        {
            ObjectId = objectId;
            ScanType = scanType;
        }

        public Guid ObjectId { get; }
        public ScanType ScanType { get; }

        public static ScanObjectDescriptor CreateTestScan(Guid objectId)
        {
            return new ScanObjectDescriptor(objectId, ScanType.Test);
        }
    }

    public interface IAntivirusScanner
    {
        void Scan(Stream stream, ScanObjectDescriptor scanObjectDescriptor, AntivirusScanningParameters scanningParameters, ContentFilteringScanningParameters contentFilteringParameters, IAntivirusEngineResultBuilder resultBuilder);
    }

    public interface IAntivirusEngineResultBuilder
    {
        void OnDetected(string objectName, string attachmentName, ThreatInfo threatInfo);
        void OnError(string objectName);
        void OnTimeout(string objectName);
        void OnDisinfected(string objectName);
        void OnDeleted(string objectName);
        ContentFilteringDetectAction OnDetectedByMask(string objectName, string attachmentName, string mask, uint formatId);
        ContentFilteringDetectAction OnDetectedByFormat(string objectName, string attachmentName, uint formatId);
        ContentFilteringDetectAction OnDocumentWithMacrosDetected(string objectName, string attachmentName, uint formatId);
        ContentFilteringDetectAction OnPasswordProtected(string objectName, string attachmentName, uint formatId);
        AntivirusScannerResult Build();
    }
}
