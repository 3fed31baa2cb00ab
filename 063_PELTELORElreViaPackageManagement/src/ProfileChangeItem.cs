/*
 * Records in an existing target profile that one package installation controls a given plug-in at
 * a given version. The plug-in GUID, the version and an optional annotation are read from the
 * item's XML, or are set later through the property grid after the default constructor.
 * Synchronization compares the package's version string with the version stored in the target
 * profile under an originator string built from the installation key. Create and overwrite add
 * that entry and save the profile, and delete removes the entry and saves it. All three report
 * that a restart is needed. Every target operation needs the context's CurrentTargetProfile, and
 * most also need InstallationKey.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using System.ComponentModel;
using System.Xml;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Represents a profile change associated with a component
	/// </summary>
	[Serializable]
	class ProfileChangeItem : AbstractItem, IProfileChangeItem2, PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic
	{
		/// <summary>
		/// GUID of the plug-in whose controlled version is written into the target profile; it is
		/// also the item's data text.
		/// </summary>
		Guid _plugInGuid;
		/// <summary>
		/// Version written into the profile; its string form is the source checksum.
		/// </summary>
		Version _version;
		/// <summary>
		/// Supplies the profile list used by every target operation.
		/// </summary>
		IEnvironment _env;

		#region Constructors

		/// <summary>
		/// Creates a ProfileChangeItem instance with the given XML representation
		/// </summary>
		internal ProfileChangeItem(IEnvironment env, XmlElement element)
		{
			if (env == null)
			{
				throw new ArgumentNullException("env");
			}

			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			_env = env;
			// The XML may only hold PlugIn, Version and Annotation child elements, with no
			// attributes.
			XmlHelper.CheckAllowedElementsNoAttributes(element, new string[]
			{
				"PlugIn",
				"Version",
				"Annotation"
			});
			
			_plugInGuid = XmlHelper.GetRequiredGuidElement(element, "PlugIn");
			_version = XmlHelper.GetRequiredVersionElement(element, "Version");
			// _stAnnotation is not declared here and belongs to the AbstractItem base.
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}
		#endregion

		#region Default constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		internal ProfileChangeItem()
		{
			// A designer-created item gets its own environment, with the GUID at Guid.Empty and
			// the version at null until the properties are set.
			_env = new EnvironmentImpl();
		}
		#endregion

		#region IItemHasKind メンバ

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.ProfileChange; }
		}

		public override string GetKindText()
		{
			return Properties.Resources.ProfileChangeItem;
		}

		public override string GetDataText()
		{
			return _plugInGuid.ToString();
		}
		#endregion

		#region IEditableItem メンバ

		[Browsable(true)]
		[LocalizedDisplayName("PropertyGridProfileChangeItemDisplayNameAttributePlugIn")]
		[LocalizedDescription("PropertyGridProfileChangeItemDescriptionAttributePlugIn")]
		[TypeConverter(typeof(GuidConverter))]
		[Mandatory(MandatoryCheckType.Guid)]
		public Guid PlugInGuid
		{
			get { return _plugInGuid; }
			set { _plugInGuid = value; }
		}

		[Browsable(true)]
		[LocalizedDisplayName("PropertyGridProfileChangeItemDisplayNameAttributeVersion")]
		[LocalizedDescription("PropertyGridProfileChangeItemDescriptionAttributeVersion")]
		[TypeConverter(typeof(VersionConverter))]
		[Mandatory(MandatoryCheckType.Version)]
		public Version Version
		{
			get { return _version; }
			set { _version = value; }
		}
		#endregion

		#region ICompositeItem メンバ

		/// <summary>
		/// This item never takes child items.
		/// </summary>
		public bool AcceptsChild(object child)
		{
			return false;
		}
		#endregion

		#region IItemHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_ProfileChange.htm";
		}

		#endregion

		#region ISynchronizableItem メンバ

		/// <summary>
		/// With key "K1", profile "Dev" and GUID g, this gives "InstallationKey=K1; Profile=Dev;
		/// PlugIn=g;", so the same plug-in gets a separate ID for each installation and each target
		/// profile.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (context.InstallationKey == null)
			{
				throw new ArgumentNullException("context.InstallationKey");
			}

			if (context.CurrentTargetProfile == null)
			{
				throw new ArgumentNullException("context.CurrentTargetProfile");
			}

			return string.Format("InstallationKey={0}; Profile={1}; PlugIn={2};", context.InstallationKey, context.CurrentTargetProfile, _plugInGuid.ToString());
		}

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			return _version.ToString();
		}

		/// <summary>
		/// Null means that no version is recorded for this originator and plug-in, or that any step
		/// failed.
		/// </summary>
		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (context.CurrentTargetProfile == null)
			{
				throw new ArgumentNullException("context.CurrentTargetProfile");
			}

			try
			{
				IProfile profile = _env.ComponentManager.ProfileList.GetProfile(context.CurrentTargetProfile);
				string originator = GetOriginator(context);
				Version version = profile.GetControlledExtension(originator, _plugInGuid);
				return version != null ? version.ToString() : null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The profile is loaded by name, given the entry keyed by originator and GUID, and saved
		/// back under the same name.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (context.CurrentTargetProfile == null)
			{
				throw new ArgumentNullException("context.CurrentTargetProfile");
			}

			IProfile profile = _env.ComponentManager.ProfileList.GetProfile(context.CurrentTargetProfile);
			string originator = GetOriginator(context);
			profile.AddControlledExtension(originator, _plugInGuid, _version);
			_env.ComponentManager.ProfileList.SaveProfile(context.CurrentTargetProfile, profile);
			bNeedRestart = true;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			this.CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// Exceptions from loading, removing or saving are swallowed, and a restart is still
		/// reported.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (context.CurrentTargetProfile == null)
			{
				throw new ArgumentNullException("context.CurrentTargetProfile");
			}

			try
			{
				IProfile profile = _env.ComponentManager.ProfileList.GetProfile(context.CurrentTargetProfile);
				string originator = GetOriginator(context);
				profile.RemoveControlledExtension(originator, _plugInGuid);
				_env.ComponentManager.ProfileList.SaveProfile(context.CurrentTargetProfile, profile);
			}
			catch
			{
			}
			bNeedRestart = true;
		}

		/// <summary>
		/// Key "K1" gives "PackageManagement:K1". Create, delete and the target checksum all use
		/// this string, so an entry is found again only with the same installation key.
		/// </summary>
		private string GetOriginator(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (context.InstallationKey == null)
			{
				throw new ArgumentNullException("context.InstallationKey");
			}
			return string.Format("PackageManagement:{0}", context.InstallationKey);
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
