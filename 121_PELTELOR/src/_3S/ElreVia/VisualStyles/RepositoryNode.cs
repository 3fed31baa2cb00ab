/*
 * Read-only, childless row that shows one repository source in the tree-table view, with the
 * normalized root folder in column 0 and the name in column 1. The tree operations are inert:
 * there are no children and no parent, and setting a value throws.
 */
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualStyles
{
    internal class RepositoryNode : ITreeTableNode
    {
        public RepositoryNode(IRepositorySource repository)
        {
            // Null is rejected here so that GetValue can dereference the repository without
            // checks.
            if (repository == null)
                throw new System.ArgumentNullException("repository");

            _repository = repository;
        }

        public IRepositorySource Repository { get { return _repository; } }

        #region ITreeTableNode Members
        public bool HasChildren { get { return false; } }
        public int ChildCount { get { return 0; } }

        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                // A null root folder is shown as "", and any column other than 0 or 1 also returns
                // "".
                case 0: return _repository.RootFolder != null ? Utilities.NormalizePath(_repository.RootFolder, false) : string.Empty;
                case 1: return _repository.Name;
                default: return string.Empty;
            }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // Every column reports IsEditable false, so a write attempt throws instead of being
            // ignored.
            throw new System.InvalidOperationException("This node is read-only.");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // nothing to do here
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // ChildCount is 0, so every index is out of range.
            throw new System.ArgumentOutOfRangeException("nIndex");
        }

        public bool IsEditable(int nColumnIndex) { return false; }

        public ITreeTableNode Parent { get { return null; } }
        #endregion

        private IRepositorySource _repository;
    }
}
