namespace PELTELOR.ElreVia.NavigatorControl
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	
	/// <summary>
	/// NodeComparer based on object type and object name. Comparison based on object type
	/// can be disabled by setting <see cref="SortByType"/> to <c>false</c>.
	/// </summary>
	internal class DefaultProjectModelNodeComparer : IProjectModelNodeComparer, IComparer<IProjectModelNode>
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultProjectModelNodeComparer"/> class.
		/// </summary>
		public DefaultProjectModelNodeComparer()
		{
			SortByType = true;
			SortAscending = true;
		}
		#endregion Constructor

		#region Properties
		/// <summary>
		/// Gets/sets a value that determines if the object type should be used for comparison.
		/// </summary>
		public bool SortByType { get; set; }
		
		public bool SortAscending { get; set; }
		#endregion Properties

		#region Methods
		/// <summary>
		/// Compares the two specified project model nodes and returns the result.
		/// </summary>
		/// <param name="x">First project model node.</param>
		/// <param name="y">Second project model node.</param>
		/// <returns>Less than zero of first node is less than second node,
		/// zero if both nodes are the same, greater than zero
		/// if the first node is greater than the second node.</returns>
		public int Compare(IProjectModelNode x, IProjectModelNode y)
		{
			IMetaObjectStub stubX = SystemInstances.ObjectMgr.GetMetaObjectStub(x.ProjectHandle, x.ObjectGuid);
			IMetaObjectStub stubY = SystemInstances.ObjectMgr.GetMetaObjectStub(y.ProjectHandle, y.ObjectGuid);
			// Siblings under a parent with OrderedSubObjects keep their stored order, ignoring
			// type, name and SortAscending. For example, indexes 5 and 2 give 3, so the second
			// sorts first. Objects with an empty parent GUID never use stored order.
			if((stubX.ParentObjectGuid != Guid.Empty) 
				&& (stubX.ParentObjectGuid == stubY.ParentObjectGuid))
			{
				// nodes have the same parent object.
				IMetaObjectStub stubParent = (stubX.ParentObjectGuid != Guid.Empty 
					? SystemInstances.ObjectMgr.GetMetaObjectStub(stubX.ProjectHandle, stubX.ParentObjectGuid) : null);
				if(stubParent.OrderedSubObjects)
				{
					return (stubX.Index - stubY.Index);
				}
			}
			int result = 0;

			// First: Compare by type
			if(SortByType)
			{
				Type typeX = stubX.ObjectType;
				Type typeY = stubY.ObjectType;
				Debug.Assert(typeX != null);
				Debug.Assert(typeY != null);
				// Only the simple type Name is compared, ignoring case and namespace. Types with
				// equal names in different namespaces fall through to the object name.
				result = string.Compare(
					typeX.Name,
					typeY.Name,
					StringComparison.OrdinalIgnoreCase);
			}

			// Second: Compare by object name
			if(result == 0)
			{
				result = string.Compare(
					x.Name,
					y.Name,
					StringComparison.OrdinalIgnoreCase);
			}

			// Descending?
			if(!SortAscending)
			{
				// Only the type and name result is reversed, never the stored order above.
				return -result;
			}
			return result;
		}
		#endregion Methods
	}
}
