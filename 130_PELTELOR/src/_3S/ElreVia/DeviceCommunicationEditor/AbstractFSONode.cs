#region Using directives

using System;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core.Components;
#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Base class for any FileSystemObject node (file or directory).
	/// </summary>
	abstract class AbstractFSONode : ITreeTableNode
	{
        #region constants
        /// <summary>
        /// Cell indexes, which must match the column order added by HostFSOModel.
        /// </summary>
        public const int COLIDX_NAME = 0;
        public const int COLIDX_SIZE = 1;
        public const int COLIDX_CHANGEDATE = 2;
        #endregion
        #region fields
        /// <summary>
        /// Holds the full path for files and folders and the drive string for drives. For the
        /// level-up node it holds the target folder, where the empty string means the drive list.
        /// </summary>
        protected string _stName;
        private Image _image;
        private bool _bLoadImageFailed;
        #endregion
        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stName">Fully qualified path.</param>
        public AbstractFSONode(string stName)
		{
			// Null is rejected. The empty string is allowed and is used by the level-up node at a
			// drive root.
			if (stName == null)
                throw new ArgumentNullException("stPath");
			
            // store node information
            _stName = stName;
		}
        #endregion
        #region public Properties
        /// <summary>
        /// gets the fully Name of this node 
        /// </summary>
        public string Name
        {
            get
            {
                return _stName;
            }
        }
        #endregion
        #region ITreeTableNode members
        /// <summary>
        /// Gets the number of children.
        /// </summary>
        public int ChildCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value of the cell.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <returns>Value of the cell.</returns>
        public abstract object GetValue(int nColumnIndex);

        /// <summary>
        /// always throws, there are no child nodes
        /// </summary>
        /// <param name="nIndex">The index</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Always thrown because node has no children.</exception>
        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        /// <summary>
        /// returns -1 there are no child nodes
        /// </summary>
        /// <param name="node">The node</param>
        /// <returns></returns>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
        /// Gets whether this node has children.
        /// </summary>
        /// <value>always <c>false</c>.</value>
        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Specifies whether the value of the specified column is editable.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <returns>
        /// <c>true</c> if value is editable; otherwise <c>false</c></returns>
        public abstract bool IsEditable(int nColumnIndex);

        /// <summary>
        /// returns always null
        /// </summary>
        public ITreeTableNode Parent
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the value of the cell.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <param name="value">Value of the cell.</param>
        public abstract void SetValue(int nColumnIndex, object value);

        /// <summary>
        /// not supported!
        /// </summary>
        /// <param name="nIndex1">The first index</param>
        /// <param name="nIndex2">The second index</param>
        /// <exception cref="System.ArgumentOutOfRangeException">if index1 is out of range</exception>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion
        #region private Methods

        /// <summary>
        /// Gets the image which represent this node type.
        /// </summary>
        protected Image GetImage()
        {
            // The icon lookup runs at most once per node. A hit is cached and a miss is
            // remembered, so repaints do not repeat a failed lookup.
            if (_image == null && !_bLoadImageFailed)
            {
                System.Drawing.Icon icon = UpDownloadPage.GetIconForFile(_stName);
                if (icon == null)
                {
                    _bLoadImageFailed = true;
                    return null;
                }
                _image = Bitmap.FromHicon(icon.Handle);
            }
            return _image;
        } 
        #endregion
	}
}
