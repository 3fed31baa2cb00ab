// Part of the stand-in for the platform: the SFC body of a POU (part 117 implements it), its element
// factory and its properties (the SFC flags and build options of the chart).
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.SFCObject
{
    public interface ISFCImplementationObject : IImplementationObject
    {
    }

    public interface ISFCImplementationObject2 : ISFCImplementationObject
    {
    }

    public interface ISFCElementFactory
    {
    }

    public interface ISFCElementFactory2 : ISFCElementFactory
    {
    }

    public interface ISFCProperty : IGenericObject
    {
    }

    public interface ISFCProperty2 : ISFCProperty
    {
    }

    public interface ISFCPropertyFlagData : IGenericObject
    {
    }
}
