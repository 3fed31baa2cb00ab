// Part of the stand-in for the platform: the attributes of SFC elements (name, comment, ...), their
// descriptions and categories, the factories that make them and the localizers of their texts (part 117).
using System;
using PELTELOR.ElreVia.CommonUtility.GenericValue;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
    public interface ISFCAttribute : ISFCItem
    {
        Guid AttributeId { get; }

        IGenericValue Value { get; }
    }

    /// <summary>What categories and attribute descriptions share: their id, category, factory and texts.</summary>
    public interface ISFCAttributeCategory : IGenericObject
    {
        Guid Id { get; set; }

        Guid Factory { get; set; }

        Guid ParentCategory { get; set; }

        string Identifier { get; set; }

        string Title { get; }

        string Description { get; }
    }

    public interface ISFCAttributeDescription : IGenericObject
    {
        Guid Id { get; set; }

        Guid Factory { get; set; }

        Guid ParentCategory { get; set; }

        string Identifier { get; set; }

        string Title { get; }

        string Description { get; }

        bool ReadOnly { get; set; }

        bool Hidden { get; set; }
    }

    public interface ISFCAttributeDescription2 : ISFCAttributeDescription
    {
        bool EditorVisibilityHint { get; set; }
    }

    public interface ISFCAttributeDescription3 : ISFCAttributeDescription2
    {
        bool MultiLineEdit { get; set; }
    }

    public interface ISFCAttributeFactory
    {
        ISFCAttributeCategory[] CreateCategories();

        ISFCAttributeDescription[] CreateAttributeDescriptions();

        ISFCAttribute[] CreateAttributes(Type type);
    }

    public interface ISFCLocalizer
    {
        string GetLocalizedString(string id);
    }
}
