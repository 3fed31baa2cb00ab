/*
 * One row per DTM instance, read-only except for column 0, a dispose checkbox. GetValue maps each
 * column to a field or instance flag and shows Yes or empty text. Ticking the checkbox is refused
 * with a message while the instance is online. When it is allowed, SetValue stores the choice,
 * exposed as ForceDispose, and raises the owning model's change notification for this row.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.FdtIntegration
{
    internal class DtmInstanceNode : ITreeTableNode
    {
        private DtmInstance _instance;
        /// <summary>
        /// Tick state of the dispose column; starts unticked.
        /// </summary>
        private bool _bDispose = false;
        /// <summary>
        /// Fixed at construction; it is not refreshed if the DTM state changes later.
        /// </summary>
        private bool _bIsOnline = false;
        private DtmInstanceModel _model;
        private string _stDtmName = string.Empty;

		internal DtmInstanceNode(DtmInstance instance, string stDtmName, DtmInstanceModel model, bool bIsOnline)
        {
            _instance = instance;
            _stDtmName = stDtmName;
            _model = model;
			_bIsOnline = bIsOnline;
        }

        public Guid DtmObjectGuid
        {
            get { return _instance.ObjectGuid; }
        }

        #region ITreeTableNode Members

        public bool ForceDispose
        {
            get { return _bDispose; }
        }

        public int ChildCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Leaf node: every child index is out of range.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                    return _bDispose;
                case 1:
                    return _stDtmName;
                case 2:
                    if (_instance.IsEditorOpenedByUser)
                    {
                        return Strings.Yes;
                    }
                    return string.Empty;
                case 3:
                    if (_bIsOnline)
                    {
                        return Strings.Yes;
                    }
                    return string.Empty;
                case 4:
                    if (_instance.IsOpenedByTreeInteraction)
                    {
                        return Strings.Yes;
                    }
                    return string.Empty;
                case 5:
                    // Yes if the instance is locked either by a command or implicitly.
                    if (_instance.IsLockedByCommand || _instance.IsLockedImplicitly)
                    {
                        return Strings.Yes;
                    }
                    return string.Empty;
                default:
                    // Only columns 0 to 5 exist, matching the model's columns.
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            if (nColumnIndex != 0)
            {
                return false;
            }
            else
            {
                // While the instance is online, every edit attempt shows the message and is
                // refused, so the checkbox can't be ticked for it.
                if (_bIsOnline)
                {
                    SystemInstances.Engine.Frame.MessageService.Information(Strings.ErrorDisposingDtmInOnlineMode);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public ITreeTableNode Parent
        {
            get { return null;  }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex == 0)
            {
                _bDispose = (bool)value;
                // Passes this node with its index as reported by the model's Sentinel.
                _model.RaiseChanged(new TreeTableModelEventArgs(this, _model.Sentinel.GetIndex(this), this));
            }
            else
            {
                // Every column other than the checkbox rejects writes.
                throw new InvalidOperationException("This node is read-only.");
            }
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion
    }
}
