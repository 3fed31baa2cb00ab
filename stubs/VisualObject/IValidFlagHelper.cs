// Part of the stand-in for the platform: the interface IValidFlagHelper of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IValidFlagHelper
    {
        /// <summary>Prepares the valid flag of a variable with valid flag that the node holds.</summary>
        void OptionalCalculateFlagValue(PELTELOR.ElreVia.VisualElem.IBasicTypeNode node);

        /// <summary>The valid flag's current value for the node, 0 where there is none.</summary>
        int GetCurrentFlagValue(PELTELOR.ElreVia.VisualElem.IBasicTypeNode node);
    }
}
