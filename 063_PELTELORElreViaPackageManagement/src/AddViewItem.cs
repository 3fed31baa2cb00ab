/*
 * Package item that registers a view factory, identified by a GUID read from XML, to open in the
 * next session of the current target profile, and withdraws that registration on delete. Create
 * and delete load the profile's view startup configuration from the shared s_cache and change it
 * under an originator string built from the installation key. They then hand SaveConfiguration to
 * FinalizeFrameConfiguration, so the cache is written only at finalization. The source checksum is
 * fixed at "1", and the target checksum is "1" only while the view is pending for this originator,
 * so the two agree exactly when the registration is present.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Diagnostics;
using Core = PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PackageManagement
{
	#region AddViewItem

	[Serializable]
	internal class AddViewItem : AbstractFrameConfigurationItem, IAddViewItem2
	{
		#region Construction

		/// <summary>
		/// Accepts only ViewFactory and Annotation child elements and no attributes; ViewFactory is
		/// required and must parse as a GUID, while Annotation may be absent.
		/// </summary>
		internal AddViewItem(IEnvironment env, XmlElement element)
			: base(env)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			XmlHelper.CheckAllowedElementsNoAttributes(element,
				"ViewFactory", "Annotation");
			_viewFactoryGuid = XmlHelper.GetRequiredGuidElement(element, "ViewFactory");
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}

		/// <summary>
		/// Leaves _viewFactoryGuid at Guid.Empty until the ViewFactoryGuid property is set.
		/// </summary>
		internal AddViewItem()
		{
		}

		#endregion
		#region Properties

		[Browsable(true)]
		[Mandatory(MandatoryCheckType.Guid)]
		[TypeConverter(typeof(GuidConverter))]
		[LocalizedDisplayName("PropertyGridAddViewItemDisplayNameAttributeViewFactory")]
		[LocalizedDescription("PropertyGridAddViewItemDescriptionAttributeViewFactory")]
		public Guid ViewFactoryGuid
		{
			get { return _viewFactoryGuid; }
			set { _viewFactoryGuid = value; }
		}

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.AddView; }
		}

		#endregion
		#region Other Members

		public override string GetKindText()
		{
			return Properties.Resources.AddViewItem;
		}

		public override string GetDataText()
		{
			return _viewFactoryGuid.ToString();
		}

		#endregion
		#region IHasAssociatedOnlineHelpTopic members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_AddView.htm";
		}

		#endregion
		#region IPackageEntity members

		/// <summary>
		/// The id is the factory GUID alone, so two AddView items naming the same view factory
		/// produce the same id.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			// Nothing else to verify
			return ViewFactoryGuid.ToString();
		}

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			// Nothing else to verify
			return "1";
		}

		/// <summary>
		/// Returns "1", matching GetSourceChecksum, when the view is already registered for this
		/// installation's originator, and null otherwise; for example, it returns null after
		/// DeleteTarget has reverted the entry.
		/// </summary>
		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			Debug.Assert(s_cache != null);
			Core.Views.IViewStartupConfiguration viewStartupConfiguration =
				s_cache.LoadViewStartupConfiguration(context.CurrentTargetProfile);
			// CreateTarget and DeleteTarget build the originator from the same installation key,
			// so the register and revert calls pass identical strings.
			String originator = GetOriginator(context);
			if (viewStartupConfiguration.WillOpenViewInNextSession(ViewFactoryGuid, originator))
			{
				return "1";
			}
			return null;
		}

		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			Debug.Assert(s_cache != null);
			Core.Views.IViewStartupConfiguration viewStartupConfiguration =
				s_cache.LoadViewStartupConfiguration(context.CurrentTargetProfile);
			String originator = GetOriginator(context);
			// Only the cached configuration object is changed here; it reaches storage when
			// SaveConfiguration runs during finalization.
			viewStartupConfiguration.OpenViewInNextSession(ViewFactoryGuid, originator);
			// Save the configuration only during finalization so configuration will
			// remain unchanged if some other package fails to install
			FinalizeFrameConfiguration(context, new FinalizationDelegate(SaveConfiguration),
				context.CurrentTargetProfile, out bNeedRestart);
		}

		/// <summary>
		/// Finalization callback: finalizationData must be the profile name passed as the third
		/// argument to FinalizeFrameConfiguration, and a null or non-string value throws
		/// ArgumentException. A successful save always reports that a restart is needed.
		/// </summary>
		private void SaveConfiguration(Object finalizationData, out bool bNeedRestart)
		{
			String targetProfile = finalizationData as String;
			if (targetProfile == null)
			{
				throw new ArgumentException("finalizationData");
			}
			Debug.Assert(s_cache != null);
			s_cache.SaveViewStartupConfiguration(targetProfile);
			bNeedRestart = true;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// No difference between overwriting a target and creating a new one
			CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// Mirrors CreateTarget, but reverts the pending view for this originator before the same
		/// deferred save.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			Debug.Assert(s_cache != null);
			Core.Views.IViewStartupConfiguration viewStartupConfiguration =
				s_cache.LoadViewStartupConfiguration(context.CurrentTargetProfile);
			String originator = GetOriginator(context);
			viewStartupConfiguration.RevertOpenViewInNextSession(ViewFactoryGuid, originator);
			// Save the configuration only during finalization so configuration will
			// remain unchanged if some other package fails to install
			FinalizeFrameConfiguration(context, new FinalizationDelegate(SaveConfiguration),
				context.CurrentTargetProfile, out bNeedRestart);
		}

		/// <summary>
		/// Constructs the origin of the pending view in the tool's configuration cache.
		/// </summary>
		/// <param name="context">The current installation context.</param>
		/// <returns>String which identifies the pending view as registered
		/// by this package manager for the current installation.</returns>
		private String GetOriginator(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// With an installation key of "K1", the originator is "PackageManagement:K1"; a null
			// key is rejected, so every originator carries a key.
			if (context.InstallationKey == null)
			{
				throw new ArgumentNullException("context.InstallationKey");
			}
			// Identifies pending views which where registered
			// by this package manager implementation.
			return String.Format("PackageManagement:{0}", context.InstallationKey);
		}

		/// <summary>
		/// Always false: the item touches only the profile's view startup configuration through the
		/// cache.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			return false;
		}

		#endregion

		#region Data

		/// <summary>
		/// Filled from the ViewFactory element or through the property grid.
		/// </summary>
		private Guid _viewFactoryGuid;

		#endregion
	}

	#endregion
}
