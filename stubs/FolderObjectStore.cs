// Stand-in for the product's object store: one file per object in a folder, named by the object's id.
using System;
using System.IO;

namespace Enterprise.ObjectStore
{
    public sealed class FolderObjectStore : IObjectStore
    {
        private readonly string _folder;

        public FolderObjectStore(string folder)
        {
            _folder = folder;
        }

        public IStoredObject OpenObject(Guid objectId)
        {
            return Open(objectId, FileMode.Open);
        }

        public IStoredObject CreateObject()
        {
            return Open(Guid.NewGuid(), FileMode.CreateNew);
        }

        private IStoredObject Open(Guid objectId, FileMode mode)
        {
            return new StoredObject(objectId, new FileStream(Path.Combine(_folder, objectId.ToString()), mode, FileAccess.ReadWrite, FileShare.ReadWrite));
        }

        private sealed class StoredObject : IStoredObject
        {
            public StoredObject(Guid id, Stream stream)
            {
                Id = id;
                Stream = stream;
            }

            public Guid Id { get; }

            public Stream Stream { get; }

            public void Dispose()
            {
                Stream.Dispose();
            }
        }
    }
}
