// Stand-in for the Windows Runtime's file access, which exists only on
// Windows: a StorageFile opens a local file for reading.
using System;
using System.IO;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read
    }

    public sealed class StorageFile
    {
        private readonly string path;

        private StorageFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// This stub never checks the path, unlike Windows, which fails here for a missing file;
        /// here the failure comes later, from File.OpenRead in OpenAsync.
        /// </summary>
        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return new AsyncOperation<StorageFile>(() => new StorageFile(path));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return new AsyncOperation<IRandomAccessStream>(() => new FileRandomAccessStream(File.OpenRead(path)));
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
        Stream Content { get; }
    }

    internal sealed class FileRandomAccessStream : IRandomAccessStream
    {
        public FileRandomAccessStream(Stream content)
        {
            Content = content;
        }

        public Stream Content { get; }

        public void Dispose()
        {
            Content.Dispose();
        }
    }
}
