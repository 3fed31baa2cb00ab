#region Using directives

using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Base class for any FileSystemObject node (file or directory).
	/// </summary>
	abstract class AbstractRTFSNode : ITreeTableNode
	{
        #region Constants
        /// <summary>
        /// Cell indexes, which must match the column order added by RuntimeRFSModel.
        /// </summary>
        public const int COLIDX_NAME = 0;
		public const int COLIDX_SIZE = 1;
		public const int COLIDX_CHANGEDATE = 2;
        #endregion
        #region fields
		/// <summary>
		/// Assigned by RuntimeRFSModel right after the node is constructed.
		/// </summary>
		protected IDirInfo _entryInfo;
        /// <summary>
        /// Holds the entry name exactly as the device sent it.
        /// </summary>
        protected string _stDestination;
        private Image _image;
        private bool _bLoadImageFailed;
        #endregion
        #region constructor
        /// <summary>
        /// Constructor.
        /// </summary>
		public AbstractRTFSNode(string destination)
		{
			// store node information
			_stDestination = destination;
		}
        #endregion
        #region public Properties
        /// <summary>
        /// get the file name
        /// </summary>
        public string Destination
        {
            get { return _stDestination; }
        }

        /// <summary>
        /// the file informations
        /// </summary>
        public IDirInfo EntryInfo
        {
            get { return _entryInfo; }
            set { _entryInfo = value; }
        }

        /// <summary>
        /// Gets the number of children.
        /// </summary>
        public int ChildCount
        {
            get
            {
                // The nodes are leaves of a flat list, with no children and no parent.
                return 0;
            }
        }
        #endregion
        #region ITreeTableNode member
        /// <summary>
        /// get the specific column here only the name
        /// </summary>
        /// <param name="nColumnIndex">the column index</param>
        public abstract object GetValue(int nColumnIndex);

        /// <summary>
        /// set the specific value
        /// </summary>
        /// <param name="nColumnIndex">the column index</param>
        /// <param name="value">the name</param>
		public abstract void SetValue(int nColumnIndex, object value);

        /// <summary>
        /// always throws, there are no child nodes
        /// </summary>
        /// <param name="nIndex">the index</param>
        /// <returns></returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        /// <summary>
        /// returns -1 there are no child nodes
        /// </summary>
        /// <param name="node">the node</param>
        /// <returns></returns>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
        /// the property has no sub nodes
        /// </summary>
        public bool HasChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Specifies whether the value of the specified column is editable.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <returns>
        /// <c>true</c> if value is editable; otherwise <c>false</c></returns>
        public virtual bool IsEditable(int nColumnIndex)
        {
            // Only the name column is editable. Subclasses may narrow this further.
            bool bEditable = false;
            
            if (nColumnIndex == COLIDX_NAME)
                bEditable = true;

            return bEditable;
        }

        /// <summary>
        /// returns always null
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return null; }
        }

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

        /// <summary>
        /// Gets the image which represent this node type.
        /// </summary>
        protected Image GetImage()
        {
            // The icon lookup runs at most once per node. A hit is cached and a miss is
            // remembered, so GetValue can ask on every repaint.
            if (_image == null && !_bLoadImageFailed)
            {
                System.Drawing.Icon icon = UpDownloadPage.GetIconForFile(_stDestination, 16);
                if (icon == null)
                {
                    _bLoadImageFailed = true;
                    return null;
                }
                _image = Bitmap.FromHicon(icon.Handle);
            }
            return _image;
		}
	}
}
