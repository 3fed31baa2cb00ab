// Part of the stand-in for the platform: a node of a tree table model (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public interface ITreeTableNode
    {
        int ChildCount { get; }
        bool HasChildren { get; }
        ITreeTableNode Parent { get; }
        ITreeTableNode GetChild(int nIndex);
        /// <summary>The index of the child node, -1 if it is no child of this node.</summary>
        int GetIndex(ITreeTableNode node);
        object GetValue(int nColumnIndex);
        bool IsEditable(int nColumnIndex);
        void SetValue(int nColumnIndex, object value);
        void SwapChildren(int nIndex1, int nIndex2);
    }
}
