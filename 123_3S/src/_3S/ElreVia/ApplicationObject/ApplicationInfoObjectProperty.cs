using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.ApplicationObject
{

	/// <summary>
	/// Object property implementation with storage version 3.
	/// </summary>
	[TypeGuid("{86B3EDF4-9DCC-4f07-85B0-CCB2D559C8B0}")]
	[StorageVersion("3.3.2.0")]
	public class ApplicationInfoObjectProperty : GenericObject2, IApplicationInfoObjectProperty
	{
		#region Private Members

		/// <summary>
		/// Deep duplication gives a copy its own table instead of sharing this one.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.3.2.0")]
		[DefaultSerialization("Properties")]
		private Hashtable _properties = new Hashtable();
		/// <summary>
		/// Key names are rebuilt on demand. Every method that changes _properties must reset this
		/// to null.
		/// </summary>
		private string[] _cachedKeys;

		#endregion

		#region IObjectProperty Members

		/// <summary>
		/// Gets the property names.
		/// </summary>
		public string[] Keys
		{
			get
			{
 				if (_cachedKeys == null)
				{
					_cachedKeys = new string[_properties.Count];
					int n = 0;
					foreach (string stKey in _properties.Keys)
					{
						_cachedKeys[n++] = stKey;
					}
				}
				// Callers get the cached array itself, in Hashtable enumeration order.
				return _cachedKeys;
			}
		}

		/// <summary>
		/// Checks whether the given key is stored in this property.
		/// </summary>
		/// <param name="stKey"></param>
		/// <returns></returns>
		public bool ContainsValue(string stKey)
		{
			return _properties.ContainsKey(stKey);
		}

		/// <summary>
		/// Gets the value stored with the given key.
		/// </summary>
		/// <param name="stKey">Name of the property.</param>
		public object GetValue(string stKey)
		{
			// A missing key yields null, the same as a key stored with a null value.
			return _properties[stKey];
		}

		/// <summary>
		/// Sets the value stored with the given key.
		/// </summary>
		/// <param name="stKey">Name of the property.</param>
		/// <param name="value">Value of the property.</param>
		public void PutValue(string stKey, object value)
		{
			// The indexer adds a new key or replaces the value of an existing one without
			// throwing.
			_properties[stKey] = value;
			_cachedKeys = null;
		}

		/// <summary>
		/// Removes the value stored with the given key.
		/// </summary>
		/// <param name="stKey">Name of the property.</param>
		public void RemoveValue(string stKey)
		{
			_properties.Remove(stKey);
			_cachedKeys = null;
		}

		#endregion
	}
}
