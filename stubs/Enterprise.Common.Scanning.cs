// Replacement of outside code that can't be had: the product's common library.
namespace Enterprise.Common.Scanning
{
    public interface IEngineStatusProvider
    {
        bool CheckEngineIsInNormalMode();
    }
}
