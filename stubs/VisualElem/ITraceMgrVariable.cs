// Part of the stand-in for the platform: the interface ITraceMgrVariable of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITraceMgrVariable
    {
        string VariableName { get; set; }

        int GraphColor { get; set; }

        EGraphType GraphType { get; set; }

        float MaxWarningArea { get; set; }

        bool ActivateMaxWarning { get; set; }

        int MaxColor { get; set; }

        float MinWarningArea { get; set; }

        bool ActivateMinWarning { get; set; }

        int MinColor { get; set; }
    }
}
