/*
 * Checks that the antivirus engine works by scanning a small fixed payload end to end.
 * CheckEngineIsInNormalMode runs IsScannerServiceable under
 * ExceptionHandling.CriticalExceptionSafeHandle, whose handler logs the exception and reports
 * false. IsScannerServiceable creates two store objects, writes the test bytes into the first, and
 * scans it with an empty content-filtering rule set, passing the second as the modified copy.
 */
using System;
using System.IO;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Scanning;
using Enterprise.ObjectStore;

namespace Enterprise.Scanning.Antivirus
{
    public sealed class AntivirusScannerStatusProvider : IEngineStatusProvider
    {
        private static readonly TimeSpan ScanningTimeout = TimeSpan.FromMinutes(3);
        private static readonly TimeSpan UdsTimeout = TimeSpan.FromSeconds(5);
        private static readonly string[] ExcludeMasks = new string[0];
        private readonly ISupportInformationLogger _logger;
        private readonly IProductAntivirusScanner _antivirusScanner;
        private readonly IObjectStore _objectStore;
        /// <summary>
        /// Payload scanned by every health check; the short constructor uses the UTF-8 bytes of
        /// DefaultScanningMessage, and the long one lets callers supply other data.
        /// </summary>
        private readonly byte[] _scanningData;

        private const string DefaultScanningMessage = "Test antivirus scanning message";
        const int OneLevel = 1;

        public AntivirusScannerStatusProvider(IProductAntivirusScanner antivirusScanner, IObjectStore objectStore, ISupportInformationLogger logger)
            : this(antivirusScanner, objectStore, logger, System.Text.Encoding.UTF8.GetBytes(DefaultScanningMessage))
        {
        }

        public AntivirusScannerStatusProvider(IProductAntivirusScanner antivirusScanner, IObjectStore objectStore, ISupportInformationLogger logger, byte[] testScanningData)
        {
            _antivirusScanner = antivirusScanner;
            _objectStore = objectStore;
            _scanningData = testScanningData;
            _logger = logger;
        }

        public bool CheckEngineIsInNormalMode()
        {
            return ExceptionHandling.CriticalExceptionSafeHandle(IsScannerServiceable, (exception) =>
            {
                _logger.Log("Error during antivirus scanner workability testing: " + Environment.NewLine + exception);
                return false;
            });
        }

        private bool IsScannerServiceable()
        {
            using (var scanningData = new MemoryStream(_scanningData))
            {
                using (var objectForScanning = _objectStore.CreateObject())
                {
                    // Created empty and passed as the modified-copy id that Scan requires; it is
                    // disposed together with the other objects when the check ends.
                    using (var cachedObject = _objectStore.CreateObject())
                    {
                        // The test bytes are put into the object to be scanned before the scan
                        // parameters are built.
                        scanningData.CarryAll(objectForScanning.Stream);

                        var antivirusScanningParameters = new AntivirusScanningParameters(
                            CleaningMode.TreateOnly, true, ScanningTimeout, UdsTimeout, false, OneLevel, false, ExcludeMasks);
                        // No content-filtering rules are given, so the check exercises the engine
                        // alone.
                        var scanningResult = _antivirusScanner.Scan(antivirusScanningParameters, new ContentFilteringParameters { PerRuleParameters = new ContentFilteringPerRuleParameters[0] }, ScanObjectDescriptor.CreateTestScan(objectForScanning.Id), cachedObject.Id);
                        // Healthy only when the result has neither errors nor a timeout.
                        return !scanningResult.ContainsErrorsOrTimeouted();
                    }
                }
            }
        }
    }
}
