/*
 * Assigns a keyboard shortcut to a command in the shortcut configuration that s_cache holds for a
 * target profile and call-data value, and unassigns it again. The command GUID, shortcut and
 * optional annotation come from an XML element or from the property grid. Create and delete each
 * change the loaded configuration in memory. They then pass SaveConfiguration and the
 * profile/call-data pair to FinalizeFrameConfiguration, which saves it and flags a restart. The
 * target checksum is "1" only when the shortcut is among the command's assigned shortcuts.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Xml;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Controls;

    using PELTELOR.ElreVia.PackageManagement.Properties;
    using PELTELOR.ElreVia.Utilities;

	#region AssignShortcutItem

	/// <summary>
	/// Description of an action for a package item that assigns a shortcut to a command.
	/// </summary>
	[Serializable]
	class AssignShortcutItem : AbstractFrameConfigurationItem, IAssignShortcutItem, IHasAssociatedOnlineHelpTopic
	{

		#region memberfields

		/// <summary>
		/// Defaults used by the parameterless constructor: Guid.Empty and no shortcut.
		/// </summary>
		private Guid _commandGuid = new Guid();
		private Shortcut _shortcut = Shortcut.None;

		#endregion

		#region initializing con/destructor

		/// <summary>
		/// Only Command, Shortcut and Annotation children are allowed. The first two are required
		/// and the annotation is optional.
		/// </summary>
		internal AssignShortcutItem(IEnvironment env, XmlElement element)
			: base(env)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			XmlHelper.CheckAllowedElementsNoAttributes(element, "Command", "Shortcut", "Annotation");

			this._commandGuid = XmlHelper.GetRequiredGuidElement(element, "Command");
			this._shortcut = XmlHelper.GetRequiredShortcutElement(element, "Shortcut");
			this._stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}

		internal AssignShortcutItem()
		{
		}

		#endregion

		#region properties

		[Mandatory(MandatoryCheckType.Guid)]
		[Browsable(true), LocalizedDisplayName("PropertyGridAssignShortcutItemDisplayNameAttributeCommand")]
		[LocalizedDescription("PropertyGridAssignShortcutItemDescriptionAttributeCommand")]
		[TypeConverter( typeof(GuidConverter) )]
		public Guid CommandGuid
		{
			get
			{
				return this._commandGuid;
			}
			set
			{
				this._commandGuid = value;
			}
		}

		[Browsable(true), LocalizedDisplayName("PropertyGridAssignShortcutItemDisplayNameAttributeShortcut")]
		[LocalizedDescription("PropertyGridAssignShortcutItemDescriptionAttributeShortcut")]
		public Shortcut Shortcut
		{
			get
			{
				return this._shortcut;
			}
			set
			{
				this._shortcut = value;
			}
		}

		#endregion

		#region IItem Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.AssignShortcut; }
		}

		public override string GetKindText()
		{
			return Resources.AssignShortcutItem;
		}

		/// <summary>
		/// Shown as the enum name of the shortcut.
		/// </summary>
		public override string GetDataText()
		{
			return this._shortcut.ToString();
		}

		#endregion

		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_AssignShortcut.htm";
		}

		#endregion

		#region IAbstractActionItem Members
		
		/// <summary>
		/// The identity joins command, shortcut, profile and call data. A null call-data value is
		/// formatted as an empty string, giving an id ending "User=".
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return string.Format("Command={0};Shortcut={1};Profile={2};User={3}",
				CommandGuid.ToString(), Shortcut.ToString(), context.CurrentTargetProfile, context.CurrentCallDataValue);
		}
 
		/// <summary>
		/// Constant "1", the same value GetTargetChecksum returns when this shortcut is already
		/// assigned.
		/// </summary>
		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			return "1";
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IShortcutConfiguration cfg = s_cache.LoadShortcutConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
			Shortcut[] shortcuts = cfg?.GetShortcuts(this.CommandGuid);
			// A membership test: other shortcuts on the same command do not affect the result, and
			// a null configuration or null array yields null.
			return shortcuts != null && Array.IndexOf(shortcuts, this.Shortcut) >= 0 ? "1" : null;
		}

		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IShortcutConfiguration cfg = s_cache.LoadShortcutConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
			// Changes only the cached configuration. Nothing reaches disk until SaveConfiguration
			// runs through FinalizeFrameConfiguration.
			cfg.AssignShortcut(this.CommandGuid, this.Shortcut);

			this.FinalizeFrameConfiguration(context, SaveConfiguration,
				new string[] { context.CurrentTargetProfile, context.CurrentCallDataValue }, out bNeedRestart);
		}

		/// <summary>
		/// Expects the [profile, call data] pair from CreateTarget or DeleteTarget and throws
		/// ArgumentException for any other shape.
		/// </summary>
		private void SaveConfiguration(object finalizationData, out bool bNeedRestart)
		{
			string[] data = finalizationData as string[];
			if (data == null || data.Length != 2)
				throw new ArgumentException("finalizationData");

			Debug.Assert(s_cache != null);
			s_cache.SaveShortcutConfiguration(data[0], data[1]);
			// restart is needed in any case, because shortcut keys are buffered by the engine...
			bNeedRestart = true;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			this.CreateTarget(context, out bNeedRestart);
		}

		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IShortcutConfiguration cfg = s_cache.LoadShortcutConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
			// Removes only this command/shortcut pair and leaves other shortcuts of the command in
			// place.
			cfg.UnassignShortcut(this.CommandGuid, this.Shortcut);

			this.FinalizeFrameConfiguration(context, SaveConfiguration,
				new string[] { context.CurrentTargetProfile, context.CurrentCallDataValue }, out bNeedRestart);
		}

		#endregion

		/// <summary>
		/// Returns every enumerated user followed by one null entry. With users u1 and u2 the
		/// result is [u1, u2, null]. Array.Resize supplies a new array one element longer for that
		/// slot.
		/// </summary>
		public string[] GetCallDataValues() 
		{
			string[] users = Common.EnumerateUsers();
			Array.Resize(ref users, users.Length + 1);
			users[users.Length - 1] = null;
			return users;
		}

		#region IAbstractActionItem Members

		/// <summary>
		/// Same rule as the toolbar item, but for the keyboard configuration file. Without
		/// IFrameConfiguration2 elevation is assumed, and an existing but unwritable path requires
		/// it.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IFrameConfiguration2 iframeConfiguration2 = s_cache.FrameConfiguration as IFrameConfiguration2;
			if (iframeConfiguration2 == null)
				return true;
			string configFilePath = iframeConfiguration2.GetKeyboardConfigurationFilePath(context.CurrentTargetProfile, context.CurrentCallDataValue);
			if (configFilePath != null && !Common.WriteAccess(configFilePath))
				return true;
			return false;
		}

		#endregion

	}

	#endregion

}
