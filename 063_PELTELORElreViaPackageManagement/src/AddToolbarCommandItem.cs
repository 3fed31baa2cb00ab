/*
 * Installs a package-defined command on a toolbar in the toolbar configuration that the shared
 * s_cache holds for the context's target profile and call-data value, and removes it again. Create
 * and delete each load that configuration and edit one toolbar's item list in memory. Each then
 * passes SaveConfiguration and the profile/call-data pair to FinalizeFrameConfiguration, which
 * writes the configuration back and reports a restart. The toolbar is matched by the neutral or
 * any localized name in InsertionPath, and a new toolbar is made when none matches.
 * CommandInsertionPosition, read from XML or the property grid, picks the slot within that
 * toolbar.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing.Design;
	using Glob = System.Globalization;
	using System.Xml;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Controls;
    using PELTELOR.ElreVia.PackageManagement.Properties;
    using PELTELOR.ElreVia.Utilities;


	#region AddToolbarCommandItem

	/// <summary>
	/// Description of an action for a package item that assigns a user-defined command to a toolbar menu.
	/// </summary>
	[Serializable]
	class AddToolbarCommandItem : AbstractAddCommandItem, IAddToolbarCommandItem, IHasAssociatedOnlineHelpTopic
	{

		#region initializing con/destructor

		internal AddToolbarCommandItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, /*checkTargetDir=*/false, package)
		{
		}

		internal AddToolbarCommandItem()
		{
		}

		#endregion

		#region IItem Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get	{ return ItemKind.AddToolbarCommand; }
		}

		public override string GetKindText()
		{
			return Resources.AddToolbarCommandItem;
		}

		#endregion

		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_AddToolBarCommand.htm";
		}

		#endregion

		#region IAddCommandItem Members

		/// <summary>
		/// The checksum is a presence flag, not a hash: "1" when the configuration's lookup for
		/// CommandGuid returns an item, null otherwise. The lookup runs on the whole configuration,
		/// so it does not check which toolbar holds the command.
		/// </summary>
		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IToolbarConfiguration toolbarConfiguration = s_cache.LoadToolbarConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
			// A null configuration yields a null item, so the command reads as not installed
			// instead of throwing.
			ICommandToolbarItem commandToolbarItem = toolbarConfiguration?.FindCommandToolbarItem(CommandGuid);
			if (commandToolbarItem != null)
				return "1";
			else
				return null;
		}

		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IToolbarConfiguration toolbarConfiguration = s_cache.LoadToolbarConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
			// An existing toolbar matching any of the path's names is reused. Only when none
			// matches is a new one built and appended to the configuration.
			IToolbar toolbar = this.FindToolbar(toolbarConfiguration);
			if (toolbar == null)
				toolbar = this.CreateToolbar(toolbarConfiguration);
			int startIndex;
			
			// Maps the requested position to an insertion index in the range 0 to Items.Count
			// inclusive, the range that Insert accepts.
			switch (this.InsertionPosition.Where)
			{
				case Where.First:
					startIndex = 0;
					break;
					
				case Where.Last:
					startIndex = toolbar.Items.Count;
					break;
					
				// The new item takes the reference command's slot and pushes it one place right.
				// If the reference command is not on this toolbar, insertion falls back to the
				// start.
				case Where.Before:
					startIndex = AddToolbarCommandItem.FindCommandToolbarItem(toolbar, this.InsertionPosition.CommandGuid);
					if (startIndex < 0)
						startIndex = 0;
					break;
				
				// With the reference at index 2 of 5 items, the command goes to 3. A missing
				// reference appends at the end, index 5.
				case Where.After:
					startIndex = AddToolbarCommandItem.FindCommandToolbarItem(toolbar, this.InsertionPosition.CommandGuid);
					if (startIndex >= 0)
						++startIndex;
					else
						startIndex = toolbar.Items.Count;
					break;
					
				// Any other Where value appends at the end.
				default:
					startIndex = toolbar.Items.Count;
					break;
			}

			// The command is inserted before the separator, at the same index, so the separator
			// ends up directly in front of it. With startIndex 3, the command goes to 3, then the
			// separator takes 3 and the command moves to 4.
			toolbar.Items.Insert(startIndex, toolbarConfiguration.CreateCommandToolbarItem(this.CommandGuid));
			if (this.BeginGroup)
				toolbar.Items.Insert(startIndex, toolbarConfiguration.CreateSeparatorToolbarItem());

			// SaveConfiguration expects exactly these two strings, profile first and call data
			// second.
			this.FinalizeFrameConfiguration(context, SaveConfiguration, new string[] { context.CurrentTargetProfile, context.CurrentCallDataValue }, out bNeedRestart);
		}

		/// <summary>
		/// Unpacks the [profile, call data] pair built by CreateTarget and DeleteTarget, and
		/// rejects anything else with ArgumentException. It writes the cached toolbar configuration
		/// back and always asks for a restart.
		/// </summary>
		private void SaveConfiguration(object finalizationData, out bool bNeedRestart)
		{
			string[] data = finalizationData as string[];
			if (data == null || data.Length != 2)
				throw new ArgumentException("finalizationData");

			Debug.Assert(s_cache != null);
			s_cache.SaveToolbarConfiguration(data[0], data[1]);
			bNeedRestart = true;
		}

		/// <summary>
		/// Overwriting runs CreateTarget's steps unchanged.
		/// </summary>
		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			this.CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// When the toolbar or the command is missing, this returns early with no save and no
		/// restart. Otherwise it removes only the first entry for CommandGuid on the matched
		/// toolbar.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IToolbarConfiguration toolbarConfiguration = s_cache.LoadToolbarConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
			IToolbar toolbar = this.FindToolbar(toolbarConfiguration);
			if (toolbar == null)
			{
				bNeedRestart = false;
				return;
			}

			int index = AddToolbarCommandItem.FindCommandToolbarItem(toolbar, CommandGuid);
			if (index < 0)
			{
				bNeedRestart = false;
				return;
			}

			toolbar.Items.RemoveAt(index);

			this.FinalizeFrameConfiguration(context, SaveConfiguration, new string[] { context.CurrentTargetProfile, context.CurrentCallDataValue }, out bNeedRestart);
		}

		/// <summary>
		/// Names the new toolbar with the neutral string, copies one localized name per defined
		/// culture, then appends it so that later FindToolbar calls see it.
		/// </summary>
		private IToolbar CreateToolbar(IToolbarConfiguration toolbarConfiguration)
		{
			Debug.Assert(toolbarConfiguration != null);
			IToolbar toolbar = toolbarConfiguration.CreateToolbar(this.InsertionPath.NeutralString);
			foreach (Glob.CultureInfo culture in this.InsertionPath.DefinedCultures)
				toolbar.LocalizedNames[culture] = this.InsertionPath.GetLocalizedString(culture);
			toolbarConfiguration.Toolbars.Add(toolbar);
			return toolbar;
		}

		/// <summary>
		/// Tries the neutral name first, then each defined culture's localized name in order, and
		/// returns the first hit. With two cultures the loop makes three lookups: i=0 is neutral,
		/// while i=1 and i=2 are cultures 0 and 1.
		/// </summary>
		private IToolbar FindToolbar(IToolbarConfiguration toolbarConfiguration)
		{
			Debug.Assert(toolbarConfiguration != null);

			for (int i = 0; i < this.InsertionPath.DefinedCultures.Length + 1; ++i)
			{
				string menuPath;
				if (i == 0)
					menuPath = this.InsertionPath.NeutralString;
				else
					menuPath = this.InsertionPath.GetLocalizedString(this.InsertionPath.DefinedCultures[i - 1]);

				IToolbar toolbar = toolbarConfiguration.FindToolbar(null, menuPath);
				if (toolbar != null)
					return toolbar;
			}

			return null;
		}

		/// <summary>
		/// Linear scan that skips entries that are not command items, such as separators. It
		/// returns the index of the first entry whose CommandGuid matches, or -1 when none does.
		/// </summary>
		private static int FindCommandToolbarItem(IToolbar toolbar, Guid commandGuid)
		{
			for (int i = 0; i < toolbar.Items.Count; ++i)
			{
				if (toolbar.Items[i] is ICommandToolbarItem && ((ICommandToolbarItem)toolbar.Items[i]).CommandGuid == commandGuid)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Elevation is assumed when the frame configuration does not offer IFrameConfiguration2,
		/// because no file path can be asked for. It is also needed when a path exists but is not
		/// writable. A null path needs no elevation.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Debug.Assert(s_cache != null);
			IFrameConfiguration2 iframeConfiguration2 = s_cache.FrameConfiguration as IFrameConfiguration2;
			if (iframeConfiguration2 == null)
				return true;
			string configFilePath = iframeConfiguration2.GetToolbarConfigurationFilePath(context.CurrentTargetProfile, context.CurrentCallDataValue);
			if (configFilePath != null && !Common.WriteAccess(configFilePath))
				return true;
			return false;
		}

		#endregion

	}

	#endregion


	//-----------------------------------------------------------------------------

	#region CommandInsertionPosition

	[Serializable]
	public class CommandInsertionPosition : ICommandInsertionPosition
	{
		private Where _where;
		/// <summary>
		/// Set only for Before and After when built from XML, and left as Guid.Empty for First and
		/// Last.
		/// </summary>
		private Guid _commandGuid;

		/// <summary>
		/// Requires one Where element whose text matches exactly and case-sensitively. First and
		/// Last allow no sibling but Where. Before and After also require a Command element holding
		/// a GUID. Any other text throws XmlSchemaException.
		/// </summary>
		internal CommandInsertionPosition(XmlElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			XmlElement whereElement = XmlHelper.GetRequiredSingleElement(element, "Where");
			// Checked with no allowed child names, so Where must be plain text.
			XmlHelper.CheckAllowedElementsNoAttributes(whereElement);

			string value = whereElement.InnerText;
			switch (value)
			{
				case "First":
					this._where = Where.First;
					XmlHelper.CheckAllowedElementsNoAttributes(element, "Where");
					break;
					
				case "Last":
					this._where = Where.Last;
					XmlHelper.CheckAllowedElementsNoAttributes(element, "Where");
					break;
					
				case "Before":
					this._where = Where.Before;
					this._commandGuid = XmlHelper.GetRequiredGuidElement(element, "Command");
					XmlHelper.CheckAllowedElementsNoAttributes(element, "Where", "Command");
					break;
					
				case "After":
					this._where = Where.After;
					this._commandGuid = XmlHelper.GetRequiredGuidElement(element, "Command");
					XmlHelper.CheckAllowedElementsNoAttributes(element, "Where", "Command");
					break;
					
				default:
					throw new System.Xml.Schema.XmlSchemaException(
						string.Format(Resources.UnknownValue, value, element.Name));
			}
		}

		/// <summary>
		/// Stores both values without validation, so a GUID given with First or Last is kept but
		/// not used by CreateTarget.
		/// </summary>
		internal CommandInsertionPosition(Where where, Guid commandguid)
		{
			_where = where;
			_commandGuid = commandguid;
		}

		#region ICommandInsertionPosition Members

		[Browsable(true), LocalizedDisplayName("PropertyGridCommandInsertionPositionDisplayNameAttributeWhere")]
		[LocalizedDescription("PropertyGridCommandInsertionPositionDescriptionAttributeWhere")]
		public Where Where
		{
			get	{ return _where; }
			set	{ _where = value; }
		}

		[Browsable(true), LocalizedDisplayName("PropertyGridCommandInsertionPositionDisplayNameAttributeCommand")]
		[LocalizedDescription("PropertyGridCommandInsertionPositionDescriptionAttributeCommand")]
		[TypeConverter(typeof(GuidConverter))]
		[Editor(typeof(InsertionPositionEditor), typeof(UITypeEditor))]
		public Guid CommandGuid
		{
			get	{ return _commandGuid; }
			set	{ _commandGuid = value; }
		}

		#endregion
	}

	#endregion

}
