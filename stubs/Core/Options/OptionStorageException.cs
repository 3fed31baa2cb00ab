// Part of the stand-in for the platform: the errors of the option storage when it loads or saves a root.
using System;
using System.IO;

namespace PELTELOR.ElreVia.Core.Options
{
    public class OptionStorageException : Exception
    {
        private readonly OptionRoot _root;
        private readonly Stream _stream;

        public OptionStorageException(string stMessage, OptionRoot root, Stream stream, Exception innerException)
            : base(stMessage, innerException)
        {
            _root = root;
            _stream = stream;
        }

        public OptionRoot Root
        {
            get { return _root; }
        }

        public Stream Stream
        {
            get { return _stream; }
        }
    }

    public class OptionStorageLoadException : OptionStorageException
    {
        public OptionStorageLoadException(OptionRoot root, Stream stream, Exception innerException)
            : base("The options of root " + root + " could not be loaded: " + (innerException != null ? innerException.Message : ""), root, stream, innerException)
        {
        }
    }

    public class OptionStorageSaveException : OptionStorageException
    {
        public OptionStorageSaveException(OptionRoot root, Stream stream, Exception innerException)
            : base("The options of root " + root + " could not be saved: " + (innerException != null ? innerException.Message : ""), root, stream, innerException)
        {
        }
    }
}
