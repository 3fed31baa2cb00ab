// Part of the stand-in for the platform: the property of a property view node (IPropertyViewItem, PropertyViewAccess, PropertyViewType).
namespace PELTELOR.ElreVia.PropertyView
{
    public enum PropertyViewAccess
    {
        ReadOnly,
        ReadWrite,
        Read = ReadOnly,
        // Further members the visualization elements (part 064) use.
        Write = ReadWrite,
        Public = 200,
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
        List,
        // Further members the visualization elements (part 064) use.
        Button = 201,
        String = Text,
        Boolean = Bool,
        None = 202,
        Int16 = 203,
        Dialog = 204,
        Color = 205,
        Variable = 206,
        UserMgmt_RightsEditor = 207,
        UnknownExpandable = 208,
        UInt32 = 209,
        UInt16 = 210,
        StyleNamedValue = 211,
        Single = 212,
        MultiLineVariableOnly = 213,
        IntValueRange = 214,
        InputHelpComboBoxTreeTableView_String = 215,
        Group = Category,
        GradientColour = 216,
        DynamicTextList = 217,
        DynamicImageList = 218,
        Double = 219,
        ComboBox_Enum = 220,
        ColorFont = 221,
        CheckBox_Bool = 222,
        Byte = 223,
        // The property view's (part 046) names: its renderers and editors choose by them.
        CheckBox = Bool,
        Expression = TextWithAssist,
        ColorView = Color,
        ColorFontView = ColorFont,
        ComboBox = Enum,
        FixedChoice = Enum,
        MultiLine = MultiLineText,
        LanguageMultiline = MultiLineText,
        Gradient = GradientColour,
        GradientView = GradientColour,
        SetValueRange = IntValueRange,
        DynamicImagePool = DynamicImageList,
        AccessRights = UserMgmt_RightsEditor,
        UserManagement = UserMgmt_RightsEditor,
        DropDownEditable = 224,
        Folder = 225,
        Read = 226,
        ReadExpression = 227,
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
        System.Guid EditorGuid { get; set; }
        System.Guid RendererGuid { get; set; }
        IPropertyViewRendererFactory RendererFactory { get; set; }
        object Clone();
    }
}
