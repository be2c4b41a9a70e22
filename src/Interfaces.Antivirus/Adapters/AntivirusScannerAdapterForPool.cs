/*
 * Forwards antivirus scan calls to scanners borrowed from an object pool, through the
 * shutdown-tolerant pool adapter base. Both public scan methods funnel into ExecuteScan, which
 * passes the base Execute the caller's scan timeout, an infrastructure timeout fixed at
 * construction, and two prebuilt fallback results. Because the adapter implements the same scanner
 * interface it wraps, callers can use it in place of a single scanner.
 */
using System;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;

namespace Enterprise.Scanning.Antivirus.Adapters
{
	public sealed class AntivirusScannerAdapterForPool : TolerantToShutdownObjectsPoolAdapterBase<IProductAntivirusScanner>, IProductAntivirusScanner
	{
		/// <summary>
		/// Set once in the constructor and passed to every Execute call alongside the per-request
		/// TimeOut.
		/// </summary>
		private readonly TimeSpan _antivirusInfrastructureTimeout;

		public AntivirusScannerAdapterForPool(
			IObjectsPool<IProductAntivirusScanner> objectsPool,
			TimeSpan antivirusInfrastructureTimeout,
			IOutprocControllerStateProvider outprocControllerStateProvider,
			ISupportInformationLogger supportInformationLogger)
			: base(objectsPool, outprocControllerStateProvider, supportInformationLogger)
		{
			_antivirusInfrastructureTimeout = antivirusInfrastructureTimeout;
		}

		public AntivirusScannerResult ScanWithoutCopy(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor)
		{
			// The extra arguments are captured by the lambda unchanged; only the scanning
			// parameters are rebuilt for each call.
			return ExecuteScan(scanningParameters, (pars, scanner) => scanner.ScanWithoutCopy(pars, contentFilteringParameters, scanObjectDescriptor));
		}

		public AntivirusScannerResult Scan(AntivirusScanningParameters scanningParameters, ContentFilteringParameters contentFilteringParameters, ScanObjectDescriptor scanObjectDescriptor, Guid modifiedCopy)
		{
			return ExecuteScan(scanningParameters, (pars, scanner) => scanner.Scan(pars, contentFilteringParameters, scanObjectDescriptor, modifiedCopy));
		}

		private AntivirusScannerResult ExecuteScan(AntivirusScanningParameters scanningParameters, Func<AntivirusScanningParameters, IProductAntivirusScanner, AntivirusScannerResult> scan)
		{
			// Execute supplies the pooled adaptee and a remaining-time value; the parameters are
			// copied field by field with that value replacing the original TimeOut.
			return Execute(
				(adaptee, remainingTime) =>
					scan(new AntivirusScanningParameters(scanningParameters.CleaningMode, scanningParameters.ScanArchives, remainingTime, scanningParameters.UdsTimeOut, scanningParameters.UseMaxDepth, scanningParameters.MaxDepth, scanningParameters.UseUds, scanningParameters.ExcludeMasks), adaptee),
				scanningParameters.TimeOut,
				_antivirusInfrastructureTimeout,
				new AntivirusScannerResult(Enumerable.Empty<ObjectProcessingInfo>()),
				new AntivirusScannerResult(new[]
											{
												new ObjectProcessingInfo(string.Empty)
													{
														// Two fallback results go to the base: an empty
														// list, and a single entry with an empty object name
														// marked as timed out.
														IsTimedOut = true
													}
											}));
		}
	}
}
