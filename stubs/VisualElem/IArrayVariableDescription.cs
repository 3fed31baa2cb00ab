// Part of the stand-in for the platform: the interface IArrayVariableDescription of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
using PELTELOR.ElreVia.Core.LanguageModel;
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IArrayVariableDescription
    {
        int ColumnCount { get; set; }

        string DataArrayType { get; set; }

        int FirstColumnIndex { get; set; }

        int FirstRowIndex { get; set; }

        int RowCount { get; set; }

        IArrayBoundDescription[] ArrayBounds { get; }
        EArrayType ArrayType { get; }
        string[] ColumnNames { get; }
        TypeClass[] ColumnTypes { get; }
    }
}
