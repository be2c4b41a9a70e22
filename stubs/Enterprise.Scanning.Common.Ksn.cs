// Replacement of outside code that can't be had: the scanning common library.
namespace Enterprise.Scanning.Common.Ksn
{
    public interface IKsnStatisticsEnabledChecker
    {
    }
}
