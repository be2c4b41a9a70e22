/*
 * Scans each command-line file with a pooled antivirus scanner whose objects live in a temporary
 * folder store, then prints the results per file and per processed object. Arguments starting with
 * "--mask=" become the file masks of one content-filtering rule, and every other argument is a
 * file path. The engine's normal-mode status is checked once up front, and files are scanned only
 * if it is true. Each file is copied into a new stored object, which is scanned by id; a second
 * object's id is also passed, and its stream length is printed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antivirus.Adapters;

namespace Enterprise.Scanning.Antivirus.Examples
{
    public static class Program
    {
        /// <summary>
        /// Prefix that marks a mask argument; for example "--mask=*.exe" yields the mask "*.exe",
        /// because Substring drops the 7-character prefix.
        /// </summary>
        private const string MaskOption = "--mask=";

        public static void Main(string[] args)
        {
            // The store's folder is a fresh temporary subdirectory, removed recursively once
            // scanning ends.
            var folder = Directory.CreateTempSubdirectory("scan").FullName;
            var objectStore = new FolderObjectStore(folder);
            var memoryLog = new MemoryLog(Console.Error);
            using (var productScanner = new ProductAntivirusScanner(new AntivirusEngineStandIn(), objectStore, new AntivirusExclusionChecker(memoryLog), memoryLog))
            {
                // The pool holds exactly one decorated scanner, so every scan goes through that
                // single instance.
                var pool = new FixedObjectsPool<IProductAntivirusScanner>(new[] { new TestableProductAntivirusScannerDecorator(productScanner) });
                var scanner = new AntivirusScannerAdapterForPool(pool, TimeSpan.FromSeconds(5), new OutprocControllerState(), memoryLog);
                // Checked only once; when false, the filter in the loop below excludes every
                // argument and no file is scanned.
                var isInNormalMode = new AntivirusScannerStatusProvider(scanner, objectStore, memoryLog).CheckEngineIsInNormalMode();
                Console.WriteLine("Engine in normal mode: " + isInNormalMode);

                // One set of scanning parameters is shared by every file in this run.
                var scanningParameters = new AntivirusScanningParameters(CleaningMode.TreateOnly, true, TimeSpan.FromMinutes(1), TimeSpan.Zero, false, 0, false, new string[0]);
                var rule = new ContentFilteringPerRuleParameters
                           {
                               RuleId = Guid.NewGuid(),
                               DeleteDetectedObject = true,
                               FileMasks = args.Where(arg => arg.StartsWith(MaskOption)).Select(arg => arg.Substring(MaskOption.Length)).ToArray(),
                               FormatIds = new uint[0],
                               ExcludedFileMasks = new string[0],
                               ExcludedFormatIds = new uint[0]
                           };
                var contentFilteringParameters = new ContentFilteringParameters { PerRuleParameters = new[] { rule }, CheckRootObject = true };

                // Mask arguments are skipped here, since they only feed the rule's FileMasks.
                foreach (var file in args.Where(arg => isInNormalMode && !arg.StartsWith(MaskOption)))
                {
                    using (var storedObject = objectStore.CreateObject())
                    using (var copyObject = objectStore.CreateObject())
                    {
                        using (var input = File.OpenRead(file))
                        {
                            // The file's bytes must be in the stored object before the scan,
                            // because the scanner is given only the object's id.
                            input.CarryAll(storedObject.Stream);
                        }

                        var result = scanner.Scan(scanningParameters, contentFilteringParameters, new ScanObjectDescriptor(storedObject.Id, ScanType.Regular), copyObject.Id);
                        // A non-clean result lists its threat names joined with ", ".
                        Console.WriteLine(file + ": " + (result.IsClean() ? "clean" : "threats " + result.GetThreatNames(", ")));
                        foreach (var info in result.ObjectProcessingInfos)
                        {
                            Console.WriteLine(
                                $"  '{info.GetAttachmentPath()}': threats [{info.Threats.Select(threat => threat.ThreatName).JoinToString(", ")}], " +
                                $"disinfected {info.IsDisinfected()}, deleted {info.IsDeleted}, " +
                                $"detects by mask [{info.ContentFilteringPerRuleDetects.Where(detect => detect.IsDetectedByMask).Select(detect => detect.TriggeredMask).JoinToString(", ")}]");
                        }
                        // Runs after the scan, so the printed length is whatever the scan left in
                        // the copy object's stream.
                        Console.WriteLine($"  content updated {result.IsContentUpdated()}, copy length {copyObject.Stream.Length}");
                    }
                }
            }
            // Runs after the using block has disposed the scanner.
            Directory.Delete(folder, true);
        }
    }
}
