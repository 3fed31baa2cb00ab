using System;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Wraps a list of visualization access right infos
	/// </summary>
	public class UserManagementPropertyWrapper  : IPropertyViewObjectWrapper
	{
		private ArrayList _objectList=null;
		private ArrayList _groupAndInfoList = null;
		
		/// <summary>
		/// Create a UserManagementPropertyWrapper
		/// </summary>
		/// <param name="objectList">list of access right infos</param>
		public UserManagementPropertyWrapper(ArrayList objectList)
		{
			try
			{
				_objectList = objectList;
				_groupAndInfoList = (ArrayList)ConvertToStandardObject(_objectList);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.Assert(false, ex.Message);
			}
		}


		/// <summary>
		/// Convert a ArrayListObject to a standard object
		/// </summary>
		/// <param name="arrayObject">Object to convert</param>
		/// <returns>The standard dotnet object</returns>
		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			// The result always has as many entries as the input. Null entries and entries not
			// implementing IVisuAccessRightInfo become a new default VisuAccessRightInfo.
			ArrayList retVal = new ArrayList();
			int nCount = arrayObject.Count;
			object obj = null;
      
			if(nCount > 0)
			{
				for(int i=0; i < nCount; i++)
				{
					obj = arrayObject[i];
					VisuAccessRightInfo visuAccesRight = new VisuAccessRightInfo();
					if(obj != null && obj is IVisuAccessRightInfo)
					{
						// The cast is to the concrete class, so an IVisuAccessRightInfo of another
						// class throws InvalidCastException.
						visuAccesRight = (VisuAccessRightInfo)obj;
					}
					retVal.Add(visuAccesRight);
				}
			}
			return retVal;
		}
    
		/// <summary>
		/// Convert a standard object to a ArrayListObject
		/// </summary>
		/// <param name="standardObject">Object to convert</param>
		/// <returns>The wrapped ArrayListObject</returns>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			if (standardObject == null)
			{
				throw new ArgumentNullException("standardObject");
			}

			// The same list instance is returned, so after StandardObject is set both fields refer
			// to one list.
			ArrayList userManag = (ArrayList)standardObject;
			return userManag;
		}

		/// <summary>
		/// ArrayListObject
		/// </summary>
		public ArrayList ArrayListObject
		{
			set
			{
				_objectList = value;
				// Debug builds assert exactly nine entries here, while ConvertToStandardObject
				// accepts any count.
				System.Diagnostics.Debug.Assert(_objectList.Count == 9);
				_groupAndInfoList = (ArrayList)ConvertToStandardObject(_objectList);
			}
			get
			{
				return _objectList;
			}
		}
    
		/// <summary>
		/// Standardobject
		/// </summary>
		public object StandardObject
		{
			set
			{
				_groupAndInfoList = (ArrayList)value;
				_objectList = ConvertToArrayObject(_groupAndInfoList);
			}
			get
			{
				return _groupAndInfoList;
			}
		}
	}
}
