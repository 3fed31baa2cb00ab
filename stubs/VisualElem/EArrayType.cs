// Part of the stand-in for the platform: the enum EArrayType of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public enum EArrayType
    {
        ARRAY_OF_STRUCT,
        ArrayOfStruct,
        DYNAMIC,
        ONE_DIMENSIONAL,
        ONE_DIMENSIONAL_SCALAR,
        ONE_DIMENSIONAL_STRUCT,
        OneDimensional,
        SCALAR,
        TWO_DIMENSIONAL,
        TWO_DIMENSIONAL_SCALAR,
        TwoDimensional
    }
}
