// Replacement of outside code that can't be had: the object store's interfaces.
using System;
using System.IO;

namespace Enterprise.ObjectStore
{
    public interface IObjectStore
    {
        IStoredObject OpenObject(Guid objectId);

        IStoredObject CreateObject();
    }

    public interface IStoredObject : IDisposable
    {
        Guid Id { get; }

        Stream Stream { get; }
    }
}
