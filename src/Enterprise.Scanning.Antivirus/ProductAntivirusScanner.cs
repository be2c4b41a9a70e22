/*
 * Scans an object from the object store with the antivirus engine, either reading the stored
 * stream directly or pairing it with a second stored object through CopyOnWriteStreamAdapter. Both
 * public scan paths take the same lock, check disposal, open the store objects and pass the stream
 * to ScanCore. ScanCore converts the content-filtering settings into engine parameters, creates
 * one per-rule result builder per rule, runs the engine and builds the result. Dispose takes the
 * same lock, so it cannot run while a scan is in progress.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Interop;
using Enterprise.Common.PostMortemDebugging;
using Enterprise.ObjectStore;

namespace Enterprise.Scanning.Antivirus
{
    public sealed class ProductAntivirusScanner : IProductAntivirusScanner, IDisposable
    {
        private readonly DisposedObjectGuard _disposedGuard;
        private readonly IAntivirusScanner _antivirusScanner;
        private readonly IObjectStore _objectStore;
        private readonly IAntivirusExclusionChecker _exclusionChecker;
        private readonly IMemoryLogFlusher _memoryLogFlusher;
        /// <summary>
        /// Shared by both scan methods and Dispose, so scans run one at a time and the disposal
        /// check inside each scan cannot race with Dispose.
        /// </summary>
        private readonly object _locker = new object();

        public ProductAntivirusScanner(
            IAntivirusScanner antivirusScanner,
            IObjectStore objectStore,
            IAntivirusExclusionChecker exclusionChecker,
            IMemoryLogFlusher memoryLogFlusher)
        {
            _disposedGuard = new DisposedObjectGuard(this, true);
            _antivirusScanner = antivirusScanner;
            _objectStore = objectStore;
            _exclusionChecker = exclusionChecker;
            _memoryLogFlusher = memoryLogFlusher;
        }

        public AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor)
        {
            lock (_locker)
            {
                _disposedGuard.CheckDisposedObjectAccess();
                // The store object is disposed when ScanCore returns or throws, so the stream must
                // not be kept past this call.
                using (var requestedObject = _objectStore.OpenObject(scanObjectDescriptor.ObjectId))
                {
                    return ScanCore(scanningParameters, contentFilteringParameters, scanObjectDescriptor, requestedObject.Stream);
                }
            }            
        }

        public AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy)
        {
            lock (_locker)
            {
                _disposedGuard.CheckDisposedObjectAccess();
                using (var requestedObject = _objectStore.OpenObject(scanObjectDescriptor.ObjectId))
                {
                    using (var cachedObject = _objectStore.OpenObject(modifiedCopy))
                    {
                        // The nested usings dispose the adapter first, then the copy, then the
                        // original, once the scan finishes.
                        using (var copyOnWriteStreamAdapter = new CopyOnWriteStreamAdapter(requestedObject.Stream, cachedObject.Stream))
                        {
                            return ScanCore(scanningParameters, contentFilteringParameters, scanObjectDescriptor, copyOnWriteStreamAdapter);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_locker)
            {                
                // Only the engine is released here; the store, exclusion checker and log flusher
                // are not disposed by this class.
                _disposedGuard.DisposeOnce(() => _antivirusScanner.DisposeIfDisposable());
            }
        }

        private AntivirusScannerResult ScanCore(AntivirusScanningParameters antivirusScanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor, Stream objectStream)
        {
            // A null PerRuleParameters makes this conversion throw before any scan starts.
            var contentFilteringScanningParameters = ContentFilteringParametersConverter.Convert(contentFilteringParameters);
            // One builder per rule, all sharing the same exclusion checker; an empty rule list
            // gives an empty array.
            var ruleResultBuilders = contentFilteringParameters.PerRuleParameters.Select(parameters => new ContentFilteringPerRuleResultBuilder(parameters, _exclusionChecker)).ToArray();
            var engineResultBuilder = new AntivirusEngineResultBuilder(ruleResultBuilders);
            // The engine is given the result builder, which carries the per-rule builders, and
            // Build is called only after Scan returns.
            _antivirusScanner.Scan(objectStream, scanObjectDescriptor, antivirusScanningParameters, contentFilteringScanningParameters, engineResultBuilder);
            var scannerResult = engineResultBuilder.Build();
            // Buffered memory logs are flushed only when the result has errors.
            if (scannerResult.ContainsErrors())
            {
                _memoryLogFlusher.Flush();
            }

            return scannerResult;
        }
    }
}
