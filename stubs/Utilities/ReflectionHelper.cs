// Part of the stand-in for the platform: ReflectionHelper, which tests by name whether a type or an
// object implements an interface (the name is the interface's full name, as typeof(I).FullName).
using System;

namespace PELTELOR.ElreVia.Utilities
{
    public static class ReflectionHelper
    {
        public static bool CheckImplementsInterface(Type type, string stInterfaceName)
        {
            if (type == null || stInterfaceName == null)
                return false;
            return type.GetInterface(stInterfaceName, false) != null;
        }

        public static bool CheckImplementsInterface(object obj, string stInterfaceName)
        {
            return obj != null && CheckImplementsInterface(obj.GetType(), stInterfaceName);
        }

        /// <summary>True if the type is or implements/derives from the type with the given full name.</summary>
        public static bool IsAssignableFrom(string stTypeName, Type type)
        {
            if (type == null || stTypeName == null)
                return false;
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == stTypeName)
                    return true;
            }
            return type.GetInterface(stTypeName, false) != null;
        }
    }
}
