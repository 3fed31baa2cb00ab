// Part of the stand-in for the platform: the error of a profile that can't be read.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public class ProfileLoadException : Exception
    {
        public ProfileLoadException(string stMessage, Exception innerException)
            : base(stMessage, innerException)
        {
        }
    }
}
