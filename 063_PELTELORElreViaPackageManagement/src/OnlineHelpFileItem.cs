/*
 * Package item that installs one help file for one culture. It is built from XML with a required
 * Culture and Path and an optional Annotation, and the Path resolves the file inside the package.
 * Installing copies the extracted local file to the component root's "Online Help" folder, under a
 * subfolder named after the culture. Deleting removes that copy, and both the data id and the
 * target checksum come from the same computed target path. Setting Culture raises CultureChanged,
 * and setting Path raises PathChanged with the old and new paths.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Drawing.Design;

namespace PELTELOR.ElreVia.PackageManagement
{
	#region OnlineHelpFileItem

	[Serializable]
	internal class OnlineHelpFileItem : AbstractItem, IOnlineHelpFileItem
	{
		#region Events

		internal delegate void CultureChangedEventHandler(Object sender, EventArgs e);
		/// <summary>
		/// The backing event is excluded from serialization, so subscribers are not carried along
		/// when the item is serialized; outside code subscribes through the CultureChanged
		/// accessors.
		/// </summary>
		[field: NonSerialized]
		private event CultureChangedEventHandler CultureChangedEvent;
		internal event CultureChangedEventHandler CultureChanged
		{
			add { CultureChangedEvent += value; }
			remove { CultureChangedEvent -= value; }
		}

		#endregion
		#region Construction

		/// <summary>
		/// Throws ArgumentNullException for any null argument, checked before any XML is read; the
		/// environment is kept for building target paths.
		/// </summary>
		internal OnlineHelpFileItem(IEnvironment env, XmlElement element, Package package)
		{
			if (env == null)
			{
				throw new ArgumentNullException("env");
			}
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (package == null)
			{
				throw new ArgumentNullException("package");
			}
			_env = env;
			XmlHelper.CheckAllowedElementsNoAttributes(element, "Culture", "Path", "Annotation");
			_culture = XmlHelper.GetRequiredCultureInfoElement(element, "Culture");
			XmlElement pathElement = XmlHelper.GetRequiredSingleElement(element, "Path");
			_path = new Path(pathElement, package);
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}

		/// <summary>
		/// Designer constructor: culture and path stay null until they are set through the
		/// properties.
		/// </summary>
		internal OnlineHelpFileItem()
		{
			// Use default environment
			_env = new EnvironmentImpl();
		}

		#endregion

		#region IOnlineHelpFileItem Members

		[LocalizedDescription("PropertyGridOnlineHelpFileItemDescriptionAttributeCulture")]
		[Browsable(true)]
		[TypeConverterAttribute(typeof(CultureConverter))]
		[Mandatory(MandatoryCheckType.Null)]
		[LocalizedDisplayName("PropertyGridOnlineHelpFileItemDisplayNameAttributeCulture")]
		public CultureInfo Culture
		{
			get { return _culture; }
			// Raises the event after storing the value, even when the new culture equals the old
			// one or is null.
			set
			{
				_culture = value;
				if (CultureChangedEvent != null)
				{
					CultureChangedEvent(this, new EventArgs());
				}
			}
		}

		[Mandatory(MandatoryCheckType.Path)]
		[Browsable(true)]
		[TypeConverterAttribute(typeof(PathConverter))]
		[EditorAttribute(typeof(PathEditor), typeof(UITypeEditor))]
		[Mandatory(MandatoryCheckType.FileExists)]
		[LocalizedDisplayName("PropertyGridOnlineHelpFileItemDisplayNameAttributePath")]
		[LocalizedDescription("PropertyGridOnlineHelpFileItemDescriptionAttributePath")]
		public IPath Path
		{
			get { return _path; }
			// The cast to the concrete Path type throws InvalidCastException for any other IPath
			// implementation, while null passes through; handlers get both the previous and the
			// new path.
			set
			{
				IPath oldPath = _path;
				_path = (Path)value;
				if (PathChanged != null)
				{
					PathChanged(this, new PathChangedEventArgs(this, oldPath, _path));
				}
			}
		}

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.OnlineHelpFile; }
		}

		public override string GetKindText()
		{
			return Properties.Resources.OnlineHelpFileItem;
		}

		/// <summary>
		/// Requires Path to be set; shows the file's location inside the archive.
		/// </summary>
		public override string GetDataText()
		{
			return _path.ArchivePath;
		}

		protected virtual void OnCultureChanged(EventArgs e)
		{
			if (CultureChangedEvent != null)
			{
				CultureChangedEvent(this, e);
			}
		}
		#endregion

		#region IPathBasedItem Members

		[field: NonSerialized]
		public event PathChangedEventHandler PathChanged;
		protected virtual void OnPathChanged(PathChangedEventArgs e)
		{
			if (PathChanged != null)
			{
				PathChanged(this, e);
			}
		}
		#endregion

		#region IPackageDesignEntity Members

		public bool AcceptsChild(object child)
		{
			return false;
		}
		#endregion

		#region IHasAssociatedOnlineHelpTopic members

		public String GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_OnlineHelpFile.htm";
		}
		#endregion

		#region IPackageEntity members

		/// <summary>
		/// The id depends only on culture and file name, so two items with the same culture and the
		/// same file name in different archive folders share an id.
		/// </summary>
		public override String GetDataId(IPackageInstallationContext context)
		{
			return GetTargetPath();
		}

		public override String GetSourceChecksum(IPackageInstallationContext context)
		{
			// Compares the extracted package file with the installed copy, which GetTargetChecksum
			// hashes.
			return Common.CalculateFileChecksum(_path.ExtractedLocalPath);
		}

		public override String GetTargetChecksum(IPackageInstallationContext context)
		{
			return Common.CalculateFileChecksum(GetTargetPath());
		}

		/// <summary>
		/// Creates the whole folder chain if it is missing, and File.Copy with overwrite set to
		/// true replaces an existing file, so OverwriteTarget can reuse this method. A restart is
		/// never needed.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string targetPath = GetTargetPath();
			string targetFolder = System.IO.Path.GetDirectoryName(targetPath);
			if (!Directory.Exists(targetFolder))
			{
				Directory.CreateDirectory(targetFolder);
			}
			File.Copy(_path.ExtractedLocalPath, targetPath, true);
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Nothing special to do
			CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// A missing file is not an error, and the culture folder is left in place.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string targetPath = GetTargetPath();
			if (File.Exists(targetPath))
			{
				File.Delete(targetPath);
			}
			bNeedRestart = false;
		}

		/// <summary>
		/// For a root of C:\App, culture de-DE and archive path Docs\Help.chm, this gives
		/// C:\App\Online Help\de-DE\Help.chm; with the invariant culture, whose name is empty, the
		/// file lands directly in C:\App\Online Help.
		/// </summary>
		private string GetTargetPath()
		{
			return System.IO.Path.Combine(
				System.IO.Path.Combine(
				System.IO.Path.Combine(_env.ComponentManager.RootFolder, "Online Help"),
				_culture.Name), System.IO.Path.GetFileName(_path.ArchivePath));
		}

		/// <summary>
		/// Always requests elevation, since create and delete write beneath the component manager's
		/// root folder.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			return true;
		}

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			return false;
		}
		#endregion

		#region Data

		private IEnvironment _env;
		private CultureInfo _culture;
		/// <summary>
		/// Holds the concrete Path type, which is why the Path setter casts.
		/// </summary>
		private Path _path;

		#endregion
	}

	#endregion
}
