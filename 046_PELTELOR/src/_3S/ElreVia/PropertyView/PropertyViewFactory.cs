/*
 * Registers the property view with the view framework under a type guid, giving it a localized
 * name, description and icon. It also provides a factory that creates property view nodes and
 * items.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using System.Drawing;

namespace PELTELOR.ElreVia.PropertyView
{
	#region PropertyViewFactory

	[
	TypeGuid("{458169A4-3ABD-4340-AB70-8B75496D76AA}")
	]
	public class PropertyViewFactory: IViewFactory
	{
		public string Description { get { return Strings.GetString("PropertyViewFactory_Description"); } }

		public IView Create()								{ return new PropertyView(); }
		
		public string Name { get { return Strings.GetString("PropertyViewFactory_Name"); } }

		public Icon SmallIcon { get { return Strings.GetIcon("PropertyViewSmall.ico"); } }
		/// <summary>
		/// Both icon sizes come from the same small icon resource.
		/// </summary>
		public Icon LargeIcon { get { return SmallIcon; } }


		public static Guid TypeGuid
		{
			get
			{
				object[] attrs	= typeof(PropertyViewFactory).GetCustomAttributes(
					typeof(TypeGuidAttribute), false);
				// Reads the TypeGuid attribute declared on this class. Indexing attrs[0] depends
				// on that attribute staying on the declaration.
				TypeGuidAttribute attr = (TypeGuidAttribute)attrs[0];
				return attr.Guid;
			}
		}
	}

	#endregion						 // PropertyViewFactory


	#region PropertyViewNodeItemFactory

	[
	TypeGuid("{2464F36C-FAA7-4680-AB6D-44DA67CA9035}")
	]
	public class PropertyViewNodeItemFactory: IPropertyViewNodeItemFactory
	{
		public IPropertyViewNode CreatePropertyViewNode()
		{
			return new PropertyViewNode();
		}

		public IPropertyViewItem CreatePropertyViewItem()
		{
			return new PropertyViewItem();
		}
	}

	#endregion
}
