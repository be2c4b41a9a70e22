/*
 * Extends the KSN statistics check with a query for whether UDS is enabled.
 */
using Enterprise.Scanning.Common.Ksn;

namespace Enterprise.Scanning.Antivirus
{
	public interface IAntivirusKsnStatisticsEnabledChecker : IKsnStatisticsEnabledChecker
	{
		bool IsUdsEnabled();
	}
}
