// Part of the stand-in for the platform: a node of the property view's model (IPropertyViewNode, IPropertyViewNode4).
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewNode
    {
        IPropertyViewItem Item { get; set; }
        void AppendChild(IPropertyViewNode child);

        IPropertyViewNode ParentNode { get; set; }

        int ChildCount { get; }

        IPropertyViewNode GetChild(int iIndex);

        /// <summary>The child whose item has the name; null if there is none.</summary>
        IPropertyViewNode GetChild(string stName);

        void RemoveAllChilds();
    }

    public interface IPropertyViewNode4 : IPropertyViewNode3
    {
        int AdditionalFlag { get; set; }
    }
}
