/*
 * Holds data read back about installed packages and supplies factories that create elements in a
 * package design. PackageInstallationInfo keeps the values given to its constructor and returns
 * them through getters. LocalizedStringFromDatabase answers text lookups from a culture-to-text
 * dictionary, falling back through parent cultures to the neutral text. Each of the three
 * factories reports which parents it accepts and, in Create, builds a new element and attaches it
 * to that parent, taking a unique id from the design context where it sets one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Every value is fixed at construction; the plugin and library lists are kept as the
	/// references passed in, not copied.
	/// </summary>
	internal class PackageInstallationInfo : IPackageInstallationInfo3
	{
		private Guid _id;
		private Version _version;
		private ILocalizedString _lstName;
		private ILocalizedString _lstVendor;
		private ILocalizedString _lstCopyright;
		private ILocalizedString _lstDescription;
		private Icon _icon;
		private Version _requiredInstallerVersion;
		private DateTime _dtTimestamp;
		private string _url;
		private IStoreInfo _storeInfo;
		private bool _storePackage;
		private IUpdateInfo _updateInfo;
		private IList<IPluginInfo> _pluginInfos;
		private IList<ILibraryInfo> _libraryInfos;
		private bool _bHideInUI;

		internal PackageInstallationInfo(Guid id, Version version, ILocalizedString lstName, ILocalizedString lstVendor, ILocalizedString lstCopyright, ILocalizedString lstDescription, Icon icon, Version requiredInstallerVersion, DateTime dtTimestamp, string url, IStoreInfo storeInfo, bool storePackage, IUpdateInfo updateInfo, IList<IPluginInfo> pluginInfos, IList<ILibraryInfo> libraryInfos, bool bHideInUI)
		{
			_id = id;
			_version = version;
			_lstName = lstName;
			_lstVendor = lstVendor;
			_lstCopyright = lstCopyright;
			_lstDescription = lstDescription;
			_icon = icon;
			_requiredInstallerVersion = requiredInstallerVersion;
			_dtTimestamp = dtTimestamp;
			_url = url;
			_storeInfo = storeInfo;
			_storePackage = storePackage;
			_updateInfo = updateInfo;
			_pluginInfos = pluginInfos;
			_libraryInfos = libraryInfos;
			_bHideInUI = bHideInUI;
		}

		public Guid Id
		{
			get { return _id; }
		}
		
		public Version Version
		{
			get { return _version; }
		}
		
		public ILocalizedString Name
		{
			get { return _lstName; }
		}
		
		public ILocalizedString Vendor
		{
			get { return _lstVendor; }
		}
		
		public ILocalizedString Copyright
		{
			get { return _lstCopyright; }
		}
		
		public ILocalizedString Description
		{
			get { return _lstDescription; }
		}
		
		public Icon Icon
		{
			get { return _icon; }
		}
		
		public Version RequiredInstallerVersion
		{
			get { return _requiredInstallerVersion; }
		}
		
		public DateTime Timestamp
		{
			get { return _dtTimestamp; }
		}

		public string URL
		{
			get { return _url; }
		}

		public IStoreInfo StoreInfo
		{
			get { return _storeInfo; }
		}

		public bool StorePackage
		{
			get { return _storePackage; }
		}

		public IUpdateInfo UpdateInfo
		{
			get { return _updateInfo; }
		}

		public IList<IPluginInfo> PluginInfos
		{
			get { return _pluginInfos; }
		}

		public IList<ILibraryInfo> LibraryInfos
		{
			get { return _libraryInfos; }
		}

		public bool HideInUI
		{
			get { return _bHideInUI; }
		}

		/// <summary>
		/// Requires Name to be non-null; a neutral name "Tool" with version 1.2 gives "Tool (1.2)".
		/// </summary>
		public override string ToString()
		{
			return Name.NeutralString + " (" + Version + ")";
		}
	}

	internal class LocalizedStringFromDatabase : ILocalizedString
	{
		private string _stNeutralString = null;
		private Dictionary<CultureInfo, string> _localizedStrings = null;

		/// <summary>
		/// Both arguments are required; the dictionary is kept by reference, so later changes made
		/// through the caller's reference show up here.
		/// </summary>
		internal LocalizedStringFromDatabase(string stNeutralString, Dictionary<CultureInfo, string> localizedStrings)
		{
			if (stNeutralString == null)
			{
				throw new ArgumentNullException("stNeutralString");
			}
			
			if (localizedStrings == null)
			{
				throw new ArgumentNullException("localizedStrings");
			}

			_stNeutralString = stNeutralString;
			_localizedStrings = localizedStrings;
		}
		
		public string LocalizedString
		{
			get
			{
				return GetLocalizedString(System.Threading.Thread.CurrentThread.CurrentUICulture);
			}
		}
		
		/// <summary>
		/// Builds a new array from the dictionary keys on every call, so changing the returned
		/// array does not change the stored cultures.
		/// </summary>
		public CultureInfo[] DefinedCultures
		{
			get
			{
				return new List<CultureInfo>(_localizedStrings.Keys).ToArray();
			}
		}
		
		public string GetLocalizedString(CultureInfo culture)
		{
			if (culture == null)
			{
				throw new ArgumentNullException("culture");
			}
			
			// Walks from the given culture up through its parents and stops before the invariant
			// culture. For de-AT it tries de-AT, then de, then returns NeutralString; a culture
			// stored with null text counts as missing.
			for (; culture != null && culture != CultureInfo.InvariantCulture; culture = culture.Parent)
			{
				string stLocalized;
				_localizedStrings.TryGetValue(culture, out stLocalized);
				if (stLocalized != null)
				{
					return stLocalized;
				}
			}
			
			return NeutralString;
		}

		public string NeutralString
		{
			get
			{
				return _stNeutralString;
			}
		}
	}
	
	internal class ComponentFactory : IElementFactory2
	{
		public bool AcceptsParent(object parent)
		{
			if (parent is Package || parent is Component)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// For a package parent the new component is added to the package; for a component parent
		/// it is added to that component, takes its package from it and records it as
		/// ParentComponent. Any other parent returns null.
		/// </summary>
		public object Create(object parent)
		{
			Component cmp = null;
			if (parent is Package)
			{
				cmp = new Component((Package) parent);
				cmp.Id = Manager.PackageDesignContext.GetUniqueId();
				((Package) parent).AddObject(cmp);
			}
			else if (parent is Component)
			{
				cmp = new Component((Package)((Component)parent).Package);
				cmp.Id = Manager.PackageDesignContext.GetUniqueId();
				cmp.ParentComponent = (IComponent) parent;
				((Component) parent).AddObject(cmp);
			}
			
			return cmp;
		}
		
		public string Name
		{
			get { return FactoryStrings.ComponentFactoryName; }
		}
		
		public string Description
		{
			get { return FactoryStrings.ComponentFactoryDescription; }
		}
		
		public Icon Icon
		{
			get { return Properties.Resources.Component; }
		}

		public FactoryCategory Category
		{
			get { return FactoryCategory.Structure; }
		}

		public bool Enabled
		{
			get { return true; }
		}
	}

	internal class TargetDirectoryDefinitionFactory : IElementFactory2
	{
		public bool AcceptsParent(object parent)
		{
			if (parent is Package)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Casts the parent to Package without checking, so AcceptsParent must have returned true
		/// for it.
		/// </summary>
		public object Create(object parent)
		{
			TargetDirectoryDefinition dir = new TargetDirectoryDefinition();
			dir.Id = Manager.PackageDesignContext.GetUniqueId();
			((Package) parent).AddObject(dir);
			return dir;
		}
		
		public string Name
		{
			get { return FactoryStrings.TargetDirectoryDefinitionFactoryName; }
		}
		
		public string Description
		{
			get { return FactoryStrings.TargetDirectoryDefinitionFactoryDescription; }
		}
		
		public Icon Icon
		{
			get { return null; }
		}

		public FactoryCategory Category
		{
			get { return FactoryCategory.Structure; }
		}

		public bool Enabled
		{
			get { return true; }
		}
	}

	internal class MinimumPlugInVersionDependencyFactory : IElementFactory2
	{
		public bool AcceptsParent(object parent)
		{
			if (parent is Component)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// The new dependency is attached to the component but, unlike the other two factories'
		/// elements, is given no id here.
		/// </summary>
		public object Create(object parent)
		{
			MinimumPlugInVersionDependency dep = new MinimumPlugInVersionDependency();
			((Component) parent).AddObject(dep);
			return dep;
		}
		
		public string Name
		{
			get { return FactoryStrings.MinimumPlugInVersionDependencyFactoryName; }
		}
		
		public string Description
		{
			get { return FactoryStrings.MinimumPlugInVersionDependencyFactoryDescription; }
		}
		
		public Icon Icon
		{
			get { return null; }
		}

		public FactoryCategory Category
		{
			get { return FactoryCategory.Dependency; }
		}

		public bool Enabled
		{
			get { return true; }
		}
	}
}
