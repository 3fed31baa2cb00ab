/*
 * Leaf row of the mapping table holding one source and target pair; the source is never null,
 * while a null target is shown and edited as the "$ignore$" marker. A node never changes its own
 * fields: SetValue passes the new value to the model, which removes this node and inserts a
 * replacement.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.LibManObject
{
    internal class MappingNode : ITreeTableNode
    {
        /// <summary>
        /// Back-reference used by SetValue to route edits through the model.
        /// </summary>
        private MappingModel _model;
        private string _stSource;
        private string _stTarget;

        public MappingNode(MappingModel model, string stSource, string stTarget)
		{
            if (model == null)
                throw new ArgumentNullException("model");
            if (stSource == null)
                throw new ArgumentNullException("stSource");

            this._model = model;
            this._stSource = stSource;
            this._stTarget = stTarget;
        }

        public string Source
        {
            get { return this._stSource; }
        }

        public string Target
        {
            get { return this._stTarget; }
        }

        #region ITreeTableNode Members

        /// <summary>
        /// Rows have no children, so GetChild throws for any index and GetIndex reports -1.
        /// </summary>
        public int ChildCount
        {
            get { return 0; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
        /// Column 0 is the source; column 1 is the target, with null turned into "$ignore$" so the
        /// target renderer can show its localized ignore label; any other index throws.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                    return this._stSource;
                case 1:
                    if (this._stTarget == null)
                    {
                        return "$ignore$";
                    }
                    return this._stTarget;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return true;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        /// <summary>
        /// The value must be a string or the cast throws; choosing "$ignore$" stores a null target.
        /// Once the model has handled the call, this node is no longer in the model, having been
        /// replaced by a new one.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            switch (nColumnIndex)
            {
                case 0:
                    this._model.SetMappingSource(this, (string)value);
                    break;
                case 1:
                    if ((string)value == "$ignore$")
                    {
                        value = null;
                    }
                    this._model.SetMappingTarget(this, (string)value);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Nothing to swap, since a row has no children.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        #endregion
    }
}
