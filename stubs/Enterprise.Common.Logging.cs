// Replacement of outside code that can't be had: the product's common library.
namespace Enterprise.Common.Logging
{
    public interface IComponentLogger
    {
        void WriteVerbose(string message);
    }

    public interface ISupportInformationLogger
    {
        void Log(string message);
    }
}
