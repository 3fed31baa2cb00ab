using System;
using System.ComponentModel.Design;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Collection editor of the package items in the property grid. ItemsChanged is raised each
	/// time it sets the edited items, so open designers can refresh their grids.
	/// </summary>
	internal class ItemsCollectionEditor : CollectionEditor
	{
		public static event EventHandler ItemsChanged;

		public ItemsCollectionEditor(Type type)
			: base(type)
		{
		}

		protected override object SetItems(object editValue, object[] value)
		{
			object result = base.SetItems(editValue, value);
			if (ItemsChanged != null)
				ItemsChanged(this, EventArgs.Empty);
			return result;
		}
	}
}
