/*
 * Installs, compares and removes an informational profile that a package ships as a file. Its sync
 * identity is the profile file's name without extension; that same name is used to look up the
 * installed copy, to compare checksums and to delete it. The source checksum comes from the
 * profile read from the extracted file, and the target checksum comes from the installed
 * informational profile of that name. Create and overwrite both import the extracted file without
 * asking for a restart. The property grid shows each reflected property with a description only
 * for Path.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Represents the informational profile associated with a component
	/// </summary>
	[Serializable]
	class InformationalProfileItem : AbstractFileBasedItem, IInformationalProfileItem, PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic
	{
		#region Constructors
		/// <summary>
		/// Creates a InformationalProfileItem instance with the given XML representation
		/// </summary>
		internal InformationalProfileItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		internal InformationalProfileItem()
		{
		}
		#endregion

		#region AbstractItem Overrides
		/// <summary>
		/// Only Path and Annotation child elements are accepted, with no attributes, and the helper
		/// does the check.
		/// </summary>
		protected override void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element, new string[]
			{
				"Path",
				"Annotation"
			});
		}
		#endregion

		#region IItem メンバ

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.InformationalProfile; }
		}

		public override string GetKindText()
		{
			return Properties.Resources.InformationalProfileItem;
		}
		#endregion

		#region IEditableItem メンバ

		/// <summary>
		/// The true argument makes TypeDescriptor skip any custom type descriptor on this object,
		/// so it returns the reflected properties rather than calling back into this method's
		/// result.
		/// </summary>
		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection first = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection collection = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
			foreach (PropertyDescriptor descriptor in first)
			{
				string description = string.Empty;
				// Only Path gets a localized description; every other property is wrapped with an
				// empty one.
				if (descriptor.Name == "Path")
				{
					description = PropertyGridStrings.PropertyGridInformationalItemDescriptionAttributePath;
				}
				collection.Add(new CustomPropertyDescriptor(descriptor, description));
			}

			return collection;
		}

		#endregion

		#region IItemHasAssociatedOnlineHelpTopic メンバ

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_InformationalProfile.htm";
		}

		#endregion

		#region ISynchronizableItem メンバ

		/// <summary>
		/// An extracted path ending in "Foo.xml" gives the ID "Foo"; the target checksum and
		/// DeleteTarget derive the installed profile's name the same way.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath);
		}

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			IProfile profile = _env.ComponentManager.GetProfileFromFile(this.Path.ExtractedLocalPath);
			return Common.CalculateProfileChecksum(profile);
		}

		/// <summary>
		/// Any exception from the name lookup or the checksum gives null instead of propagating.
		/// </summary>
		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			try
			{
				string name = System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath);
				IProfile profile = _env.ComponentManager.InformationalProfileList.GetProfile(name);
				return Common.CalculateProfileChecksum(profile);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The profile is imported from the extracted file, and no restart is requested.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			_env.ComponentManager.InformationalProfileList.ImportProfile(this.Path.ExtractedLocalPath);
			bNeedRestart = false;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Overwrite uses the same import as a fresh install.
			this.CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// Unlike GetTargetChecksum, exceptions from DeleteProfile are not caught here.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string name = System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath);
			_env.ComponentManager.InformationalProfileList.DeleteProfile(name);
			bNeedRestart = false;

		}

		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			// Daten werden unter %ProgramData%\ELREVIA Development System V2\ablegt => Adminrechte notwendig
			return true;
		}
		#endregion

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			return false;
		}
	}
}
