// Part of the stand-in for the platform: the attributes that mark the platform's released (documented)
// interfaces, classes, delegates and enum members; part 038 lists the public types that lack them.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    [AttributeUsage(AttributeTargets.Interface, Inherited = false)]
    public class ReleasedInterfaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class ReleasedClassAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Delegate, Inherited = false)]
    public class ReleasedDelegateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public class ReleasedEnumMemberAttribute : Attribute
    {
    }
}
