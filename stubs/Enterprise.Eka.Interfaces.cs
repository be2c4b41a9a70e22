// Replacement of outside code that can't be had: the format recognizer's interfaces.
namespace Enterprise.Eka.Interfaces
{
    public interface IEkaEnvironment
    {
        bool ExpandEnvironmentVariable(string variableName, out string result);
    }
}
