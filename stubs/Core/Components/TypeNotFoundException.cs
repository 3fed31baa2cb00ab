// Part of the stand-in for the platform: the errors of creating an instance by its TypeGuid: no loaded
// plug-in has the type; a plug-in's version constraint is missing.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public class TypeNotFoundException : ArgumentException
    {
        public TypeNotFoundException(string stMessage) : base(stMessage)
        {
        }
    }

    public class MissingVersionConstraintException : Exception
    {
        public MissingVersionConstraintException(string stMessage) : base(stMessage)
        {
        }
    }
}
