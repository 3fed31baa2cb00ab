/*
 * Defines the rows of the device repository tree. Group rows stand for repository categories, a
 * catch-all miscellaneous category and device families, and leaf rows stand for single device
 * descriptions. DeviceRepositoryModel creates the nodes, passes the parent reference to their
 * constructors and then attaches each one with AddChildNode or as a root; the constructors do not
 * attach themselves. Each row answers GetValue by the model's COLIDX column constants: the name
 * column gives icon-and-label cell data, and the other columns give strings. Category, family and
 * device rows compare by case-insensitive name, and every row refuses edits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Controls;
using System.Drawing;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceRepository
{
    /// <summary>
    /// Base of the group rows: it keeps the child list in insertion order and implements navigation
    /// on it. Subclasses supply the parent, the displayed value and which of DeviceCategory or
    /// DeviceFamily is set. IsEditable is false and SetValue throws.
    /// </summary>
    abstract class AbstractDeviceGroupNode : ITreeTableNode
    {
        #region Construction

        protected AbstractDeviceGroupNode()
        {
        }

        #endregion

        #region Operations

        /// <summary>
        /// Appends at the end, so GetIndex called right after returns the last position, which the
        /// model passes in its insert events; adding the same node twice is not checked.
        /// </summary>
        public void AddChildNode(ITreeTableNode node)
        {
            if (null == node)
                throw new ArgumentNullException("node");

            _childNodes.Add(node);
        }

        /// <summary>
        /// Callers read GetIndex before removing, because the position is gone once the node leaves
        /// the list and the removal event needs it.
        /// </summary>
        public void RemoveChildNode(ITreeTableNode node)
        {
            _childNodes.Remove(node);
        }

        #endregion

        #region Attributes

        public bool HasChildren
        {
            get
            {
                return _childNodes.Count > 0;
            }
        }

        public int ChildCount
        {
            get
            {
                return _childNodes.Count;
            }
        }

        #endregion

        #region Attributes - Abstract
        public abstract IDeviceCategory DeviceCategory { get; }

        public abstract IDeviceFamily DeviceFamily { get; }

        public abstract AbstractDeviceGroupNode ParentNode { get; }
        #endregion

        #region ITreeTableNode Members

        public void SetValue(int nColumnIndex, object value)
        {
            throw new System.InvalidOperationException("This node is not editable.");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _childNodes.IndexOf(node);
        }

        /// <summary>
        /// Swaps two entries in place; both indexes must be valid child positions.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ITreeTableNode oTemp = _childNodes[nIndex1];
            _childNodes[nIndex1] = _childNodes[nIndex2];
            _childNodes[nIndex2] = oTemp;
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _childNodes[nIndex];
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public abstract object GetValue(int nColumnIndex);

        public abstract ITreeTableNode Parent { get; }


        #endregion

        #region Privates

        LList<ITreeTableNode> _childNodes = new LList<ITreeTableNode>();

        #endregion
    }

    /// <summary>
    /// Group row for a category that the repository resolves; it sits under its parent category's
    /// row or at the root, and sorts by name.
    /// </summary>
    class DefinedDeviceCategoryNode : AbstractDeviceGroupNode, IComparable
    {
        #region Construction

        public DefinedDeviceCategoryNode(AbstractDeviceGroupNode parentNode, IDeviceCategory deviceCategory)
        {
            if (null == deviceCategory)
                throw new ArgumentNullException("deviceCategory");

            this._parentNode = parentNode;
            this._deviceCategory = deviceCategory;

            // Fallback when the category has no icon of its own: the default icon, replaced by the
            // safety icon for Safety and by the safety I/O icon for IOExtension or
            // SafetyIOExtension.
            IntPtr handle = DeviceRepositoryModel.DEFAULT_ICON.Handle;
            if (deviceCategory.Category == (int)DevicesCategories.Safety)
                handle = DeviceRepositoryModel.DEFAULT_SAFETY_ICON.Handle;
            if (deviceCategory.Category == (int)DevicesCategories.IOExtension || deviceCategory.Category == (int)DevicesCategories.SafetyIOExtension)
                handle = DeviceRepositoryModel.DEFAULT_SAFETYIO_ICON.Handle;

            // Built once here and reused by every GetValue call; the category's own small icon
            // takes precedence over the fallback.
            _image = Bitmap.FromHicon(_deviceCategory.SmallIcon != null ? _deviceCategory.SmallIcon.Handle : handle);
        }

        #endregion

        #region Attributes

        public override IDeviceCategory DeviceCategory
        {
            get
            {
                return this._deviceCategory;
            }
        }

        public override IDeviceFamily DeviceFamily
        {
            get
            {
                return null;
            }
        }

        public override AbstractDeviceGroupNode ParentNode
        {
            get
            {
                return this._parentNode;
            }
        }
        #endregion

        #region ITreeTableNode Members

        public override object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == DeviceRepositoryModel.COLIDX_NAME)
            {
                RepositoryIconLabelTreeTableViewCellData data = new RepositoryIconLabelTreeTableViewCellData(_image, this._deviceCategory.Name, string.Empty);
                return data;
            }
            // Only the name column carries data; the vendor, version and location cells of group
            // rows stay empty.
            return string.Empty;
        }

        public override ITreeTableNode Parent
        {
            get
            {
                return this._parentNode;
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders categories alphabetically ignoring case, e.g. "io" before "Safety"; comparing
        /// with any other node type, a family or miscellaneous row included, throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            DefinedDeviceCategoryNode other = obj as DefinedDeviceCategoryNode;
            if (null == other)
                throw new ArgumentException();

            return String.Compare(DeviceCategory.Name, other.DeviceCategory.Name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Privates

        AbstractDeviceGroupNode _parentNode;
        IDeviceCategory _deviceCategory;
        Image _image;

        #endregion
    }

    /// <summary>
    /// Catch-all root row for devices whose category number the repository cannot resolve; it has
    /// no category, family or parent, and the model holds it in its own field instead of its
    /// category map.
    /// </summary>
    class MiscellaneousDeviceCategoryNode : AbstractDeviceGroupNode
    {
        #region AbstractDeviceGroupNode Members

        public override IDeviceCategory DeviceCategory
        {
            get
            {
                return null;
            }
        }

        public override IDeviceFamily DeviceFamily
        {
            get
            {
                return null;
            }
        }

        public override ITreeTableNode Parent
        {
            get
            {
                return null;
            }
        }

        public override AbstractDeviceGroupNode ParentNode
        {
            get
            {
                return null;
            }
        }

        public override object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == DeviceRepositoryModel.COLIDX_NAME)
            {
                // Makes a new bitmap from the default icon on every call, unlike the other group
                // rows, which cache theirs.
                RepositoryIconLabelTreeTableViewCellData data = new RepositoryIconLabelTreeTableViewCellData(Bitmap.FromHicon(DeviceRepositoryModel.DEFAULT_ICON.Handle), SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MiscellaneousCategoryName"), string.Empty);
                return data;
            }
            return string.Empty;
        }

        #endregion
    }

    /// <summary>
    /// Group row for a device family, used when the model groups by families; its parent is another
    /// family row, or null for a top-level family.
    /// </summary>
    class DeviceFamilyNode : AbstractDeviceGroupNode, IComparable
    {
        #region Construction

        public DeviceFamilyNode(AbstractDeviceGroupNode parentNode, IDeviceFamily deviceFamily)
        {
            if (null == deviceFamily)
                throw new ArgumentNullException("deviceFamily");

            this._parentNode = parentNode;
            this._deviceFamily = deviceFamily;

            // Uses the family's small icon if set, else the default device icon; family rows get
            // no safety variants.
            _image = Bitmap.FromHicon(_deviceFamily.SmallIcon != null ? _deviceFamily.SmallIcon.Handle : DeviceRepositoryModel.DEFAULT_ICON.Handle);
        }

        #endregion

        #region Attributes

        public override IDeviceCategory DeviceCategory
        {
            get
            {
                return null;
            }
        }

        public override IDeviceFamily DeviceFamily
        {
            get
            {
                return this._deviceFamily;
            }
        }

        public override AbstractDeviceGroupNode ParentNode
        {
            get
            {
                return this._parentNode;
            }
        }
        #endregion

        #region ITreeTableNode Members

        public override object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == DeviceRepositoryModel.COLIDX_NAME)
            {
                RepositoryIconLabelTreeTableViewCellData data = new RepositoryIconLabelTreeTableViewCellData(_image, this._deviceFamily.Name, string.Empty);
                return data;
            }
            return string.Empty;
        }

        public override ITreeTableNode Parent
        {
            get
            {
                return this._parentNode;
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Same rule as for categories: case-insensitive name order, and ArgumentException for any
        /// node that is not a family row.
        /// </summary>
        public int CompareTo(object obj)
        {
            DeviceFamilyNode other = obj as DeviceFamilyNode;
            if (null == other)
                throw new ArgumentException();

            return String.Compare(this.DeviceFamily.Name, other.DeviceFamily.Name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Privates

        AbstractDeviceGroupNode _parentNode;
        IDeviceFamily _deviceFamily;
        Image _image;

        #endregion
    }

    /// <summary>
    /// Leaf row for one device description from one repository source; a device listed under
    /// several groups gets one such node per group, and Parent is null when it is a root row.
    /// </summary>
    class DeviceDescriptionNode : ITreeTableNode, IComparable
    {
        #region Construction

        public DeviceDescriptionNode(AbstractDeviceGroupNode parentNode, IDeviceDescription deviceDescription, IRepositorySource source)
        {
            if (null == deviceDescription)
                throw new ArgumentNullException("deviceDescription");

            this._parentNode = parentNode;
            this._deviceDescription = deviceDescription;
            // The image is not built here but on the first request for the name cell, so a device
            // that is never shown needs no icon conversion.
            this._source = source;
        }
        void GetImage()
        {
            IntPtr handle = DeviceRepositoryModel.DEFAULT_ICON.Handle;
            // Later categories override earlier ones: for [Safety, IOExtension] the safety I/O
            // icon is chosen, and for [IOExtension, Safety] the safety icon is chosen.
            foreach (int iCategory in _deviceDescription.DeviceInfo.Categories)
            {
                if (iCategory == (int)DevicesCategories.Safety)
                    handle = DeviceRepositoryModel.DEFAULT_SAFETY_ICON.Handle;
                if (iCategory == (int)DevicesCategories.IOExtension || iCategory == (int)DevicesCategories.SafetyIOExtension)
                    handle = DeviceRepositoryModel.DEFAULT_SAFETYIO_ICON.Handle;
            }
            System.Drawing.Icon deviceIcon = _deviceDescription.DeviceInfo.Icon;
            // The device's own icon wins over the category fallback; the bitmap must be made
            // before DestroyIcon below, because it reads that icon's handle.
            _image = Bitmap.FromHicon(deviceIcon != null ? deviceIcon.Handle : handle); ;
            // Only a device icon that was present and comes from an IDeviceInfo3 is released; the
            // fallback icons are shared statics and are left alone.
            if (deviceIcon != null && _deviceDescription.DeviceInfo is IDeviceInfo3)
                (_deviceDescription.DeviceInfo as IDeviceInfo3).DestroyIcon();
        }

        #endregion

        #region Attributes

        public IDeviceDescription DeviceDescription
        {
            get
            {
                return _deviceDescription;
            }
        }

        public IRepositorySource Source
        {
            get
            {
                return _source;
            }
        }

        public AbstractDeviceGroupNode ParentNode
        {
            get
            {
                return this._parentNode;
            }
        }

        #endregion

        #region ITreeTableNode Members

        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public int ChildCount
        {
            get
            {
                return 0;
            }
        }

        public object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == DeviceRepositoryModel.COLIDX_NAME)
            {
                if (_image == null)
                    GetImage();
                System.Drawing.Image addImage = null;
                System.String stToolTip = String.Empty;
                // The four checks run in this order, and each one that holds overwrites the
                // tooltip, so the last true check decides the text: a device both outdated and
                // invalid shows the invalid message. Each one sets the same warning image, made
                // anew on every call.
                if ((Common.Repository as DeviceRepository).DevDescShouldReimport(_deviceDescription))
                {
                    stToolTip = Strings.DeviceOutdated;
                    addImage = Bitmap.FromHicon(DeviceRepositoryModel.WARNING_ICON.Handle);
                }
                if ((Common.Repository as DeviceRepository).DevDescInvalid(_deviceDescription))
                {
                    // The text's literal backslash-r pairs become real line breaks in the tooltip.
                    stToolTip = Strings.DeviceInvalid.Replace("\\r", Environment.NewLine);
                    addImage = Bitmap.FromHicon(DeviceRepositoryModel.WARNING_ICON.Handle);
                }

                if ((Common.Repository as DeviceRepository).ExternalConverterShouldReimport(_deviceDescription))
                {
                    stToolTip = Strings.ExternalConverterOutdated.Replace("\\r", Environment.NewLine);
                    addImage = Bitmap.FromHicon(DeviceRepositoryModel.WARNING_ICON.Handle);
                }
                if ((Common.Repository as DeviceRepository).ExternalConverterInvalid(_deviceDescription))
                {
                    stToolTip = Strings.ExternalConverterMissing.Replace("\\r", Environment.NewLine);
                    addImage = Bitmap.FromHicon(DeviceRepositoryModel.WARNING_ICON.Handle);

                }

                RepositoryIconLabelTreeTableViewCellData data = new RepositoryIconLabelTreeTableViewCellData(_image, _deviceDescription.DeviceInfo.Name, stToolTip);
                if (addImage != null)
                    data.AdditionalImage = addImage;
                return data;
            }
            else if (nColumnIndex == DeviceRepositoryModel.COLIDX_VENDOR)
                return _deviceDescription.DeviceInfo.Vendor;
            else if (nColumnIndex == DeviceRepositoryModel.COLIDX_VERSION)
            {
                // Shows the parsed version's text when parsing succeeds, otherwise the raw version
                // string as stored.
                System.Version versionDescription = DeviceIdentification.ParseVersion(_deviceDescription.DeviceIdentification.Version);
                if (versionDescription != null)
                    return versionDescription.ToString();

                return _deviceDescription.DeviceIdentification.Version;
            }
            else if (nColumnIndex == DeviceRepositoryModel.COLIDX_SOURCE)
            {
                // Nodes built without a source show an empty location; the model creates them that
                // way when it merges all sources and hides shadowed devices.
                if (null == _source)
                    return string.Empty;

                return _source.RepositoryName;
            }

            return string.Empty;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new System.InvalidOperationException("This node is read-only.");
        }

        /// <summary>
        /// A leaf has no children: GetIndex gives -1 for any node, GetChild throws, and
        /// SwapChildren does nothing.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new System.ArgumentOutOfRangeException("nIndex");
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get
            {
                return this._parentNode;
            }
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            DeviceDescriptionNode other = obj as DeviceDescriptionNode;
            if (null == other)
                throw new ArgumentException();

            // Rows sort by device name ignoring case; equal names fall back to the version, so the
            // versions of one device are listed in order.
            int iCompare = String.Compare(this.DeviceDescription.DeviceInfo.Name, other.DeviceDescription.DeviceInfo.Name, StringComparison.OrdinalIgnoreCase);
            if (iCompare == 0)
            {
                System.Version thisversionDescription = DeviceIdentification.ParseVersion(this.DeviceDescription.DeviceIdentification.Version);
                System.Version otherversionDescription = DeviceIdentification.ParseVersion(other.DeviceDescription.DeviceIdentification.Version);

                // Versions are compared as numbers only when both parse. If they parse to 1.10 and
                // 1.9, 1.10 comes after 1.9, while the string fallback would put "1.10" first
                // because '1' sorts before '9'.
                if (thisversionDescription != null && otherversionDescription != null)
                {
                    if (thisversionDescription < otherversionDescription)
                        iCompare = -1;
                    else if (thisversionDescription == otherversionDescription)
                        iCompare = 0;
                    else
                        iCompare = 1;
                }
                else
                    iCompare = String.Compare(this.DeviceDescription.DeviceIdentification.Version, other.DeviceDescription.DeviceIdentification.Version, StringComparison.OrdinalIgnoreCase);
            }
            return iCompare;
        }

        #endregion

        #region Privates

        AbstractDeviceGroupNode _parentNode;
        IDeviceDescription _deviceDescription;
        IRepositorySource _source;
        Image _image;

        #endregion
    }
}
