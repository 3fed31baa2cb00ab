/*
 * Package item that installs one help extension file for the current target profile. It is built
 * from XML with a required Path and an optional Annotation. Installing copies the extracted file
 * into "Online Help\Extensions" under the component root, in a subfolder named after the context's
 * target profile. Every installation method computes that path through GetTargetPath, which
 * rejects a null context before any file work. Setting Path raises PathChanged with the old and
 * new paths.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Drawing.Design;

namespace PELTELOR.ElreVia.PackageManagement
{
	#region OnlineHelpMergeItem

	[Serializable]
	internal class OnlineHelpMergeItem : AbstractItem, IOnlineHelpMergeItem
	{
		#region Construction

		/// <summary>
		/// Same checks as the other help item, but only Path and Annotation are allowed, with no
		/// Culture element.
		/// </summary>
		internal OnlineHelpMergeItem(IEnvironment env, XmlElement element, Package package)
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
			XmlHelper.CheckAllowedElementsNoAttributes(element, "Path", "Annotation");
			XmlElement pathElement = XmlHelper.GetRequiredSingleElement(element, "Path");
			_path = new Path(pathElement, package);
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}

		/// <summary>
		/// Designer constructor: the path stays null until set, so GetDataText and the installation
		/// methods need Path assigned first.
		/// </summary>
		internal OnlineHelpMergeItem()
		{
			// Use default environment
			_env = new EnvironmentImpl();
		}

		#endregion
		#region Properties

		[LocalizedDescription("PropertyGridOnlineHelpMergeItemDescriptionAttributePath")]
		[Browsable(true)]
		[TypeConverterAttribute(typeof(PathConverter))]
		[EditorAttribute(typeof(PathEditor), typeof(UITypeEditor))]
		[Mandatory(MandatoryCheckType.Path)]
		[Mandatory(MandatoryCheckType.FileExists)]
		[LocalizedDisplayName("PropertyGridOnlineHelpMergeItemDisplayNameAttributePath")]
		public IPath Path
		{
			get { return _path; }
			set
			{
				IPath oldPath = _path;
				// The cast to the concrete Path type throws InvalidCastException for other IPath
				// implementations; null is accepted.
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
			get { return ItemKind.OnlineHelpMerge; }
		}

		#endregion
		#region Other Members

		public override string GetKindText()
		{
			return Properties.Resources.OnlineHelpMergeItem;
		}

		public override string GetDataText()
		{
			return _path.ArchivePath;
		}

		#endregion
		#region IPathBasedItem members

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
		#region IPackageDesignEntity members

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
			return "ELREVIA_Package_Designer.chm::/PD_OnlineHelpMerge.htm";
		}
		#endregion
		#region IPackageEntity members

		#region IPackageEntity Members

		/// <summary>
		/// The id includes the target profile, so the same file installed for two profiles produces
		/// two distinct ids.
		/// </summary>
		public override String GetDataId(IPackageInstallationContext context)
		{
			return GetTargetPath(context);
		}

		public override String GetSourceChecksum(IPackageInstallationContext context)
		{
			return Common.CalculateFileChecksum(_path.ExtractedLocalPath);
		}

		public override String GetTargetChecksum(IPackageInstallationContext context)
		{
			return Common.CalculateFileChecksum(GetTargetPath(context));
		}

		/// <summary>
		/// Overwrites any existing copy and creates missing folders; a restart is never needed.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string targetPath = GetTargetPath(context);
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
		/// A missing file is not an error; the folders are left in place.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string targetPath = GetTargetPath(context);
			if (File.Exists(targetPath))
			{
				File.Delete(targetPath);
			}
			bNeedRestart = false;
		}

		/// <summary>
		/// For a root of C:\App, profile "Default" and archive path Help\Ext.chm, this gives
		/// C:\App\Online Help\Extensions\Default\Ext.chm; only the archive file name is kept, not
		/// its folder.
		/// </summary>
		private string GetTargetPath(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			return System.IO.Path.Combine(
				System.IO.Path.Combine(
				System.IO.Path.Combine(_env.ComponentManager.RootFolder,
				@"Online Help\Extensions"),
				context.CurrentTargetProfile), System.IO.Path.GetFileName(_path.ArchivePath));
		}

		/// <summary>
		/// Always requests elevation, since files are written beneath the component manager's root
		/// folder.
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
		#endregion

		#region Data

		private IEnvironment _env;
		private Path _path;

		#endregion
	}

	#endregion
}
