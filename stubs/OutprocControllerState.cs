// Stand-in for the product's service process controller: a settable shutdown flag.
namespace Enterprise.Common.Services.ServiceProcessManagement
{
    public sealed class OutprocControllerState : IOutprocControllerStateProvider
    {
        public bool IsShutdownInProgress { get; set; }
    }
}
