// Part of the stand-in for the platform: the property of a property view node (IPropertyViewItem, PropertyViewAccess, PropertyViewType).
namespace PELTELOR.ElreVia.PropertyView
{
    public enum PropertyViewAccess
    {
        ReadOnly,
        ReadWrite
    }

    public enum PropertyViewType
    {
        Category,
        Text,
        TextWithAssist,
        MultiLineText,
        Bool,
        Enum
    }

    public interface IPropertyViewItem
    {
        string Name { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        PropertyViewAccess Access { get; set; }
        PropertyViewType Type { get; set; }
        IPropertyViewEditorFactory EditorFactory { get; set; }
        object DataObject { get; set; }
        IPropertyViewObjectWrapper ObjectWrapper { get; set; }
        object Tag { get; set; }
    }
}
