/*
 * Presents a list of strings as a single-choice property whose standard value is the index of the
 * selected string. String input is matched against the list entries by text to find that index,
 * and non-string input is taken as the index directly. The list is copied from the constructor
 * array and can be replaced through ArrayListObject. The selection starts at 0.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using System.Collections;

namespace PELTELOR.ElreVia.LibManEditor
{
	public class EnumPropertyWrapper : IPropertyObjectWrapper
	{
		private ArrayList _objectList;
		private int _nSelection;

		public EnumPropertyWrapper(string[] stlEnumValues)
		{
			_objectList = new ArrayList();
			for(int i=0; i<stlEnumValues.Length;i++)
			{
				_objectList.Add(stlEnumValues[i]);
			}
			_nSelection=0;
		}
		
		#region IPropertyObjectWrapper Members

		public object ConvertToStandardObject(System.Collections.ArrayList arrayObject)
		{
			// Only the first element is read, so an empty list throws. For the list {"A","B","C"},
			// the input "B" returns 1, and an unknown string falls through to 0, which cannot be
			// told apart from the first entry.
			object tmpObj=arrayObject[0];
			if(tmpObj.GetType() == typeof(string))
			{
                for (int i = 0; i < _objectList.Count; i++)
				{
					if(_objectList[i].ToString().Equals(tmpObj.ToString()))
					{
                        return i;
					}
				}
			}
			else
			{
				return tmpObj;
			}
            return 0;
		}

		public System.Collections.ArrayList ConvertToArrayObject(object standardObject)
		{
			// The argument is ignored; the whole item list is always returned.
			return _objectList;
		}
		/// <summary>
		/// Items, from where the user can select a single one
		/// </summary>
		public System.Collections.ArrayList ArrayListObject
		{
			get
			{
				return _objectList;
			}
            set
            {
                _objectList = value;
            }
		}

		/// <summary>
		/// Current, selected item from the list
		/// </summary>
		public object StandardObject
		{
			get
			{
				return _nSelection;
			}
			set
			{
				// With duplicate texts the loop keeps the last matching index. An unmatched string
				// leaves the selection unchanged. A non-string value must be a boxed int, or the
				// cast throws.
				if(value.GetType() == typeof(string))
				{
                    for (int i = 0; i < _objectList.Count; i++)
					{
						if(_objectList[i].ToString().Equals(value.ToString()))
						{
							_nSelection=i;
						}
					}
				}
				else
				{
					this._nSelection=(int)value;
				}
			}
		}

		#endregion
	}
}
