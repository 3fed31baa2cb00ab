/*
 * Stores a variable's name, its type and an optional position. Attributes are added one by one
 * into a list that is created on the first add.
 */
using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
	public class ImplicitVariable : IImplicitVariable
	{
		public ImplicitVariable(long lPos, string stName, string stType)
		{
			Position = lPos;
			Name = stName;
			Type = stType;
		}


		/// <summary>
		/// Position is not set here and keeps its default value of 0.
		/// </summary>
		public ImplicitVariable(string stName, string stType)
		{
			Name = stName;
			Type = stType;			
		}


		/// <summary>
		/// When only a name is given, Type is set to the marker "__LAZY".
		/// </summary>
		public ImplicitVariable(string stName)
		{
			Name = stName;
			Type = "__LAZY";	
		}

		private LList<IAttribute> _attrs;

		public void AddAttribute(Attribute attribute)
		{
			if (null == _attrs)
				_attrs = new LList<IAttribute>();
			_attrs.Add(attribute);
		}


		#region IImplicitVariable Members

		public long Position { get; private set; }
		public string Name { get; private set; }
		public string Type { get; private set; }
		
		/// <summary>
		/// Returns null, not an empty array, until AddAttribute has run at least once.
		/// </summary>
		public IAttribute[] Attributes
		{
			get 
			{ 
				if (_attrs != null)
					return _attrs.ToArray();
				return null;
			}
		}

		#endregion
	}
}
