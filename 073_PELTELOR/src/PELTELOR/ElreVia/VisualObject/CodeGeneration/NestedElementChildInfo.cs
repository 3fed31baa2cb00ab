using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Encapsulates Information needed for generation of ITF_ResetChildren for NestedElements elements
	/// </summary>
	internal class NestedElementChildInfo
	{
		/// <summary>
		/// The visual element, which provide child display interace (ITF_ChildrenDisplay)
		/// </summary>
		private IVisualElem5 _nestedElem;
		/// <summary>
		/// Instance list of Item elements
		/// </summary>
		private List<string> _lstChildInstanceNames = new List<string>();
		/// <summary>
		/// The name of array variable inside the function block, which contains the interface pointers to the items
		/// </summary>
		private string _stChildItfArrayName;

		/// <summary>
		/// Name of the variable holding the children structure. It is required to be non-null.
		/// </summary>
		private string _stChildStrucVarName;

		private VisuBlobElemIdInitialization_Base blobinitElemIds;

		/// <summary>
		/// Initializes a new instance of the <see cref="NestedElementChildInfo"/> class.
		/// </summary>
		public NestedElementChildInfo(IVisualElem5 nestedElem, IVisualElem[] childElems, string stChildItfArrayName, string stChildStrucVarName, ICodegenerationObjectFactory factory)
		{
			if (null == nestedElem)
				throw new ArgumentNullException("nestedElem");
			if (null == childElems)
				throw new ArgumentNullException("childElems");
			if (null == stChildStrucVarName)
				throw new ArgumentNullException("stChildStrucVarName");
			if (null == stChildItfArrayName)
				throw new ArgumentNullException("stChildItfArrayName");
			System.Diagnostics.Debug.Assert(factory != null, "");
			_nestedElem = nestedElem;
			_stChildItfArrayName = stChildItfArrayName;
			_stChildStrucVarName = stChildStrucVarName;
			// The ID array name is derived from _stChildItfArrayName, so that field must be
			// assigned before this call.
			blobinitElemIds = factory.CreateBlobElemIdInit(ChildrenElemIdsVarName);
			foreach (IVisualElem el in childElems)
			{
				_lstChildInstanceNames.Add(el.InstanceName);
				// Only IVisualElem6 children add an ID, so the ID list can be shorter than the
				// instance name list. Entries of childElems must not be null.
				if ((el is IVisualElem6))
					blobinitElemIds.AddElemId(((IVisualElem6)el).Id);

			}
		}

		public VisuBlobElemIdInitialization_Base BlobInitElemIds
		{
			get { return blobinitElemIds; }
		}
		
		/// <summary>
		/// Gets the names of instances of all child elements.
		/// </summary>
		/// <value>The names of all child instances.</value>
		public ICollection<string> ChildInstanceNames
		{
			get { return _lstChildInstanceNames; }
		}

		/// <summary>
		/// Gets the name of the instance of the array, which contains the interface pointers of the child instances.
		/// </summary>
		/// <value>The name of the array.</value>
		public string InterfaceArrayName
		{
			get { return _stChildItfArrayName; }
		}

		/// <summary>
		/// Gets the nested element (parent) element.
		/// </summary>
		/// <value>The nested element.</value>
		public IVisualElem NestedElement
		{
			get { return _nestedElem; }
		}
	
		public string ChildrenStructureVarName
		{
			get { return _stChildStrucVarName; }
		}

		/// <summary>
		/// Example: "ChildItfs" gives "ChildItfsElemIdArray".
		/// </summary>
		public string ChildrenElemIdsVarName
		{
			get { return _stChildItfArrayName + "ElemIdArray"; }
		}

	}
}
