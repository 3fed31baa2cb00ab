/*
 * Collects SFC diagram elements selected for the clipboard and reports which clipboard data
 * identifier fits them. AddElement adds elements one at a time and sets an actions-only flag to
 * false once any element is not an action association. DataId reads that flag to choose between
 * the action-list and segment identifiers. The element list and the unselected-branch flag carry
 * serialization attributes, but the actions-only flag does not.
 */
using System;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// ************************************************************************
	/// <summary>
	/// Clipboard object that stores selected elements from an SFC diagram.</summary>
	/// ************************************************************************
	[TypeGuid("{637D748A-272B-449a-AD3C-35E01D938D85}")]
	[StorageVersion("3.3.0.0")]
	public class ClipboardSelection : GenericObject2
	{
		// Data members /////////////////////////////////////////////////////
		#region data members
		[DefaultSerialization("UnselectedBranch")]
		[DefaultDuplication(DuplicationMethod.System)]
		[StorageVersion("3.3.0.0")]
		private bool _bUnselectedBranch = false;
		[DefaultSerialization("Elements")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		private LList<ISFCElement> _elements = new LList<ISFCElement>();
		/// <summary>
		/// Starts true, so an empty selection reports the action-list identifier, and only
		/// AddElement ever sets it to false.
		/// </summary>
		private bool _bActionsOnly = true;
		#endregion
		// Constructors /////////////////////////////////////////////////////
		#region constructors
		public ClipboardSelection()
		{}
		#endregion
		// Accessors ////////////////////////////////////////////////////////
		#region accessors/mutators
		/// <summary>
		/// Indicates whether unselected branches are stored in this clipboard object.</summary>
		public bool UnselectedBranch
		{
			get
			{
				return _bUnselectedBranch;
			}
			set
			{
				_bUnselectedBranch = value;
			}
		}
		/// <summary>
		/// Returns all selected elements.</summary>
		public ISFCElement[] Elements
		{
			get 
			{  
				// Returns null rather than an empty array when nothing was added, so callers must
				// check for null.
				if(_elements.Count > 0)
					return _elements.ToArray();
				return null;
			}
		}
		public string DataId
		{
			get
			{
				if(_bActionsOnly)
					return Common.CLIPBOARDDATA_SFCACTIONLIST;
				return Common.CLIPBOARDDATA_SFCSEGMENT;
			}
		}
		#endregion
		// Methods //////////////////////////////////////////////////////////
		#region methods
		/// <summary>
		/// Adds a new element.</summary>
		/// <param name="element">Selected element.</param>
		public void AddElement(ISFCElement element)
		{
			if(element == null)
				throw new ArgumentNullException("element");
			// Checks the runtime type, so adding two action associations and then a step switches
			// DataId to the segment identifier for good.
			if(!(typeof(ISFCActionAssociation).IsAssignableFrom(element.GetType())))
				_bActionsOnly = false;
			_elements.Add(element);
		}
		#endregion
	}
}
