/*
 * Installs a visualization style from a packaged file into the first source of the visual styles
 * repository and removes it again by display name. The display name is read once by letting the
 * repository create a style object from the packaged file. That name serves as the item's data id
 * and as the key for FindStyle. To compare source and target, the style is also installed into a
 * throwaway source in the temp folder, and the directory holding the style's file is hashed in
 * both places. TempRepository registers that temporary source when constructed and removes it on
 * Dispose.
 */
using System;
using System.Xml;
using System.ComponentModel;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PackageManagement
{
	[Serializable]
	internal class VisualizationStyleItem : AbstractFileBasedItem, IVisualizationStyleItem
	{
		// display name of the style
		private string _stDisplayName;
		
		#region Constructors

		public VisualizationStyleItem(IEnvironment env, XmlElement element, Package package) : base(env, element, package)
		{
		}
		public VisualizationStyleItem()
		{
		}
	
		
		#endregion

		#region AbstractFileBasedItem Member

		protected override void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element,
				"Path", "Annotation");
		}

		#endregion

		#region IItem Members
		
		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.VisualizationStyle; }
		}
		public override string GetKindText()
		{
			return Properties.Resources.VisualizationStyle;
		}
		/// <summary>
		/// Wraps each default property with a description: only Path gets localized text, the rest
		/// an empty string.
		/// </summary>
		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection templateKeyProperties = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection returnPropertyDescriptorCollection = new PropertyDescriptorCollection(new PropertyDescriptor[] { });

			foreach (PropertyDescriptor propertyDescriptor in templateKeyProperties)
			{
				string stDescription = string.Empty;
				if (propertyDescriptor.Name == "Path")
				{
					stDescription = PropertyGridStrings.PropertyGridVisualisationStyleItemDescriptionAttributePath;
				}
				returnPropertyDescriptorCollection.Add(new CustomPropertyDescriptor(propertyDescriptor, stDescription));
			}

			return returnPropertyDescriptorCollection;

		}
		#endregion

		#region IOnlineHelpTopicProvider Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_VisualizationStyle.htm";
		}
		#endregion

		#region Implementation of abstract method in AbstractDataItem

		/// <summary>
		/// The display name read from the packaged file identifies the style both here and in
		/// FindStyle.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return DisplayName;
		}

		/// <summary>
		/// Installing into a temporary source gives the same layout as a real install, so this
		/// checksum is comparable with GetTargetChecksum; the using block removes the temporary
		/// source afterwards.
		/// </summary>
		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			using(TempRepository rep = new TempRepository(_env))
			{
				VisualStyles.IVisualizationStyle style = Common.GetVisualStylesRepository(_env).InstallVisualizationStyle(rep.Repository, Path.ExtractedLocalPath);
				
				return GetStyleChecksum(rep.Repository, style);
			}
			
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			VisualStyles.IVisualizationStylesRepository rep = Common.GetVisualStylesRepository(_env);
			VisualStyles.IRepositorySource source = rep.Sources[0];
			VisualStyles.IVisualizationStyle style = rep.FindStyle(DisplayName, source);
			// Null means the style is not installed in the target source.
			if (style == null)
			{
				return null;
			}

			return GetStyleChecksum(source, style);
		}
		
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			
			VisualStyles.IVisualizationStylesRepository rep = Common.GetVisualStylesRepository(_env);
			VisualStyles.IRepositorySource source = rep.Sources[0];
			// Installs into Sources[0], the source that GetTargetChecksum and DeleteTarget search.
			rep.InstallVisualizationStyle(source, Path.ExtractedLocalPath);
			
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			CreateTarget(context, out bNeedRestart);
		}

		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			VisualStyles.IVisualizationStylesRepository rep = Common.GetVisualStylesRepository(_env);
			VisualStyles.IRepositorySource source = rep.Sources[0];
			VisualStyles.IVisualizationStyle style = rep.FindStyle(DisplayName, source);
			
			// A missing style is not an error; deletion then does nothing.
			if (style != null)
			{
				rep.UninstallVisualizationStyle(source, style);
			}

			bNeedRestart = false;
		}

		/// <summary>
		/// Hashes the whole directory containing the style's file, e.g. a file at
		/// C:\Styles\Dark\Dark.dll hashes C:\Styles\Dark.
		/// </summary>
		private string GetStyleChecksum(VisualStyles.IRepositorySource repos, VisualStyles.IVisualizationStyle style)
		{
			System.Diagnostics.Debug.Assert(repos != null, "repos != null");
			System.Diagnostics.Debug.Assert(style != null, "style != null");
			
			string stTargetPath = repos.GetFilePath(style.Identification);
			System.Diagnostics.Debug.Assert(stTargetPath != null, "stTargetPath != null");

			// the style dll is a file in a directory that belongs to the style
			string stDirectory = System.IO.Path.GetDirectoryName(stTargetPath);

			return Common.CalculateDirectoryChecksum(stDirectory);
		}

		/// <summary>
		/// Creates a style object from the packaged file only on first access; nothing here resets
		/// the cache.
		/// </summary>
		private string DisplayName
		{
			get
			{
				if (_stDisplayName == null)
				{
					VisualStyles.IVisualizationStylesRepository rep = Common.GetVisualStylesRepository(_env);
					VisualStyles.IVisualizationStyle style = rep.CreateVisualizationStyle(Path.ExtractedLocalPath);
					System.Diagnostics.Debug.Assert(style != null, "style != null");
					System.Diagnostics.Debug.Assert(style.Identification != null, "style.Identification != null");
					_stDisplayName = style.Identification.DisplayName;			
				}
				System.Diagnostics.Debug.Assert(_stDisplayName != null, "_stDisplayName != null");
				return _stDisplayName;
			}
		}

		/// <summary>
		/// Style install never asks for elevated rights.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
	        return false;
		}
		#endregion

		#region AbstractDataItem Members

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			//do not include the style itself in the option protection
			return false;
		}

		#endregion


		#region class TempRepository
		/// <summary>
		/// Owns one temporary repository source for the span of a using block.
		/// </summary>
		private class TempRepository : IDisposable
		{
			private VisualStyles.IRepositorySource _repos;
			private IEnvironment _env;

			public TempRepository(IEnvironment env)
			{
				System.Diagnostics.Debug.Assert(env != null, "env != null");
				
				_env = env;

				// A fresh GUID folder under the temp path keeps each temporary source separate
				// from the others and from real sources.
				string stRepos = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
				// The source is added to the shared repository's list, so it stays visible there
				// until Dispose removes it.
				_repos = Common.GetVisualStylesRepository(_env).Sources.AddRepositorySource("TemporaryStylesRepositorySource", stRepos, false);

				System.Diagnostics.Debug.Assert(_repos != null, "_repos != null");
			}

			public VisualStyles.IRepositorySource Repository
			{
				get
				{
					return _repos;

				}
			}

			#region IDisposable Members

			/// <summary>
			/// Must run, or the temporary source stays registered in the repository.
			/// </summary>
			public void Dispose()
			{
				VisualStyles.IVisualizationStylesRepository rep = Common.GetVisualStylesRepository(_env);
				rep.Sources.RemoveRepositorySource(_repos, true);
			}

			#endregion
		}
		#endregion
	}
}
