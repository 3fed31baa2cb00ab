// Part of the stand-in for the platform: the attributes of SFC elements (name, comment, ...), their
// descriptions and categories, the factories that make them and the localizers of their texts (part 117).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
    public interface ISFCAttribute : ISFCItem
    {
    }

    public interface ISFCAttributeCategory : IGenericObject
    {
    }

    public interface ISFCAttributeDescription : IGenericObject
    {
    }

    public interface ISFCAttributeDescription2 : ISFCAttributeDescription
    {
    }

    public interface ISFCAttributeDescription3 : ISFCAttributeDescription2
    {
    }

    public interface ISFCAttributeFactory
    {
    }

    public interface ISFCLocalizer
    {
    }
}
