// Part of the stand-in for the platform: an operation that the user cancelled (PELTELOR.ElreVia.Core, where
// its callers find it with or without Core.Objects).
using System;

namespace PELTELOR.ElreVia.Core
{
    public class CancelledByUserException : Exception
    {
        public CancelledByUserException() : base("Cancelled by the user.") { }
    }
}
