/*
 * Adapts one signature to a leaf row of the tree-table view. The constructor resolves the icon and
 * display name once and caches them as cell data. The node then answers the view's queries with no
 * parent, no children and a single read-only column.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System;

namespace PELTELOR.ElreVia.InputAssistant
{
	class SignatureTreeTableNode : ITreeTableNode 
	{
		/// <summary>
		/// Non-null, checked in the constructor. The dialog reads it back through Signature.
		/// </summary>
		private ISignature _signature;
		private IconLabelTreeTableViewCellData _data;
		
		/// <summary>
		/// pcc is checked for null but not used further here. assistantScope supplies both the icon
		/// and the project handle.
		/// </summary>
		public SignatureTreeTableNode(IPreCompileContext pcc, ISignature signature, InputAssistantScope assistantScope)
		{
			if(pcc == null)
				throw new ArgumentNullException("pcc");
			if(signature == null)
				throw new ArgumentNullException("signature");
			_signature = signature;
			Icon iconSignature = assistantScope.GetIcon(signature);
			// iconSignature == null is a possible case, e.g. if signature is a function, FB or POU of
			// an external library to which the current project has no update access and whose
			// interface was changed elsewhere -> GetIcon() then returns null.
			Bitmap iconSignatureBitmap = iconSignature!=null? Bitmap.FromHicon(iconSignature.Handle): null;
			// The display name is looked up from the project handle and the signature's object
			// GUID. When LibraryPath is non-empty it is appended in parentheses, as in "Name
			// (Path)".
			int projectHandle = assistantScope.GetProjectHandle(_signature);
			string fullName = SystemInstances.ObjectMgr.GetFullName(projectHandle, signature.ObjectGuid);
			if(!string.IsNullOrEmpty(signature.LibraryPath))
				fullName += string.Format(" ({0})", signature.LibraryPath);
			_data = new IconLabelTreeTableViewCellData(iconSignatureBitmap, fullName);
		}

		#region ITreeTableNode Members

		public ISignature Signature
		{
			get{return _signature;}
		}

        public bool HasChildren
        {
            get { return false; }
        }

        public int ChildCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Only column 0 exists, and any other index throws.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            if (nColumnIndex != 0)
                throw new ArgumentOutOfRangeException("nColumnIndex");

            return _data;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // Always throws, matching IsEditable returning false for every column.
            throw new InvalidOperationException("This node is read-only.");
        }

        /// <summary>
        /// Returns -1 because the node never has children.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // No children exist, so every index is out of range.
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // No children exist, so every index is out of range.
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// A null parent makes each node a root, as the dialog adds it with AddRootNode.
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return null; }
        }

        #endregion
    }
}
