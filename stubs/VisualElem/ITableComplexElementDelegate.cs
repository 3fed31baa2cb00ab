// Part of the stand-in for the platform: the interface ITableComplexElementDelegate of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITableComplexElementDelegate
    {
        /// <summary>The template (structure) node of a table column's node.</summary>
        IStructuredTypeNode GetTemplateNode(ITypeNode columnNode);
        long CalculateCRCId(string stPath);
        int GetVisualElemMemberIntValue(string sMember, int iDefaultValue);
        void Initialize(IVisualElem visualElem);
        string ReplaceTokenInString(string stOrg, string stToReplace, string stReplacement);
    }
}
