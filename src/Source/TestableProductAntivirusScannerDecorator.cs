/*
 * Wraps another IProductAntivirusScanner and forwards both scan calls to it unchanged. Before
 * forwarding, it calls TestProductFailuresCreator.CreateFailureOnRequestIfTestModeIsOn unless the
 * scan type is Dump.
 */
using System;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Ksn;

namespace Enterprise.Scanning.Antivirus
{
    public sealed class TestableProductAntivirusScannerDecorator : IProductAntivirusScanner
    {
        private readonly IProductAntivirusScanner _decoratedScanner;

        public TestableProductAntivirusScannerDecorator(IProductAntivirusScanner decoratedScanner)
        {
            _decoratedScanner = decoratedScanner;
        }

        public AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor)
        {
            // Dump scans bypass the failure hook; if the hook throws, the wrapped scanner is never
            // called.
            if (scanObjectDescriptor.ScanType != ScanType.Dump)
                TestProductFailuresCreator.CreateFailureOnRequestIfTestModeIsOn();

            return _decoratedScanner.ScanWithoutCopy(scanningParameters, contentFilteringParameters, scanObjectDescriptor);
        }

        public AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy)
        {
            // Same hook as in ScanWithoutCopy, so both entry points behave alike when failures are
            // requested.
            if (scanObjectDescriptor.ScanType != ScanType.Dump)
                TestProductFailuresCreator.CreateFailureOnRequestIfTestModeIsOn();
        
            return _decoratedScanner.Scan(scanningParameters, contentFilteringParameters, scanObjectDescriptor, modifiedCopy);
        }
    }
}
