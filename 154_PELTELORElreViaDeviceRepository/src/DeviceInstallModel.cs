/*
 * Builds a one-column, read-only tree of messages in which each row shows a severity icon, a name
 * and a tooltip. Callers add rows through AddNode. A null parent makes a root row, which goes into
 * the underlying model and is remembered as LastRootNode. A non-null parent gets the child in its
 * own list, and the view is told through an insert event. One lazily created instance is shared
 * through Instance, and all row images come from three static bitmaps built when the class is
 * first used.
 */
using System;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.DeviceObject;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceRepository
{
    class DeviceInstallModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Creates the model on first access and returns that same object on every later call; the
        /// public constructor still allows separate models that Instance does not track.
        /// </summary>
        public static DeviceInstallModel Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new DeviceInstallModel();

                return s_instance;
            }
        }

        public DeviceInstallModel()
        {
            // The column has an empty header, and DeviceInstallNode.GetValue ignores the column
            // index, so each row fills this column with icon, name and tooltip.
            UnderlyingModel.AddColumn(
                string.Empty,
                System.Windows.Forms.HorizontalAlignment.Left,
                new RepositoryIconLabelTreeTableViewRenderer(false),
                TextBoxTreeTableViewEditor.TextBox,
                false);
        }

        public DeviceInstallNode AddNode(DeviceInstallNode parent, string stName, string stTooltip, DeviceDescriptionMessageSeverity severity)
        {
            // Severities not listed below leave image null, so such a row is shown without an
            // icon.
            Image image = null;
            switch (severity)
            {
                case DeviceDescriptionMessageSeverity.Error:
                    image = s_errorImage;
                    break;
                case DeviceDescriptionMessageSeverity.Information:
                    image = s_informationImage;
                    break;
                case DeviceDescriptionMessageSeverity.Warning:
                    image = s_warningImage;
                    break;
            }

            // With a non-null parent the constructor already appends the node to the parent's
            // children, so the index sent in the insert event below is the node's final, last
            // position.
            DeviceInstallNode childNode = new DeviceInstallNode(parent, stName, stTooltip, image);
            if (parent == null)
            {
                // Root rows go into the underlying model directly and no RaiseInserted is sent for
                // them here; only child rows are announced by the event below.
                UnderlyingModel.AddRootNode(childNode);
                _lastRootNode = childNode;
            }
            else
                RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(childNode), childNode));
            return childNode;
        }

        public DeviceInstallNode LastRootNode
        {
            get
            {
                // Null until the first root is added, and still the previous root after Clear,
                // since Clear does not reset the field.
                return _lastRootNode;
            }
        }

        #region Privates

        public void Clear()
        {
            UnderlyingModel.ClearRootNodes();
        }

        DeviceInstallNode _lastRootNode = null;

        static DeviceInstallModel s_instance = null;

        /// <summary>
        /// Static fields initialize in textual order, so these icons must stay above the bitmap
        /// fields that read their handles.
        /// </summary>
        public readonly static System.Drawing.Icon WARNING_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.InfoWarning.ico");
        public readonly static System.Drawing.Icon ERROR_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.Error.ico");
        public readonly static System.Drawing.Icon INFORMATION_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.Info.ico");

        // Node images are built once from the icons above and shared by all nodes.
        static readonly Image s_warningImage = Bitmap.FromHicon(WARNING_ICON.Handle);
        static readonly Image s_errorImage = Bitmap.FromHicon(ERROR_ICON.Handle);
        static readonly Image s_informationImage = Bitmap.FromHicon(INFORMATION_ICON.Handle);

        #endregion
    }

    class DeviceInstallNode : ITreeTableNode
    {
        /// <summary>
        /// Linking happens here: the node appends itself to the parent's list, so calling AddChild
        /// for it again would list it twice; a null parent leaves Parent null.
        /// </summary>
        public DeviceInstallNode(DeviceInstallNode parent, String stName, string stTooltip, Image image)
        {
            if (parent != null)
            {
                _parent = parent;
                parent.AddChild(this);
            }

            _stName = stName;
            _stToolTip = stTooltip;
            _image = image;
        }

        public void AddChild(DeviceInstallNode node)
        {
            _children.Add(node);
        }

        #region ITreeTableNode Members

        public int ChildCount
        {
            get
            {
                return _children.Count;
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        public object GetValue(int nColumnIndex)
        {
            RepositoryIconLabelTreeTableViewCellData data = new RepositoryIconLabelTreeTableViewCellData(_image, _stName, _stToolTip);
            return data;
        }

        public bool HasChildren
        {
            get
            {
                return _children.Count > 0;
            }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get
            {
                return _parent;
            }
        }

        public void SetValue(int nColumnIndex, object value)
        {
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        #endregion

        #region Privates

        private ITreeTableNode _parent;
        private string _stName;
        private string _stToolTip;
        private Image _image;
        private LList<ITreeTableNode> _children = new LList<ITreeTableNode>();

        #endregion
    }
}
