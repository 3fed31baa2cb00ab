using System;
using System.Collections;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// ************************************************************************
	/// <summary>
	/// Wrapper for Properties that allows to pass strings representing an enumeration as
	/// constructor parameter to PropertyView</summary>
	/// ************************************************************************
	public class EnumPropertyWrapper : IPropertyViewObjectWrapper
	{
		private ArrayList _objectList;

		private int _nSelection;

		public EnumPropertyWrapper(string[] stlEnumValues)
		{
			_objectList = new ArrayList();

			// A null array throws here. Duplicate strings are kept as separate entries.
			for(int i= 0; i < stlEnumValues.Length; i++)
			{
				_objectList.Add(stlEnumValues[i]);
			}
			
			_nSelection = 0;
		}

		#region IPropertyViewObjectWrapper Members

		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			// Only the first entry is read, so an empty list throws. An unmatched string maps to
			// 0, the same as the first value.
			object oSelection = arrayObject[0];
			if(oSelection.GetType() == typeof(string))
			{
				for(int i = 0; i < _objectList.Count; i++)
				{
					if(_objectList[i].ToString().Equals(oSelection.ToString()))
					{
						return i;
					}
				}
			}
			else
			{
				throw new InvalidOperationException("Enum contents has to be of type 'string'");
			}

			return 0;
		}
		/// <summary>
		/// Converts standard object in ArrayList.
		/// </summary>
		/// <remarks>
		/// In this case you can ignore the parameter because the list of values accessible via ComboBox
		/// is fixed in the constructor of that wrapper class.
		/// </remarks>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			// Returns the list instance itself, so a caller that changes it changes this wrapper's
			// values.
			return _objectList;
		}

		public ArrayList ArrayListObject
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

		public object StandardObject
		{
			get
			{
				return _nSelection;
			}
			set
			{
				if(value.GetType() == typeof(string))
				{
					// There is no break, so with duplicate strings the last match wins. An
					// unmatched string leaves the selection unchanged.
					for(int i = 0; i < _objectList.Count; i++)
					{
						if(_objectList[i].ToString().Equals(value.ToString()))
						{
							_nSelection = i;
						}
					}
				}
				else if(_nSelection.GetType().IsAssignableFrom(value.GetType()))
				{
					_nSelection = (int) value;
				}
				else
				{
					throw new InvalidOperationException("Enum contents has to be of type 'string' or 'int'");
				}
			}
		}

		#endregion
	}
}
