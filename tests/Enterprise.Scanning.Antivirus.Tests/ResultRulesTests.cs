/*
 * These tests check how the antivirus adapters combine per-rule content-filtering actions, track
 * threats through deletion, disinfection and timeout, inherit format exclusions into containers,
 * merge rule masks, name attachments and threats, pass time through the scanner pool, and resolve
 * environment variables. Each test builds real builders, converters or adapters from the TestData
 * helpers and asserts on what they return. The shared log is handed to every exclusion checker and
 * pool adapter. RecordingScanner stands in for a pooled scanner so the timeout it receives can be
 * inspected.
 */
using System;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Ksn;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;
using Enterprise.Eka.Interfaces;
using Enterprise.Scanning.Antivirus.Adapters;
using Xunit;
using static Enterprise.Scanning.Antivirus.Tests.TestData;

namespace Enterprise.Scanning.Antivirus.Tests
{
    public sealed class ResultRulesTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own log.
        /// </summary>
        private readonly MemoryLog _memoryLog = new MemoryLog(Console.Error);

        [Fact]
        public void StrongestActionIsSkipThenNoneThenDeleteWhenAllRulesDelete()
        {
            // This rule has no file masks and only excludes "*.exe", so all it can contribute is a
            // skip.
            var excludingRule = Rule(false);
            excludingRule.ExcludedFileMasks = new[] { "*.exe" };

            // The strongest action wins: an excluding rule gives Skip over everything; without it,
            // one keeping rule gives None over Delete; Delete results only when every rule
            // deletes.
            Assert.Equal(ContentFilteringDetectAction.Skip, DetectByMask(Rule(true, "*.exe"), Rule(false, "*.exe"), excludingRule));
            Assert.Equal(ContentFilteringDetectAction.None, DetectByMask(Rule(true, "*.exe"), Rule(false, "*.exe")));
            Assert.Equal(ContentFilteringDetectAction.Delete, DetectByMask(Rule(true, "*.exe"), Rule(true, "*.exe")));
        }

        [Fact]
        public void DeletingAContainerMarksWhatItHoldsAndDisinfectingPassesOverDeletedObjects()
        {
            // With no per-rule builders, only threat tracking is exercised.
            var builder = new AntivirusEngineResultBuilder(new ContentFilteringPerRuleResultBuilder[0]);
            var deletedThreat = new ThreatInfo { ThreatName = "deleted" };
            var curedThreat = new ThreatInfo { ThreatName = "cured" };
            builder.OnDetected("//box.zip//a.com", "a.com", deletedThreat);
            builder.OnDetected("//b.com", "b.com", curedThreat);

            builder.OnDeleted("//box.zip");
            // The asserts below show this reaches the threat on "//b.com" but leaves the threat of
            // the deleted object not disinfected.
            builder.OnDisinfected(string.Empty);

            Assert.True(builder.Build().ObjectProcessingInfos.Single(info => info.ObjectName == "//box.zip//a.com").IsDeleted);
            Assert.False(deletedThreat.IsDisinfected);
            Assert.True(curedThreat.IsDisinfected);
            Assert.True(builder.Build().HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected());
            // One timed-out object is enough to make the same result stop counting as fully
            // cleaned.
            builder.OnTimeout("//c.com");
            Assert.False(builder.Build().HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected());
        }

        [Fact]
        public void ExclusionByFormatIdIsInheritedByTheObjectsInside()
        {
            var rule = Rule(true, "*.exe");
            // The rule deletes "*.exe" but excludes objects whose format id is 7.
            rule.ExcludedFormatIds = new uint[] { 7 };
            var builder = new ContentFilteringPerRuleResultBuilder(rule, new AntivirusExclusionChecker(_memoryLog));

            Assert.Equal(ContentFilteringDetectAction.Skip, builder.OnDetectedByFormat("//box.zip", 7));
            Assert.Equal(ContentFilteringDetectAction.Skip, builder.OnDetectedByMask("//box.zip//a.exe", "*.exe", 0));
            Assert.Equal(ContentFilteringDetectAction.Delete, builder.OnDetectedByMask("//a.exe", "*.exe", 0));
            // Only the container itself is recorded as an exclusion, not the inner object.
            Assert.Equal(new[] { "//box.zip" }, builder.Build().Exclusions.Keys);
        }

        [Fact]
        public void ConverterMergesMasksAndFormatIdsWithTheExcludedOnesEachOnce()
        {
            var first = Rule(false, "*.exe", "*.doc");
            first.ExcludedFormatIds = new uint[] { 1 };
            var second = Rule(false, "*.exe");
            second.ExcludedFileMasks = new[] { "a.doc" };
            second.FormatIds = new uint[] { 1, 2 };

            // Masks come out in first-seen order with "*.exe" once, so the result is "*.exe",
            // "*.doc", then the excluded "a.doc"; format ids merge the excluded 1 with 1 and 2
            // into 1, 2.
            var parameters = ContentFilteringParametersConverter.Convert(new ContentFilteringParameters { PerRuleParameters = new[] { first, second } });

            Assert.Equal(new[] { "*.exe", "*.doc", "a.doc" }, parameters.Masks);
            Assert.Equal(new uint[] { 1, 2 }, parameters.FormatIds);
        }

        [Fact]
        public void ResultNamesTheAttachmentWithoutTheMailPartAndTheThreatsOnce()
        {
            // The bracketed mail part and "winmail.dat" precede the attachment, and the asserts
            // expect both to be dropped.
            var info = new ObjectProcessingInfo(@"//[From a@b.c][Date 1 Jan]\winmail.dat//report.zip//virus.com");
            info.Threats.Add(new ThreatInfo { ThreatName = "A" });
            var other = new ObjectProcessingInfo("//b.com");
            other.Threats.Add(new ThreatInfo { ThreatName = "B" });
            other.Threats.Add(new ThreatInfo { ThreatName = "A" });

            Assert.Equal("report.zip", info.GetAttachmentName());
            Assert.Equal("report.zip//virus.com", info.GetAttachmentPath());
            // "A" occurs on both objects but is listed once.
            Assert.Equal("A; B", new AntivirusScannerResult(new[] { info, other }).GetThreatNames("; "));
        }

        [Fact]
        public void PoolAdapterPassesTheTimeLeftAndAnswersTimeoutAndShutdown()
        {
            var scanner = new RecordingScanner();
            var state = new OutprocControllerState();
            // Both adapters share one controller state, so setting shutdown later affects them
            // alike.
            var adapter = new AntivirusScannerAdapterForPool(new FixedObjectsPool<IProductAntivirusScanner>(new[] { scanner }), TimeSpan.FromSeconds(5), state, _memoryLog);
            var emptyPoolAdapter = new AntivirusScannerAdapterForPool(new FixedObjectsPool<IProductAntivirusScanner>(new IProductAntivirusScanner[0]), TimeSpan.FromSeconds(5), state, _memoryLog);

            adapter.ScanWithoutCopy(Parameters(TimeSpan.FromMinutes(1)), null, null);
            // The scanner must receive at most the one minute given, less any time spent getting
            // it from the pool.
            Assert.InRange(scanner.TimeOut, TimeSpan.FromSeconds(50), TimeSpan.FromMinutes(1));
            // With no scanner to take, a 50 ms budget ends in a single object marked timed out.
            Assert.True(Assert.Single(emptyPoolAdapter.ScanWithoutCopy(Parameters(TimeSpan.FromMilliseconds(50)), null, null).ObjectProcessingInfos).IsTimedOut);
            state.IsShutdownInProgress = true;
            // During shutdown the adapter returns no object infos even though a scanner is
            // available.
            Assert.Empty(adapter.ScanWithoutCopy(Parameters(TimeSpan.FromMinutes(1)), null, null).ObjectProcessingInfos);
        }

        [Fact]
        public void EnvironmentAsksTheEkaEnvironmentThenTheBaseThenItsOwnTable()
        {
            var environment = new AntivirusEnvironment(Guid.NewGuid(), new KsnPathProvider(), "bases", "data", "product", "temp", new KsnProductInfo(), "1.2.3", new ProcessEkaEnvironment(), "queue");
            // Set as a process variable so the EKA environment can answer first.
            Environment.SetEnvironmentVariable("KLAVA_STORAGE_PATH", "from eka");
            try
            {
                Assert.True(environment.ExpandEnvironmentVariable("%KLAVA_STORAGE_PATH%", out var fromEka));
                Assert.Equal("from eka", fromEka);
            }
            finally
            {
                Environment.SetEnvironmentVariable("KLAVA_STORAGE_PATH", null);
            }
            // Answered from the base with the version passed to the constructor.
            Assert.True(environment.ExpandEnvironmentVariable("%ProductVersion%", out var fromBase));
            Assert.Equal("1.2.3", fromBase);
            Assert.True(environment.ExpandEnvironmentVariable("%KLAVA_STORAGE_PATH%", out var fromTable));
            // "bases" is the value given to the constructor, now supplied by the table.
            Assert.Equal("bases", fromTable);
            Assert.False(environment.ExpandEnvironmentVariable("%Unknown%", out var unknown));
            // An unknown name yields false and an empty string rather than null.
            Assert.Equal(string.Empty, unknown);
        }

        private ContentFilteringDetectAction DetectByMask(params ContentFilteringPerRuleParameters[] rules)
        {
            // Each rule gets its own builder and exclusion checker; the engine builder combines
            // their answers for "//a.exe" matched by "*.exe".
            var builders = rules.Select(rule => new ContentFilteringPerRuleResultBuilder(rule, new AntivirusExclusionChecker(_memoryLog))).ToArray();
            return new AntivirusEngineResultBuilder(builders).OnDetectedByMask("//a.exe", "a.exe", "*.exe", 0);
        }

        private sealed class RecordingScanner : IProductAntivirusScanner
        {
            /// <summary>
            /// Holds the timeout from the last ScanWithoutCopy call so the test can check what the
            /// pool adapter passed on.
            /// </summary>
            public TimeSpan TimeOut { get; private set; }

            public AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor)
            {
                TimeOut = scanningParameters.TimeOut;
                return new AntivirusScannerResult(new ObjectProcessingInfo[0]);
            }

            public AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy)
            {
                // The tests only call ScanWithoutCopy.
                throw new NotSupportedException();
            }
        }
    }
}
