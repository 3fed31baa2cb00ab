/*
 * Describes a visualization extension folder shipped in a package, identified by repository,
 * company, name and version strings read from its XML element. Unlike the file-based items, it
 * parses the element itself. It checks that the referenced directory exists under the package base
 * directory and keeps both the archive-relative and extracted paths. Install, overwrite and
 * removal go to the visual element repository using the four identifying strings. Change detection
 * compares checksums of the extracted folder and of the directory the repository reports for the
 * installed extension. The property grid edits the same fields, and a path assignment raises
 * PathChanged with old and new paths.
 */
using System;
using System.Xml;
using System.ComponentModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.PackageManagement
{
	[Serializable]
	internal class VisualizationExtensionItem : AbstractItem, IVisualizationExtensionItem2
	{
		/// <summary>
		/// Environment used to reach the visual element repository; both constructors set it.
		/// </summary>
		private IEnvironment _env;

		// data for xml
		private string _stRepository = string.Empty;
		private string _stCompany = string.Empty;
		private string _stExtension = string.Empty;
		private string _stVersion = string.Empty;

		// path and annotation data
		[NonSerialized]
		private PathChangedEventHandler _PathChanged;
		/// <summary>
		/// Path as written in the package XML, relative to the package base directory.
		/// </summary>
		private string _stArchivePath = String.Empty;
		/// <summary>
		/// Absolute folder that is hashed and installed from: the package base directory combined
		/// with the archive path.
		/// </summary>
		private string _stExtractedLocalPath = String.Empty;
		
		#region Constructors
		/// <summary>
		/// Throws ArgumentNullException for a null env or element and DirectoryNotFoundException
		/// when the combined directory is missing; package must be non-null because its
		/// BaseDirectory anchors the path.
		/// </summary>
		internal VisualizationExtensionItem(IEnvironment env, XmlElement element, Package package)
		{
			if(env == null)
			{
				throw new ArgumentNullException("env");
			}
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			_env = env;
			// Child-name validation runs before any value is read.
			CheckAllowedElements(element);

			XmlElement repository = XmlHelper.GetRequiredSingleElement(element, "Repository"); 
			_stRepository = repository.InnerText;

			XmlElement company = XmlHelper.GetRequiredSingleElement(element, "Company");
			_stCompany = company.InnerText;

			XmlElement version = XmlHelper.GetRequiredSingleElement(element, "Version");
			_stVersion = version.InnerText;

			XmlElement name = XmlHelper.GetRequiredSingleElement(element, "Name"); 
			_stExtension = name.InnerText;

			XmlElement path = XmlHelper.GetRequiredSingleElement(element, "Path");
			// Annotation is optional, and its field is inherited from AbstractItem.
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
			
			_stArchivePath = path.InnerText; 
			// E.g. base C:\Pkg and Path "Ext\Gauges" give C:\Pkg\Ext\Gauges; an absolute Path
			// replaces the base entirely, as Path.Combine does.
			_stExtractedLocalPath = System.IO.Path.Combine(package.BaseDirectory, _stArchivePath);
			if(!System.IO.Directory.Exists(_stExtractedLocalPath))
			{
				throw new System.IO.DirectoryNotFoundException(string.Format(
					Properties.Resources.DirectoryReferenceNotFound, _stArchivePath));
			}
		}
		/// <summary>
		/// No environment is supplied here, so the item creates its own.
		/// </summary>
		internal VisualizationExtensionItem()
		{
			_env = new EnvironmentImpl();
		}
		#endregion

		#region XML Loading & Saving
		protected void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element,
				"Repository",
				"Company",
				"Version",
				"Name",
				"Path",
				"Annotation");
		}
		#endregion

		#region IItem Members
		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.VisualizationExtension; }
		}
		public override string GetKindText()
		{
			return Properties.Resources.VisualizationExtensionItem;
		}
		#endregion

		#region IVisualizationExtensionItem2 Members

		[Browsable(true),
		Mandatory(MandatoryCheckType.String),
		LocalizedDisplayName("PropertyGridVisualizationExtensionItemDisplayNameAttributeRepository"),
		LocalizedDescription("PropertyGridVisualizationExtensionItemDescriptionAttributeRepository")
		]
		public string Repository
		{
			get
			{
				return _stRepository;
			}
			set
			{
				_stRepository = value;
			}
		}

		[Browsable(true),
		Mandatory(MandatoryCheckType.String),
		LocalizedDisplayName("PropertyGridVisualizationExtensionItemDisplayNameAttributeCompany"),
		LocalizedDescription("PropertyGridVisualizationExtensionItemDescriptionAttributeCompany")
		]
		public string Company
		{
			get
			{
				return _stCompany;
			}
			set
			{
				_stCompany = value;
			}
		}

		[Browsable(true),
		TypeConverter(typeof(VersionConverter)),
		Mandatory(MandatoryCheckType.Version),
		LocalizedDisplayName("PropertyGridVisualizationExtensionItemDisplayNameAttributeVersion"),
		LocalizedDescription("PropertyGridVisualizationExtensionItemDescriptionAttributeVersion")
		]
		public Version Version
		{
			get
			{
				// Returns null when the stored text is empty or not a valid version, because
				// TryParse sets the out value to null on failure.
				Version version;
				Version.TryParse(_stVersion, out version);
				return version;
			}
			set
			{
				// A null value stores null text, which later reads back as a null Version.
				_stVersion = (value!=null ? value.ToString() : null);
			}
		}
		
		[Browsable(true),
		Mandatory(MandatoryCheckType.String),
		LocalizedDisplayName("PropertyGridVisualizationExtensionItemDisplayNameAttributeName"),
		LocalizedDescription("PropertyGridVisualizationExtensionItemDescriptionAttributeName")
		]
		public string Name
		{
			get
			{
				return _stExtension;
			}
			set
			{
				_stExtension = value;
			}
		}
		[Browsable(true),
		Editor(typeof(FolderEditor), typeof(System.Drawing.Design.UITypeEditor)),
		TypeConverter(typeof(PathConverter)),
		Mandatory(MandatoryCheckType.Path),
		Mandatory(MandatoryCheckType.DirectoryExits),
		LocalizedDisplayName("PropertyGridVisualizationExtensionItemDisplayNameAttributePath"),
		LocalizedDescription("PropertyGridVisualizationExtensionItemDescriptionAttributePath")
		]
		public IPath Path
		{
			// Each read builds a fresh Path object, so changing it does not update this item;
			// assign the property instead.
			get { return new Path(_stExtractedLocalPath, true); }
			set
			{
				// The old path is captured before the fields change so handlers receive both
				// values; value must not be null.
				IPath oldPath = new Path(_stExtractedLocalPath, true);
				_stExtractedLocalPath = value.ExtractedLocalPath;
				_stArchivePath = value.ArchivePath;
				
				// fire event
				if (_PathChanged != null)
					_PathChanged(this, new PathChangedEventArgs(this, oldPath, value));
			}
		}

		/// <summary>
		/// Lets derived classes raise PathChanged with prepared arguments.
		/// </summary>
		protected virtual void OnPathChanged(PathChangedEventArgs e)
		{
			if (_PathChanged != null)
				_PathChanged(this, e);
		}

		/// <summary>
		/// Explicit accessors route subscriptions to the non-serialized delegate, so handlers do
		/// not travel with a serialized item.
		/// </summary>
		public event PathChangedEventHandler PathChanged 
		{
			add{_PathChanged += value;} 
			remove{_PathChanged -= value;}
		}
		#endregion

		#region IPackageDesignEntity Members
		public bool AcceptsChild(object child)
		{
			return false;
		}
		#endregion

		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_VisualizationExtension.htm";
		}
		#endregion
		#region Implementation of abstract method in AbstractDataItem
		/// <summary>
		/// The display text doubles as the identity, so changing any of the four strings yields a
		/// different data id.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return DisplayName;
		}

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			// Hashes the extracted package folder, the same folder CreateTarget installs from.
			return Common.CalculateDirectoryChecksum(_stExtractedLocalPath);
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			IVisualElementRepository3 rep = Common.GetVisualElementRepository(_env);
			// The repository resolves the installed directory from the same four strings used to
			// install it.
			return Common.CalculateDirectoryChecksum(rep.GetExtensionDirectory(_stRepository, _stCompany, _stExtension, _stVersion));
		}

		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			IVisualElementRepository3 rep = Common.GetVisualElementRepository(_env);
			// The same four strings later locate the extension for checksum and removal, so they
			// must not change between install and uninstall.
			rep.InstallExtensionFromPackage(_stRepository, _stCompany, _stExtension, _stVersion, _stExtractedLocalPath);
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			CreateTarget(context, out bNeedRestart);
		}

		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			IVisualElementRepository3 rep = Common.GetVisualElementRepository(_env);
			rep.UninstallExtensionFromPackage(_stRepository, _stCompany, _stExtension, _stVersion);
			bNeedRestart = false;
		}

		private string DisplayName
		{
			// Format is name, version (company)(repository); e.g. Gauges, 1.0, MyCompany and
			// Standard give "Gauges, 1.0 (MyCompany)(Standard)".
			get { return (_stExtension + ", " + _stVersion + " (" + _stCompany + ")(" + _stRepository + ")"); }
		}

		/// <summary>
		/// Returns the same text as GetDataId, so the shown text and the identity always match.
		/// </summary>
		public override string GetDataText()
		{
			return DisplayName;
		}

		/// <summary>
		/// Extension install never asks for elevated rights.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
	        return false;
		}

		#endregion

		#region AbstractDataItem Members

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			return false;
		}

		#endregion
	}
}
