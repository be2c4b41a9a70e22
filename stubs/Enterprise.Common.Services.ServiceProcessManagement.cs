// Replacement of outside code that can't be had: the product's common library.
namespace Enterprise.Common.Services.ServiceProcessManagement
{
    public interface IOutprocControllerStateProvider
    {
        bool IsShutdownInProgress { get; }
    }
}
