// Part of the stand-in for the platform: the interface IVisualElemMemberProvider of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElemMemberProvider
    {
        /// <summary>The member at the path; null if the element has none.</summary>

        IVisualElemMember GetVisualElemMember(string stPathForCRCCalculation);

        /// <summary>The member at the path; bCreate adds it with initValue where the element has none.</summary>

        IVisualElemMember GetVisualElemMember(string stPathForCRCCalculation, bool bCreate, object initValue);

        IVisualElemMember GetVisualElemMember(long id, string stPathForDebuggingPurposesOnly, bool bCreate, object initValue);

        /// <summary>The path of the member that a property view node shows.</summary>

        string GetCompletePath(PELTELOR.ElreVia.PropertyView.IPropertyViewNode node);

    }
}
