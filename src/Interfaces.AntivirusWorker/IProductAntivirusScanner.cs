/*
 * WCF service contract for a scanner, with two operations returning an AntivirusScannerResult.
 */
using System;
using Enterprise.AmPDK.Interfaces;
using System.ServiceModel;

namespace Enterprise.Scanning.Antivirus
{
    [ServiceContract]
    public interface IProductAntivirusScanner
    {
        [OperationContract]
		AntivirusScannerResult ScanWithoutCopy(
			AntivirusScanningParameters scanningParameters,
			ContentFilteringParameters contentFilteringParameters,
			ScanObjectDescriptor scanObjectDescriptor);

		/// <summary>
		/// Takes the same arguments as ScanWithoutCopy plus the Guid modifiedCopy.
		/// </summary>
		[OperationContract]
		AntivirusScannerResult Scan(
			AntivirusScanningParameters scanningParameters,
			ContentFilteringParameters contentFilteringParameters,
			ScanObjectDescriptor scanObjectDescriptor,
			Guid modifiedCopy);
    }
}
