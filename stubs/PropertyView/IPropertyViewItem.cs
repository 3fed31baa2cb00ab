// Part of the stand-in for the platform: the property of a property view node (IPropertyViewItem, PropertyViewAccess, PropertyViewType).
namespace PELTELOR.ElreVia.PropertyView
{
    public enum PropertyViewAccess
    {
        ReadOnly,
        ReadWrite,
        Read = ReadOnly
    }

    public enum PropertyViewType
    {
        Category,
        Text,
        TextWithAssist,
        MultiLineText,
        Bool,
        Enum,
        /// <summary>A floating point number (the CAM editor's point values).</summary>
        Real,
        /// <summary>A choice from the item's object wrapper's list.</summary>
        List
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
