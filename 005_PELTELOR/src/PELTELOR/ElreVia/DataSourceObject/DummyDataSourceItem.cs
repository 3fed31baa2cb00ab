using System;
using PELTELOR.ElreVia.DataSourceObject;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>
	/// This placeholder item carries only a path. It has no name, guid or type.
	/// </summary>
	public class DummyDataSourceItem : DataSourceItemBase
	{
		#region DataSourceItemBase overrides

		private string _stPath = string.Empty;

		public DummyDataSourceItem(string stPath)
		{
			// The path is stored as given. A null path replaces the empty default, and Path then
			// returns null.
			_stPath = stPath;
		}

		/// <summary>	Calculates the path of the element without name. </summary>
		public override string Path
		{
			get
			{
				return _stPath;
			}
		}

		/// <summary> Creates a new instance with the same values as this instance. </summary>
		/// <returns> Returns the new instance </returns>
		public override IDataSourceItem Duplicate()
		{
			// Duplicate always returns null for this item, so callers get no copy of it.
			return null;
		}

		/// <summary>	Gets the html documentation of the item. </summary>
		public override string HtmlDocumentation
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>	Returns an appropriate type specifier of the item if available. </summary>
		public override string Type
		{
			get
			{
				return string.Empty;
			}
		}
		#endregion
	}
}
