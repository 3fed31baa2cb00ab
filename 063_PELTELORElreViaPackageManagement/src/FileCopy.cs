/*
 * Copies a package-supplied file over the frame's menu, toolbar or keyboard configuration file for
 * a named profile, and deletes it again. The abstract base parses Path, Profile and the annotation
 * and does all file work. Each subclass only supplies GetTargetPath, asking IFrameConfiguration2
 * for its kind of file with a null call-data value. Source and target checksums are file checksums
 * of the extracted package file and the installed file. The frame configuration is reached through
 * the environment's engine frame, and AssertEnvironmentPrerequisites reports when it lacks
 * IFrameConfiguration2.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing.Design;
	using System.IO;
	using System.Xml;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Controls;

    using PELTELOR.ElreVia.PackageManagement.Properties;

	/// <summary>
	/// <para>
	/// Description of a menu configuration.
	/// </para>
	/// </summary>
	[Serializable]
	abstract class AbstractCommandConfigurationItem : AbstractItem, ICommandConfigurationItem, IPathBasedItem, IPackageDesignEntity
	{
		#region memberfields

		/// <summary>
		/// Source of the engine frame that FrameConfiguration2 reads on every access.
		/// </summary>
		private IEnvironment _env;
		private IPath _path;
		private string _stProfile;

		#endregion

		#region initializing con/destructor

		/// <summary>
		/// Path of the installed configuration file. It is called anew by every checksum, copy,
		/// delete and elevation check.
		/// </summary>
		protected abstract string GetTargetPath();

		/// <summary>
		/// Only Path, Profile and Annotation children are allowed. Path and Profile are required,
		/// and Profile must be plain text.
		/// </summary>
		protected AbstractCommandConfigurationItem(IEnvironment env, XmlElement element, Package package)
		{
			if (env == null)
				throw new ArgumentNullException("env");
			if (element == null)
				throw new ArgumentNullException("element");
			if (package == null)
				throw new ArgumentNullException("package");
			
			this._env = env;
			XmlHelper.CheckAllowedElementsNoAttributes(element, "Path", "Profile", "Annotation");

			XmlElement pathElement = XmlHelper.GetRequiredSingleElement(element, "Path");
			this._path = new Path(pathElement, package);
			this._stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
			XmlElement profileElement = XmlHelper.GetRequiredSingleElement(element, "Profile");
			XmlHelper.CheckAllowedElementsNoAttributes(profileElement);
			this._stProfile = profileElement.InnerText;
		}

		protected AbstractCommandConfigurationItem()
		{
			// Gives designer-created items an environment so that FrameConfiguration2 can still be
			// queried.
			this._env = new EnvironmentImpl();
		}
		#endregion

		#region IMenuItemsContainer Members
		
		[Mandatory(MandatoryCheckType.Path)]
		[Mandatory(MandatoryCheckType.FileExists)]
		[Browsable(true), LocalizedDisplayName("PropertyGridAbstractMenuConfigurationItemDisplayNameAttributePath")]
		[LocalizedDescription("PropertyGridAbstractMenuConfigurationItemDescriptionAttributePath")]
		[TypeConverter(typeof(PathConverter))]
		[Editor(typeof(PathEditor), typeof(UITypeEditor))]
		public IPath Path
		{
			get	{ return this._path; }
			// The cast requires the concrete Path type; another IPath implementation throws
			// InvalidCastException. PathChanged fires with old and new values on every set, even
			// when they are equal.
			set
			{
				IPath old = this._path;
				this._path = (Path) value;
				if (this.PathChanged != null)
					this.PathChanged(this, new PathChangedEventArgs(this, old, this._path));
			}
		}

		[Mandatory(MandatoryCheckType.String)]
		[Browsable(true), LocalizedDisplayName("PropertyGridAbstractMenuConfigurationItemDisplayNameAttributeProfile")]
		[LocalizedDescription("PropertyGridAbstractMenuConfigurationItemDescriptionAttributeProfile")]
		public string Profile
		{
			get { return this._stProfile; }
			set { this._stProfile = value; }
		}

		#endregion

		public override string GetDataText()
		{
			return _stProfile;
		}

		#region IPathBasedItem Members

		/// <summary>
		/// Kept out of serialization so subscribers are not serialized along with the item.
		/// </summary>
		[field:NonSerialized]
		public event PathChangedEventHandler PathChanged;

		protected virtual void OnPathChanged(PathChangedEventArgs e)
		{
			if (this.PathChanged != null)
				this.PathChanged(this, e);
		}

		#endregion

		#region IPackageItem Members

		/// <summary>
		/// Configuration items take no child items.
		/// </summary>
		public virtual bool AcceptsChild(object child)
		{
			return false;
		}

		#endregion

		#region IAbstractActionItem Members

		/// <summary>
		/// Only the profile identifies the data, giving for example "Profile=Default".
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return string.Format("Profile={0}", this._stProfile);
		}

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			// Equal checksums mean the installed file matches the file shipped in the package.
			return Common.CalculateFileChecksum(this._path.ExtractedLocalPath);
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			return Common.CalculateFileChecksum(this.GetTargetPath());
		}

		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string targetPath = this.GetTargetPath();
			// Missing directories are created before copying, and the overwrite flag replaces an
			// existing target file.
			string targetDir = System.IO.Path.GetDirectoryName(targetPath);
			if (!Directory.Exists(targetDir))
				Directory.CreateDirectory(targetDir);
			File.Copy(this.Path.ExtractedLocalPath, targetPath, true);
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			this.CreateTarget(context, out bNeedRestart);
		}

		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string targetPath = this.GetTargetPath();
			if (File.Exists(targetPath))
				File.Delete(targetPath);

			// Removes directories upward while they are empty and stops at the first one with
			// entries. Deleting a/b/c/f.xml, where b holds only c, removes c and then b.
			// A missing directory ends the loop, so a target directory that is already gone
			// is treated as removed.
			for (string dir = System.IO.Path.GetDirectoryName(targetPath); Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length == 0; dir = System.IO.Path.GetDirectoryName(dir))
				Directory.Delete(dir);
			// File operations alone need no restart.
			bNeedRestart = false;
		}

		#endregion

		#region IItemRequiresEnvironmentPrerequisites Members

		/// <summary>
		/// Reports the missing interface as a returned exception instead of throwing it, and
		/// returns null when the frame configuration is usable.
		/// </summary>
		public Exception AssertEnvironmentPrerequisites()
		{
			if (this.FrameConfiguration2 == null)
				return new NotImplementedException(Resources.MissingFrameConfiguration2);
			else
				return null;
		}

		#endregion

		#region private methods

		/// <summary>
		/// Null when the frame is not an IFrame7 or its configuration is not IFrameConfiguration2.
		/// It is evaluated anew on each access.
		/// </summary>
		protected IFrameConfiguration2 FrameConfiguration2
		{
			get
			{
				IFrame7 frame = _env.SystemInstances.Engine.Frame as IFrame7;
				return	frame != null ? frame.Configuration as IFrameConfiguration2 : null;
			}
		}

		#endregion

		#region IAbstractActionItem Members

		/// <summary>
		/// Elevation is needed whenever the target file path is not writable.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			string targetPath = this.GetTargetPath();
			return !Common.WriteAccess(targetPath);
		}

		#endregion

		#region Code Review Helper Methods

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			return true;
		}

		#endregion

	}


	/// <summary>   
	/// <para>
	/// Description of a menu configuration.
	/// </para>
	/// </summary>
	[Serializable]
	class MenuConfigurationItem : AbstractCommandConfigurationItem, IMenuConfigurationItem, IHasAssociatedOnlineHelpTopic
	{

		#region initializing con/destructor

		internal MenuConfigurationItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
		}

		internal MenuConfigurationItem()
		{
		}

		#endregion

		#region IItem Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get	{ return ItemKind.MenuConfiguration; }
		}

		public override string GetKindText()
		{
			return Resources.MenuConfigurationItem;
		}

		#endregion

		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_MenuConfiguration.htm";
		}

		#endregion

		#region AbstractCommandConfigurationItem Members

		/// <summary>
		/// Passes null as the call-data value, so the file depends only on Profile.
		/// </summary>
		protected override string GetTargetPath()
		{
			Debug.Assert(this.FrameConfiguration2 != null);
			return FrameConfiguration2.GetMenuConfigurationFilePath(this.Profile, null);		
		}

		#endregion
	}

	[Serializable]
	class ToolbarConfigurationItem : AbstractCommandConfigurationItem, IToolbarConfigurationItem, IHasAssociatedOnlineHelpTopic
	{

		#region initializing con/destructor

		internal ToolbarConfigurationItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
		}

		internal ToolbarConfigurationItem()
		{
		}

		#endregion

		#region IItem Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get	{ return ItemKind.ToolbarConfiguration; }
		}

		public override string GetKindText()
		{
			return Resources.ToolbarConfigurationItem;
		}

		#endregion

		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_ToolConfiguration.htm";
		}

		#endregion

		#region AbstractCommandConfigurationItem Members

		/// <summary>
		/// Same as the menu item, but for the toolbar configuration file.
		/// </summary>
		protected override string GetTargetPath()
		{
			Debug.Assert(this.FrameConfiguration2 != null);
			return FrameConfiguration2.GetToolbarConfigurationFilePath(this.Profile, null);		
		}

		#endregion
	}

	[Serializable]
	class KeyboardConfigurationItem : AbstractCommandConfigurationItem, IKeyboardConfigurationItem, IHasAssociatedOnlineHelpTopic
	{

		#region initializing con/destructor

		internal KeyboardConfigurationItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
		}

		internal KeyboardConfigurationItem()
		{
		}

		#endregion

		#region IItem Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get	{ return ItemKind.KeyboardConfiguration; }
		}

		public override string GetKindText()
		{
			return Resources.KeyboardConfigurationItem;
		}

		#endregion

		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_KeyboardConfiguration.htm";
		}

		#endregion

		#region AbstractCommandConfigurationItem Members

		/// <summary>
		/// Same as the menu item, but for the keyboard configuration file.
		/// </summary>
		protected override string GetTargetPath()
		{
			Debug.Assert(this.FrameConfiguration2 != null);
			return FrameConfiguration2.GetKeyboardConfigurationFilePath(this.Profile, null);		
		}

		#endregion
	}

}
