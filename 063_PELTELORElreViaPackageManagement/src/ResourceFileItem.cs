/*
 * Describes package items that install localized resource assemblies, meaning satellite assemblies
 * tied to a culture, plus one item that installs an assembly through the ComponentManager's GAC
 * call. AbstractResourceFileItem holds the Culture, supplies the property-grid setup and the
 * checksum logic, and reuses CreateTarget for overwrite. It leaves the target location to
 * GetTargetPath. PlugInResourceFileItem places files under a plug-in, version and culture folder;
 * InterfaceResourceFileItem places them under a culture folder in the common folder. All real
 * installation goes through _env.ComponentManager. GACResourceFileItem derives directly from
 * AbstractFileBasedItem, so it has no Culture, and it uses the archive file name as its data id.
 */
using System;
using System.Xml;
using System.Globalization;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.ComponentModel;
using System.IO;
using System.Drawing.Design;

namespace PELTELOR.ElreVia.PackageManagement
{
	#region AbstractResourceFileItem

	[Serializable]
	internal abstract class AbstractResourceFileItem : AbstractFileBasedItem, IResourceFileItem
	{
		#region Konstruktoren

		/// <summary>
		/// The base constructor runs first; Culture is a required child element in every resource
		/// item.
		/// </summary>
		protected AbstractResourceFileItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
			this._culture = XmlHelper.GetRequiredCultureInfoElement(element, "Culture");
		}

		protected AbstractResourceFileItem()
		{
		}

		#endregion

		#region PropertyGridstuff (Showing custom properties)

		/// <summary>
		/// Every property is wrapped. Only Path gets description text and a file-picker editor
		/// filtered to *.resources.dll files; all others get empty text and no editor.
		/// </summary>
		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection customPdc = new PropertyDescriptorCollection(new PropertyDescriptor[0]);

			foreach (PropertyDescriptor pd in pdc)
			{
				string stText = string.Empty;
				if (pd.Name == "Path")
					stText = PropertyGridStrings.PropertyGridResourceFileItemDescriptionAttributePath;
				customPdc.Add(new CustomPropertyDescriptor(pd, stText,
					pd.Name == "Path" ? new PathEditor("Resource file |*.resources.dll") : null));
			}

			return customPdc;
		}

		#endregion

		#region IResourceFileItem Member

		internal delegate void CultureChangedEventHandler(object sender, EventArgs e);
		/// <summary>
		/// The event field is excluded from serialization, so subscribed handlers are not carried
		/// along when an item is serialized.
		/// </summary>
		[field:NonSerialized]
		internal event CultureChangedEventHandler CultureChanged;

		protected CultureInfo _culture;

		[Browsable(true)]
		[LocalizedDescriptionAttribute("PropertyGridResourceFileItemDescriptionAttributeCulture")]
		[TypeConverter(typeof(CultureConverter))]
		[Mandatory(MandatoryCheckType.Null)]
		[LocalizedDisplayNameAttribute("PropertyGridResourceFileItemDisplayNameAttributeCulture")]
		public System.Globalization.CultureInfo Culture
		{
			get
			{
				return this._culture;
			}
			// The event fires on every assignment, even when the culture does not change.
			set
			{
				this._culture = value;
				if (this.CultureChanged != null)
					this.CultureChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Raises the same notification as the Culture setter, for subclasses that need to trigger
		/// it themselves.
		/// </summary>
		protected virtual void OnCultureChanged(EventArgs e)
		{
			if (this.CultureChanged != null)
				this.CultureChanged(this, e);
		}
		#endregion

		#region IHasAssociatedInformation Member

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		#endregion

		#region AbstractPackageDesignEntity-Members

		/// <summary>
		/// The data id is the computed install location, so two items that would write the same
		/// file share an id.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return this.GetTargetPath();
		}

		/// <summary>
		/// Compares the extracted package file with the installed file. GetTargetPath returns an
		/// empty string unless a subclass overrides it.
		/// </summary>
		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			return Common.CalculateFileChecksum(Path.ExtractedLocalPath);
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			return Common.CalculateFileChecksum(GetTargetPath());
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Identical functionality for installation
			CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// Installing resource assemblies is always treated as needing elevation.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			return true;
		}

		/// <summary>
		/// Subclasses override this to give the full destination path; this base version returns an
		/// empty string.
		/// </summary>
		protected virtual string GetTargetPath()
		{
			return string.Empty;
		}

		#region Internal

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			return false;
		}

		#endregion

		#endregion
	}

	#endregion

	#region PlugInResourceFileItem

	[Serializable]
	internal class PlugInResourceFileItem : AbstractResourceFileItem, IPlugInResourceFileItem
	{
		#region Konstruktoren

		/// <summary>
		/// Besides Culture and Path, a plug-in resource also requires the plug-in GUID and the
		/// Version that identify its target plug-in.
		/// </summary>
		internal PlugInResourceFileItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
			this._plugInGuid = XmlHelper.GetRequiredGuidElement(element, "PlugIn");
			this._version = XmlHelper.GetRequiredVersionElement(element, "Version");
		}

		internal PlugInResourceFileItem()
		{
			this._env = new EnvironmentImpl();
		}

		#endregion

		/// <summary>
		/// Lists the child elements allowed for this item kind; the plug-in variant is the only one
		/// that also accepts PlugIn and Version.
		/// </summary>
		protected override void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element,
				"PlugIn", "Version", "Culture", "Path", "Annotation");
		}

		#region IPlugInResourceFileItem-Members

		private Guid _plugInGuid;
		private Version _version;

		[LocalizedDescriptionAttribute("PropertyGridResourceFileItemDescriptionAttributePlugIn")]
		[LocalizedDisplayNameAttribute("PropertyGridResourceFileItemDisplayNameAttributePlugIn")]
		[Browsable(true)]
		[Mandatory(MandatoryCheckType.Guid)]
		[TypeConverter(typeof(GuidConverter))]
		public System.Guid PlugInGuid
		{
			get
			{
				return this._plugInGuid;
			}
			set
			{
				this._plugInGuid = value;
			}
		}

		[LocalizedDescriptionAttribute("PropertyGridResourceFileItemDescriptionAttributeVersion")]
		[Browsable(true)]
		[TypeConverter(typeof(VersionConverter))]
		[Mandatory(MandatoryCheckType.Version)]
		[LocalizedDisplayNameAttribute("PropertyGridResourceFileItemDisplayNameAttributeVersion")]
		public System.Version Version
		{
			get
			{
				return this._version;
			}
			set
			{
				this._version = value;
			}
		}
		#endregion

		#region AbstractEntity-Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.PlugInResourceFileItem; }
		}

		public override string GetKindText()
		{
			return Properties.Resources.PlugInResourceFileItem;
		}

		#endregion

		#region IHasAssociatedInformation Member

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_PlugInResourceFile.htm";
		}

		#endregion

		#region AbstractPackageDesignEntity-Members

		/// <summary>
		/// Hands the extracted file to the ComponentManager together with the plug-in's GUID,
		/// version and culture; both install and removal always ask for a restart.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			IPlugInName plugInName = new PlugInNameImpl(
				new PlugInName(this._plugInGuid, this._version));
			_env.ComponentManager.InstallPlugInSatelliteAssembly(
				this.Path.ExtractedLocalPath, plugInName, this._culture);
			bNeedRestart = true;
		}

		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			IPlugInName plugInName = new PlugInNameImpl(
				new PlugInName(this._plugInGuid, this._version));
			_env.ComponentManager.UninstallPlugInSatelliteAssembly(
				plugInName, this._culture);
			bNeedRestart = true;
		}

		protected override string GetTargetPath()
		{
			string plugInFolder = this._env.ComponentManager.PlugInsFolder;

			string stFileName = System.IO.Path.GetFileName(this.Path.ArchivePath);

			string stTargetPath;
			stTargetPath = System.IO.Path.Combine(plugInFolder, this._plugInGuid.ToString());
			stTargetPath = System.IO.Path.Combine(stTargetPath, this._version.ToString());
			stTargetPath = System.IO.Path.Combine(stTargetPath, this._culture.Name);
			stTargetPath = System.IO.Path.Combine(stTargetPath, stFileName);

			return stTargetPath;
		}

		#endregion
	}

	#endregion

	#region InterfaceResourceFileItem

	/// <summary>
	/// Installs a satellite assembly that is tied only to a culture, with no plug-in identity.
	/// </summary>
	[Serializable]
	internal class InterfaceResourceFileItem : AbstractResourceFileItem, IInterfaceResourceFileItem
	{
		#region Konstruktoren

		internal InterfaceResourceFileItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
		}

		internal InterfaceResourceFileItem()
		{
			this._env = new EnvironmentImpl();
		}

		#endregion

		protected override void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element,
				"Culture", "Path", "Annotation");
		}

		#region AbstractEntity-Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.InterfaceResourceFileItem; }
		}

		public override string GetKindText()
		{
			return Properties.Resources.InterfaceResourceFileItem;
		}

		#endregion

		#region IHasAssociatedInformation Member

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_InterfaceResourceFile.htm";
		}

		#endregion

		#region AbstractPackageDesignEntity-Members

		/// <summary>
		/// Installation always requests a restart.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			_env.ComponentManager.InstallInterfaceSatelliteAssembly(this.Path.ExtractedLocalPath,
				this._culture);
			bNeedRestart = true;
		}

		/// <summary>
		/// Removal is a no-op and requests no restart, so the installed file stays in place.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// no unistallation performed
			bNeedRestart = false;
		}

		protected override string GetTargetPath()
		{
			string commonFolder = this._env.ComponentManager.CommonFolder;

			string stFileName = System.IO.Path.GetFileName(this.Path.ArchivePath);

			string stTargetPath;
			stTargetPath = System.IO.Path.Combine(commonFolder, this._culture.Name);
			stTargetPath = System.IO.Path.Combine(stTargetPath, stFileName);

			return stTargetPath;
		}

		#endregion
	}

	#endregion

	#region GACResourceFileItem

	/// <summary>
	/// Derives from AbstractFileBasedItem rather than AbstractResourceFileItem, so it has no
	/// Culture property and no CultureChanged event.
	/// </summary>
	[Serializable]
	internal class GACResourceFileItem : AbstractFileBasedItem, IGACResourceFileItem
	{
		#region Konstruktoren

		internal GACResourceFileItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
		}

		internal GACResourceFileItem()
		{
			this._env = new EnvironmentImpl();
		}

		#endregion

		protected override void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element, "Path", "Annotation");
		}

		#region PropertyGridStuff

		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection customPdc = new PropertyDescriptorCollection(new PropertyDescriptor[0]);

			foreach (PropertyDescriptor pd in pdc)
			{
				string stText = string.Empty;
				if (pd.Name == "Path")
					stText = PropertyGridStrings.PropertyGridResourceFileItemDescriptionAttributePath;
				customPdc.Add(new CustomPropertyDescriptor(pd, stText,
					pd.Name == "Path" ? new PathEditor("Resource file |*.resources.dll") : null));
			}

			return customPdc;
		}
		#endregion

		#region AbstractEntity-Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.GACResourceFileItem; }
		}

		/// <summary>
		/// Uses only the file name from the archive path, so two GAC items with the same file name
		/// in different archive folders get the same id.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return System.IO.Path.GetFileName(this.Path.ArchivePath);
		}

		public override string GetKindText()
		{
			return Properties.Resources.InterfaceResourceFileItem;
		}

		#endregion

		#region IHasAssociatedInformation Member

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_GACResourceFile.htm";
		}

		#endregion

		#region AbstractPackageDesignEntity-Members

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			return Common.CalculateFileChecksum(Path.ExtractedLocalPath);
		}

		/// <summary>
		/// The installed copy is never read, so the target checksum is always an empty string.
		/// </summary>
		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			return string.Empty;
		}

		/// <summary>
		/// Hands the extracted file to the ComponentManager's GAC install and always asks for a
		/// restart.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			_env.ComponentManager.InstallGACAssembly(Path.ExtractedLocalPath);
			bNeedRestart = true;
		}

		/// <summary>
		/// Removal does nothing, so the installed assembly stays where it is.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// no unistallation performed
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Identical functionality
			CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// GAC installation is always treated as needing elevation.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			return true;
		}

		#region Internal

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			return false;
		}

		#endregion
		#endregion
	}

	#endregion
}
