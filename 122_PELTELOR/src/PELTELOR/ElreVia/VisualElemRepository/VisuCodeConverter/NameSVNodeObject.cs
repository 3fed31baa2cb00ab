/*
 * Pairs a name with an ISVNode and orders such pairs by name, so a list of them can be sorted
 * alphabetically.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	public class NameSVNodeObject : IComparable<NameSVNodeObject>
	{
		private string _stName;
		private ISVNode _node;

		public NameSVNodeObject()
		{
			_stName = "";
			_node = null;
		}

		public NameSVNodeObject( string stName, ISVNode node )
		{
			_stName = stName;
			_node = node;
		}

		public string Name
		{
			get { return _stName; }
			set { _stName = value; }
		}

		public ISVNode SVNode
		{
			get { return _node; }
			set { _node = value; }
		}

		#region IComparable<NameSVNodeObject> Members

		/// <summary>
		/// A null other counts as smaller; names use the culture-sensitive string.Compare, where a
		/// null name sorts first.
		/// </summary>
		public int CompareTo( NameSVNodeObject other )
		{
			if( other == null )
				return 1;

			return string.Compare( _stName, other._stName );
		}

		#endregion
	}
}
