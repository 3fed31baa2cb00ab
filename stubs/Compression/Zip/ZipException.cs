// Part of the stand-in for the platform: the zip library's error for an archive it can't read.
using System;

namespace PELTELOR.ElreVia.Compression.Zip
{
    public class ZipException : ApplicationException
    {
        public ZipException(string stMessage, Exception inner)
            : base(stMessage, inner)
        {
        }
    }
}
