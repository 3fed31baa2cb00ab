using System;
using System.Collections;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.CAMEditor
{

	/// <summary>
	/// Enumeration wrapper for the IPropertyViewObjectWrapper interface.
	/// </summary>
	public class EnumPropertyWrapper : IPropertyViewObjectWrapper
	{
		#region IPropertyViewObjectWrapper Members
		/// <summary>
		/// Constructor for enumerations.
		/// </summary>
		/// <param name="stlEnumValues"> Array of strings, which will be shown as enum elements in the property view.</param>
		public EnumPropertyWrapper(string[] stlEnumValues)
		{	
			// The selection starts at the first element.
			_objectList = new ArrayList();
			for(int i  = 0; i < stlEnumValues.Length; ++i)
			{
				_objectList.Add(stlEnumValues[i]);
			}
			_nSelection = 0;
		}

		/// <summary>
		/// Returns the index of the selected string in the list of enum elements.
		/// </summary>
		/// <param name="arrayObject">ArrayList containing the selected string.</param>
		/// <returns>Index of the string, or 0 if it is not found.</returns>
		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			// Only the first entry is compared, by its string form. With duplicate strings the
			// first match wins.
			object o = arrayObject[0];
			for(int i = 0; i < _objectList.Count; ++i)
			{
				if(_objectList[i].ToString().Equals(o.ToString()))
					return i;
			}
			return 0;
		}

		/// <summary>
		/// Returns the list of enum elements.
		/// </summary>
		/// <param name="standardObject">Standard object to convert.</param>
		/// <returns>ArrayList of the enum element strings.</returns>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			// Returns the internal list itself, whatever standardObject is.
			return _objectList;
		}

		/// <summary>Returns the ArrayList of strings.<br></br>The strings contain the items for the dropdown list. </summary>
		public ArrayList ArrayListObject
		{
			get{ return _objectList;}
			// Replacing the list leaves _nSelection unchanged, so it may point past the new list's
			// end.
			set{_objectList = value;}
		}
		
		/// <summary>Returns the index of the selected enum element.</summary>
		public object StandardObject
		{
			get
			{
				return _nSelection;
			}
			set 
			{
				// value is matched against the index as a string, so 2 and "2" both select element
				// 2. A non-numeric or out-of-range value leaves the selection unchanged, and null
				// throws.
				for(int i = 0; i < _objectList.Count; ++i)
				{
					if(i.ToString().Equals(value.ToString()))
						_nSelection = i;
				}
			}
		}
		#endregion
		#region private fields and functions
		private ArrayList _objectList;			//liste mit strings
		private int _nSelection;				//selection in der elemente
        #endregion
    }
}
