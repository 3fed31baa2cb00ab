/*
 * Adds a "go to source" action to a tree table of log entries, for entries whose description
 * carries a SOURCEPOSITION marker. A right-click menu and a direct open handler both follow the
 * same path. The description is parsed for App=[name], area= and offset=. The application with
 * that name is searched for among the PLC logic objects under the device set in PLCGuid. That
 * application's compile context maps the area and offset to a compiled POU and a breakpoint, which
 * give the full POU name and a source position. Finally the POU's default editor opens at that
 * position, or a warning or error names what could not be resolved.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Menus;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PlcLogicObject;

using static PELTELOR.ElreVia.Core.SystemInstances;
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region ExceptionLogEntryCommonEventHandlers class
	internal class ExceptionLogEntryCommonEventHandlers
	{
		/// <summary>
		/// Set this to the device object's guid before either handler runs. Each translation
		/// receives it and uses it as the root of the application search.
		/// </summary>
		public Guid PLCGuid
		{
			get { return _plcGuid; }
			set { _plcGuid = value; }
		}

		private Guid _plcGuid = Guid.Empty;

		public ExceptionLogEntryCommonEventHandlers()
		{
		}

		public void OnTreeTableViewMouseUp(object sender, MouseEventArgs e)
		{
			// Only non-left buttons, such as a right click, open the menu.
			if (e.Button == MouseButtons.Left) return;

			TreeTableView tableView = (TreeTableView)sender;

			// The menu is offered only when exactly one node is selected; a multiple selection
			// gets nothing.
			if (tableView.SelectedNodes == null || tableView.SelectedNodes.Count != 1) return;

			TreeTableViewNode selectedNode = tableView.SelectedNodes[0];
			ILoggerPageDataNode logDataNode = tableView.GetModelNode(selectedNode) as ILoggerPageDataNode;
			ExceptionLogEntryInformation exceptionInformation = GetSourcePosition(logDataNode);
			// Null when the node is not a log data node or lacks the marker, and then no menu
			// appears.
			if (exceptionInformation != null)
			{
				// Context menu in log data node
				PopupMenu menu = new PopupMenu();
				MenuCommand showInSourceCodeMenuCommand = new MenuCommand(Strings.GoToSourceCodeCommandName);

				showInSourceCodeMenuCommand.Tag = LogEntryActionType.GoToSourceCode;
				menu.MenuCommands.Add(showInSourceCodeMenuCommand);

				// TrackPopup returns the chosen command, or null when the menu is dismissed. The
				// Tag set above tells which action was picked.
				MenuCommand result = menu.TrackPopup(tableView.PointToScreen(new Point(e.X, e.Y)));
				if (result == null) return;
				LogEntryActionType menuCommand = (LogEntryActionType)result.Tag;
				switch (menuCommand)
				{
					case LogEntryActionType.GoToSourceCode:
						ShowExceptionPositionInEditor(exceptionInformation);
						break;
				}
			}
		}

		private ExceptionLogEntryInformation GetSourcePosition(ILoggerPageDataNode logDataNode)
		{
			ExceptionLogEntryInformation exceptionInformation = null;
			// A model node that is not an ILoggerPageDataNode arrives here as null and yields
			// null.
			if (logDataNode != null)
			{
				string logInfo = logDataNode.Description;
				// The object is created whenever the marker is present, even if the translation
				// stops early. The display step then reports the missing position or POU.
				if (MessageContainsSourcePosition(logInfo) == true)
				{
					exceptionInformation = new ExceptionLogEntryInformation(_plcGuid);
					exceptionInformation.TranslateOffsetToPOUAndSourcePosition(logInfo);
				}
			}

			return exceptionInformation;
		}

		private bool MessageContainsSourcePosition(string logInfo)
		{
			// Contains(string) is ordinal and case-sensitive, so only the exact uppercase marker
			// counts.
			if (logInfo.Contains("SOURCEPOSITION") == true) return true;
			return false;
		}

		/// <summary>
		/// Returns true only when an editor opened. An unresolved position gives a warning naming
		/// the POU, or an error when no POU was found. An InvalidObjectGuidException gives false
		/// and a warning naming the POU.
		/// </summary>
		private bool ShowExceptionPositionInEditor(ExceptionLogEntryInformation exceptionInformation)
		{
			if (exceptionInformation.SourcePosition != null)
			{
				int projectHandle = exceptionInformation.SourcePosition.ProjectHandle;
				System.Guid crashedPOUObjectGuid = exceptionInformation.SourcePosition.ObjectGuid;
				// This combined position value is passed unchanged to the editor's selection, with
				// a selection length of 0.
				long sourcePosition = exceptionInformation.SourcePosition.PositionCombination;

				try
				{
					IMetaObjectStub crashedPOUObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, crashedPOUObjectGuid);
					
					System.Diagnostics.Debug.Assert(!(crashedPOUObjectStub == null));

					System.Guid viewFactoryGuid = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(crashedPOUObjectStub.ObjectType, crashedPOUObjectStub.EmbeddedObjectTypes);
					IEditorView editorView = SystemInstances.Engine.Frame.OpenEditorView(crashedPOUObjectStub, viewFactoryGuid, null);

					if (editorView != null)
					{
						// Editors that support breakpoints take the position through
						// SelectPositionForBreakpoint, and all other editors through plain Select.
						if (editorView is IHasModifiableBreakpoints)
						{
							((IHasModifiableBreakpoints)editorView).SelectPositionForBreakpoint(sourcePosition, 0);
						}
						else
						{
							editorView.Select(sourcePosition, 0);
						}
					}
					else
					{
						SystemInstances.Engine.MessageService.Warning(string.Format(Strings.NoSourceCodeAvailableForPOU, exceptionInformation.POUName));
					}

					// By this point a failed open has already shown its warning.
					return editorView != null;
				}
				catch (InvalidObjectGuidException)
				{
					SystemInstances.Engine.MessageService.Warning(string.Format(Strings.NoSourceCodeAvailableForPOU, exceptionInformation.POUName));
				}
			}
			else
			{
				// A POU name without a position means the POU was resolved, but no breakpoint or
				// source position matched the offset.
				if (string.IsNullOrEmpty(exceptionInformation.POUName) == false)
				{
					SystemInstances.Engine.MessageService.Warning(string.Format(Strings.NoSourceCodeAvailableForPOU, exceptionInformation.POUName));
					return false;
				}
				else
				{
					// An empty name means the lookup stopped before a POU was found: missing text,
					// no compile context, or no POU at that area and offset.
					SystemInstances.Engine.MessageService.Error(Strings.NoMatchingPOUFound);
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Uses the first selected node directly, with no menu, even when several nodes are
		/// selected.
		/// </summary>
		public void OnOpenSourcePositionForException(object sender, EventArgs e)
		{
			TreeTableView tableView = sender as TreeTableView;
			if (tableView.SelectedNodes != null && tableView.SelectedNodes.Count > 0)
			{
				TreeTableViewNode selectedNode = tableView.SelectedNodes[0];
				ILoggerPageDataNode logDataNode = tableView.GetModelNode(selectedNode) as ILoggerPageDataNode;

				ExceptionLogEntryInformation exceptionInformation = GetSourcePosition(logDataNode);
				if (exceptionInformation != null)
				{
					ShowExceptionPositionInEditor(exceptionInformation);
				}
			}
		}

		private enum LogEntryActionType
		{
			None = 0,
			GoToSourceCode = 1
		}
	}
	#endregion

	#region ExceptionLogEntryInformation
	/// <summary>
	/// Holds the outcome of one translation of a log entry. The fields start at their defaults and
	/// are filled step by step by TranslateOffsetToPOUAndSourcePosition.
	/// </summary>
	internal class ExceptionLogEntryInformation
	{
		#region members
		private Guid _plcGuid;

		private ICompileContext11 _comcon = null;
		private ICompiledPOU _crashedPOU = null;

		private string _applicationName = "";
		/// <summary>
		/// Stays at this initial value when "area=" is not followed by digits.
		/// </summary>
		private ushort _area = 0xFFFF;
		private uint _areaOffset = 0;

		private ISourcePosition _sourcePosition = null;
		private string _completePOUName = "";

		// Regualr expressions for getting application name, area and area offset
		private static Regex s_applicationValueRegex = new Regex(@"App=\[(.*?)\]", RegexOptions.Compiled);
		/// <summary>
		/// Together with the pattern above, each regex takes only its first match. For
		/// "App=[Plc_App] area=3 offset=120" they yield Plc_App (the lazy group stops at the first
		/// ]), 3 and 120.
		/// </summary>
		private static Regex s_areaValueRegex = new Regex(@"area=(\d+)", RegexOptions.Compiled);
		private static Regex s_offsetValueRegex = new Regex(@"offset=(\d+)", RegexOptions.Compiled);
		#endregion

		#region constructor
		public ExceptionLogEntryInformation()
		{}

		public ExceptionLogEntryInformation(Guid plcGuid)
		{
			_plcGuid = plcGuid;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Each step returns silently at its first failure. Depending on where it stops, POUName
		/// stays empty or gets set, and SourcePosition stays null or gets set.
		/// </summary>
		public void TranslateOffsetToPOUAndSourcePosition(string logEntry)
		{
			// A plain text check; it does not prove that the values after the markers are numeric.
			if (LogEntryHasAreaAndOffset(logEntry) == false) return;

			ExtractAppnameAreaAndOffsetFromMessage(logEntry);

			// The result is passed on unchanged even when no application matched and the result is
			// Guid.Empty.
			Guid appObjectGuid = GetApplicationGuidForDevice();

			_comcon = SystemInstances.LanguageModelMgr.GetCompileContext(appObjectGuid) as ICompileContext11;
			if (_comcon == null) return;

			// Fills _crashedPOU through the ref argument. The POU and the breakpoint are used
			// separately, so a POU without a matching breakpoint still yields a name.
			IBreakpoint breakpointOfCrashedPOU = _comcon.FindBreakpointByCodePosition(_area, _areaOffset, true, ref _crashedPOU);

            if (_crashedPOU == null) return;

            CreateCompletePOUName(_crashedPOU);

            // Without a breakpoint the source position stays null, and the handler reports this
            // with a warning naming the POU.
            if (breakpointOfCrashedPOU != null) _sourcePosition = _crashedPOU.GetSourcePositionOfBreakpoint(breakpointOfCrashedPOU);
		}

		private bool LogEntryHasAreaAndOffset(string logEntry)
		{
			// All three checks are case-sensitive, and the keys may appear in any order.
			if ((logEntry.Contains("App=") == true) &&
				(logEntry.Contains("area=") == true) &&
				(logEntry.Contains("offset=") == true))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Collects the device's direct children that are PLC logic objects. It then walks each
		/// one's subtree breadth-first, one level at a time, and compares each application object's
		/// name without regard to case. The first match wins, and Guid.Empty is returned when
		/// nothing matches.
		/// </summary>
		private Guid GetApplicationGuidForDevice()
		{
			int projectHandle = Engine.Projects.PrimaryProject.Handle;
			IMetaObjectStub deviceStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, _plcGuid);

			System.Diagnostics.Debug.Assert (!(deviceStub == null));

			LList<Guid> plcLogicObjectGuids = new LList<Guid>();
			foreach(Guid childGuid in deviceStub.SubObjectGuids)
			{
				IMetaObjectStub childStub = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceStub.ProjectHandle, childGuid);
				// Only direct children of the device are checked here; deeper PLC logic objects
				// are not collected.
				if (typeof(IPlcLogicObject).IsAssignableFrom(childStub.ObjectType))
				{
					plcLogicObjectGuids.Add(childGuid);
				}
			}

			// Search for the application with the matching name.
			foreach (Guid plcLogicObjectGuid in plcLogicObjectGuids)
			{
				IMetaObjectStub plcLogicObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceStub.ProjectHandle, plcLogicObjectGuid);
				
				List<Guid> currentSubobjectGuids = new List<Guid>();
				foreach (Guid childGuid in plcLogicObjectStub.SubObjectGuids)
				{
					currentSubobjectGuids.Add(childGuid);
				}

				bool guidsToIterate = true;

				while (guidsToIterate != false)
				{
					// Copying and then clearing lets the loop process one level while it gathers
					// the next. The loop ends when a level adds no children.
					List<Guid> subobjectGuidsToIterate = new List<Guid>(currentSubobjectGuids);
					currentSubobjectGuids.Clear();
					guidsToIterate = false;

					foreach (Guid childGuid in subobjectGuidsToIterate)
					{
						IMetaObjectStub childStub = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceStub.ProjectHandle, childGuid);
						
						if(typeof(IApplicationObject).IsAssignableFrom(childStub.ObjectType))
						{
							string appname = String.Empty;
							IMetaObject applicationMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(deviceStub.ProjectHandle, childGuid);
							// Uses ApplicationName when the object supports IApplicationObject4,
							// and the object's Name otherwise.
							IApplicationObject4 applicationObject4 = applicationMetaObject.Object as IApplicationObject4;

							if (applicationObject4 != null)
							{
								appname = applicationObject4.ApplicationName;
							}
							else
							{
								appname = applicationMetaObject.Name;
							} 
							
							if (String.Compare(_applicationName, appname, StringComparison.InvariantCultureIgnoreCase)==0)
							{
								return childGuid;
							}
						}
						// The children of every object are queued, whether it is an application or
						// not, so an application nested under any object is still found.
						foreach (Guid grandChildGuid in childStub.SubObjectGuids)
						{
							guidsToIterate = true;
							currentSubobjectGuids.Add(grandChildGuid);
						}
					}
				}
			}
			return Guid.Empty;
		}

		private void ExtractAppnameAreaAndOffsetFromMessage(string exceptionMessage)
		{
			Match applicationMatch = s_applicationValueRegex.Match(exceptionMessage);
			if (applicationMatch.Success == true)
			{
				_applicationName = applicationMatch.Groups[1].Value;
			}

			Match areaMatch = s_areaValueRegex.Match(exceptionMessage);
			if (areaMatch.Success == true)
			{
				// Convert.ToUInt16 throws OverflowException for digit strings above 65535.
				_area = Convert.ToUInt16(areaMatch.Groups[1].Value);
			}

			Match offsetMatch = s_offsetValueRegex.Match(exceptionMessage);
			if (offsetMatch.Success == true)
			{
				// Convert.ToUInt32 throws OverflowException for values above 4294967295.
				_areaOffset = Convert.ToUInt32(offsetMatch.Groups[1].Value);
			}
		}

        /// <summary>
        /// Create the POU name, with the program or function block to which it beongs
        /// and the library in which it is.
        /// </summary>
        private void CreateCompletePOUName(ICompiledPOU crashedPOU)
        {
            ISignature4 signature4 = _comcon.GetSignatureById(crashedPOU.SignatureId) as ISignature4;

            ISignature4 parentSignature = _comcon.GetSignatureById(signature4.ParentSignatureId) as ISignature4;

            string libraryPath = "";

            //this signature could be a function-block-member or a property-getter/setter of a function-block
            if (parentSignature != null)
            {
                libraryPath = parentSignature.LibraryPath;
                // Example: method Run of block FB_Motor in library path Lib gives
                // Lib.FB_Motor.Run. A body named __MAIN gives Lib.FB_Motor.
                if (signature4.Name.Equals("__MAIN"))
                { 
                    _completePOUName = parentSignature.OrgName; 
                }
                else 
                {
                    _completePOUName = parentSignature.OrgName + "." + signature4.OrgName;
                }
            }
            else
            {
                libraryPath = signature4.LibraryPath;
                _completePOUName = signature4.OrgName;
            }

            // An empty library path adds no prefix. A top-level POU takes its own library path.
            if (!String.IsNullOrEmpty(libraryPath)) 
            {
                _completePOUName = libraryPath + "." + _completePOUName;
            }
        }
        #endregion

        #region properties
		/// <summary>
		/// Stays empty until the translation resolves a POU.
		/// </summary>
		public string POUName
		{ get { return _completePOUName; } }

		public ISourcePosition SourcePosition
		{ get { return _sourcePosition; } }
		#endregion
	}
	#endregion
}
