using System;
using System.IO;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Logging;
using Enterprise.ObjectStore;
using Xunit;
using static Enterprise.Scanning.Antivirus.Tests.TestData;

namespace Enterprise.Scanning.Antivirus.Tests
{
    public sealed class ProductAntivirusScannerTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder under the system temp path, so
        /// repeated or parallel runs never write into the same place.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("scanner-tests").FullName;
        private readonly StringWriter _flushedLog = new StringWriter();
        private readonly MemoryLog _memoryLog;
        private readonly FolderObjectStore _objectStore;
        private readonly ProductAntivirusScanner _scanner;

        public ProductAntivirusScannerTests()
        {
            _memoryLog = new MemoryLog(_flushedLog);
            _objectStore = new FolderObjectStore(_folder);
            _scanner = new ProductAntivirusScanner(new AntivirusEngineStandIn(), _objectStore, new AntivirusExclusionChecker(_memoryLog), _memoryLog);
        }

        public void Dispose()
        {
            _scanner.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ScanWithoutCopyNamesTheInfectedEntryByItsPath()
        {
            var result = ScanWithoutCopy(Zip(("clean.txt", Text("hello")), ("docs/eicar.com", Eicar)), Rules(), TimeSpan.FromMinutes(1));

            var infected = Assert.Single(result.GetInfectedOrSuspicious());
            Assert.Equal("docs//eicar.com", infected.GetAttachmentPath());
            Assert.Equal("EICAR-Test-File", result.GetThreatNames(", "));
        }

        [Fact]
        public void ScanIntoCopyCuresTheCopyAndLeavesTheOriginal()
        {
            var content = Text("head ").Concat(Eicar).ToArray();
            var objectId = Store(content);
            using (var copy = _objectStore.CreateObject())
            {
                var result = _scanner.Scan(Parameters(TimeSpan.FromMinutes(1)), Rules(), new ScanObjectDescriptor(objectId, ScanType.Regular), copy.Id);

                Assert.True(result.HasAtLeastOneVirusAndAllFoundVirusesAreRemovedOrDisinfected());
                Assert.True(result.IsContentUpdated());
                Assert.Equal(Text("head " + new string(' ', Eicar.Length)), ReadAll(copy.Stream));
            }
            using (var original = _objectStore.OpenObject(objectId))
            {
                Assert.Equal(content, ReadAll(original.Stream));
            }
        }

        [Fact]
        public void ContentFilteringDeletesByMaskAndKeepsWhatARuleExcludes()
        {
            // Both rules share a mask, so a.exe is detected by each of them in rule order. The
            // second rule lists b.exe as excluded, so the asserts expect b.exe to keep only the
            // first rule's detect, to get one exclusion entry and not to be deleted.
            var deletingRule = Rule(true, "*.exe");
            var excludingRule = Rule(true, "*.exe");
            excludingRule.ExcludedFileMasks = new[] { "b.exe" };

            var result = ScanWithoutCopy(Zip(("a.exe", Text("a")), ("b.exe", Text("b"))), Rules(deletingRule, excludingRule), TimeSpan.FromMinutes(1));

            var deleted = result.ObjectProcessingInfos.Single(info => info.GetAttachmentName() == "a.exe");
            var excluded = result.ObjectProcessingInfos.Single(info => info.GetAttachmentName() == "b.exe");
            Assert.True(deleted.IsDeleted);
            Assert.All(deleted.ContentFilteringPerRuleDetects, detect => Assert.Equal("*.exe", detect.TriggeredMask));
            Assert.Equal(new[] { deletingRule.RuleId, excludingRule.RuleId }, deleted.ContentFilteringPerRuleDetects.Select(detect => detect.RuleId));
            Assert.False(excluded.IsDeleted);
            Assert.Equal(deletingRule.RuleId, Assert.Single(excluded.ContentFilteringPerRuleDetects).RuleId);
            Assert.Equal(excludingRule.RuleId, Assert.Single(excluded.ContentFilteringPerRuleExclusions).RuleId);
        }

        [Fact]
        public void ContentFilteringDetectsByFormatMacrosAndPasswordProtection()
        {
            var rule = Rule(false);
            rule.FormatIds = new uint[] { 0x00905A4D };
            rule.IsFilteringByDocumentsWithMacrosEnabled = true;
            rule.IsFilteringByPasswordProtectedEnabled = true;
            var zip = Zip(("report.docm", Zip(("word/vbaProject.bin", Text("macro")))), ("tool.dll", new byte[] { 0x4D, 0x5A, 0x90, 0x00 }), ("secret.txt", Text("secret")));
            MarkLastEntryEncrypted(zip);

            var result = ScanWithoutCopy(zip, Rules(rule), TimeSpan.FromMinutes(1));

            Assert.True(Detects(result, "secret.txt").ContainsDetectsAsPasswordProtected());
            Assert.True(Detects(result, "report.docm").ContainsDetectsAsDocumentWithMacros());
            Assert.Equal(0x00905A4Du, Assert.Single(Detects(result, "tool.dll").ContentFilteringPerRuleDetects).TriggeredFormatId);
        }

        [Fact]
        public void UnreadableArchiveGivesAnErrorAndFlushesTheMemoryLog()
        {
            _memoryLog.Log("kept until an error");

            var result = ScanWithoutCopy(Text("PK\u0003\u0004 not a zip"), Rules(), TimeSpan.FromMinutes(1));

            Assert.True(result.ContainsErrors());
            Assert.Contains("kept until an error", _flushedLog.ToString());
        }

        [Fact]
        public void ZeroTimeLimitGivesATimedOutResult()
        {
            var result = ScanWithoutCopy(Eicar, Rules(), TimeSpan.Zero);

            Assert.True(result.ContainsTimedOut());
            Assert.True(result.IsClean());
        }

        [Fact]
        public void HealthCheckIsTrueOverAWorkingScannerAndFalseWithALoggedLineOnceItThrows()
        {
            var statusProvider = new AntivirusScannerStatusProvider(_scanner, _objectStore, _memoryLog);
            Assert.True(statusProvider.CheckEngineIsInNormalMode());

            // Dispose runs again in the test class's Dispose, so this test needs a second Dispose
            // of the scanner to be harmless.
            _scanner.Dispose();

            Assert.False(statusProvider.CheckEngineIsInNormalMode());
            // The failed check only logs into memory, so the log is flushed here before its text
            // is searched.
            _memoryLog.Flush();
            Assert.Contains(nameof(ObjectDisposedException), _flushedLog.ToString());
        }

        [Fact]
        public void DecoratorFailsARegularScanOnRequestAndLetsADumpScanThrough()
        {
            var decorator = new TestableProductAntivirusScannerDecorator(_scanner);
            var objectId = Store(Text("hello"));
            Environment.SetEnvironmentVariable("ENTERPRISE_TEST_FAILURE", "requested failure");
            try
            {
                var failure = Assert.Throws<InvalidOperationException>(() => decorator.ScanWithoutCopy(Parameters(TimeSpan.FromMinutes(1)), Rules(), new ScanObjectDescriptor(objectId, ScanType.Regular)));
                Assert.Equal("requested failure", failure.Message);
                Assert.True(decorator.ScanWithoutCopy(Parameters(TimeSpan.FromMinutes(1)), Rules(), new ScanObjectDescriptor(objectId, ScanType.Dump)).IsClean());
            }
            finally
            {
                // Setting null removes the variable, so later scans in the same process don't
                // fail.
                Environment.SetEnvironmentVariable("ENTERPRISE_TEST_FAILURE", null);
            }
        }

        private static ObjectProcessingInfo Detects(AntivirusScannerResult result, string attachmentName)
        {
            // Single throws when no info or more than one info has this attachment name, which
            // also fails the test.
            return result.ObjectProcessingInfos.Single(info => info.GetAttachmentName() == attachmentName);
        }

        private static ContentFilteringParameters Rules(params ContentFilteringPerRuleParameters[] rules)
        {
            return new ContentFilteringParameters { PerRuleParameters = rules };
        }

        private static byte[] ReadAll(Stream stream)
        {
            var content = new MemoryStream();
            // Rewinds first, since a stream that was just written or scanned may sit at its end.
            stream.Position = 0;
            stream.CopyTo(content);
            return content.ToArray();
        }

        private Guid Store(byte[] content)
        {
            // CreateObject opens a new file named by a fresh Guid with FileMode.CreateNew; the
            // using closes it before the scanner opens the same object by id.
            using (var storedObject = _objectStore.CreateObject())
            {
                storedObject.Stream.Write(content);
                return storedObject.Id;
            }
        }

        private AntivirusScannerResult ScanWithoutCopy(byte[] content, ContentFilteringParameters rules, TimeSpan timeOut)
        {
            return _scanner.ScanWithoutCopy(Parameters(timeOut), rules, new ScanObjectDescriptor(Store(content), ScanType.Regular));
        }
    }
}
