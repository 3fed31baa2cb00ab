// Part of the stand-in for the platform: the kinds of entries of a visualization style (parts 064, 121 and 122
// name them; no part defines them). Other spellings the parts use are the same values.
namespace PELTELOR.ElreVia.VisualStyles
{
    public enum VisualizationStyleEntryType
    {
        Base,
        Boolean,
        Color,
        DInt,
        UDInt,
        String,
        Font,
        Image,
        FileContent,
        Misc,
        // The style editor's (part 121) special types: its type list DINT, UDINT, STRING is NumberList,
        // StringOptionList, StringValue; its parser's Int32 and UInt32 are DINT and UDINT entries.
        Int = DInt,
        NumberList = DInt,
        StringOptionList = UDInt,
        Dint = DInt,
        UDint = UDInt,
        Udint = UDInt,
        UInt32 = UDInt,
        Int32 = Int,
        StringValue = String,
        FontEntry = Font,
        StyleFont = Font,
        Picture = Image,
        // The visualization's (part 073) names: a style value of a DWORD/DINT variable, a named colour.
        DWord = UDInt,
        DWordSigned = DInt,
        NamedColor = Color
    }
}
