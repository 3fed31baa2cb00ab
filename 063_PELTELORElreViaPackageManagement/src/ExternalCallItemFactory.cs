using System.Drawing;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Editor factory for external calls, which sit under a component. The designer offers it as a
	/// submenu that creates the call together with its installation or uninstallation.
	/// </summary>
	internal class ExternalCallItemFactory : IElementFactory2
	{
		public bool AcceptsParent(object parent)
		{
			return parent is Component;
		}

		public object Create(object parent)
		{
			if (!(parent is Component))
				return null;
			ExternalCallItem item = new ExternalCallItem();
			((Component)parent).AddObject(item);
			return item;
		}

		public string Name
		{
			get { return FactoryStrings.ExternalCallItemFactoryName; }
		}

		public string Description
		{
			get { return FactoryStrings.ExternalCallItemFactoryDescription; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public FactoryCategory Category
		{
			get { return FactoryCategory.Content; }
		}

		public bool Enabled
		{
			get { return true; }
		}
	}

	/// <summary>
	/// Editor factory for the installation process of an external call that has none yet; Create
	/// gives the call's installation, making it first where it is missing.
	/// </summary>
	internal class InstallationFactory : IElementFactory2
	{
		public bool AcceptsParent(object parent)
		{
			return parent is ExternalCallItem && ((ExternalCallItem)parent).Installation == null;
		}

		public object Create(object parent)
		{
			ExternalCallItem item = parent as ExternalCallItem;
			if (item == null)
				return null;
			if (item.Installation == null)
				item.Installation = new ProcessInfo();
			return item.Installation;
		}

		public string Name
		{
			get { return FactoryStrings.InstallationFactoryName; }
		}

		public string Description
		{
			get { return FactoryStrings.InstallationFactoryDescription; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public FactoryCategory Category
		{
			get { return FactoryCategory.None; }
		}

		public bool Enabled
		{
			get { return true; }
		}
	}

	/// <summary>
	/// Editor factory for the uninstallation process of an external call that has none yet; Create
	/// gives the call's uninstallation, making it first where it is missing.
	/// </summary>
	internal class UninstallationFactory : IElementFactory2
	{
		public bool AcceptsParent(object parent)
		{
			return parent is ExternalCallItem && ((ExternalCallItem)parent).Uninstallation == null;
		}

		public object Create(object parent)
		{
			ExternalCallItem item = parent as ExternalCallItem;
			if (item == null)
				return null;
			if (item.Uninstallation == null)
				item.Uninstallation = new ProcessInfo();
			return item.Uninstallation;
		}

		public string Name
		{
			get { return FactoryStrings.UninstallationFactoryName; }
		}

		public string Description
		{
			get { return FactoryStrings.UninstallationFactoryDescription; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public FactoryCategory Category
		{
			get { return FactoryCategory.None; }
		}

		public bool Enabled
		{
			get { return true; }
		}
	}
}
