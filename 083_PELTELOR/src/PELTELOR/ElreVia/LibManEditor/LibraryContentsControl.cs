/*
 * Shows what a library item contains. A read-only navigator tree on one side is filtered by
 * NavigatorCallback, and on the other side a tab page is shown for each plug-in view factory that
 * accepts the one selected object. RefillNavigator asks the provider delegate for the current
 * item, works out its project handle and fills the navigator with that item's precompile context.
 * If the context is not ready yet, it shows a wait panel, and a timer polls until the context
 * arrives. Each change of selection calls RefreshViews, which rebuilds the tabs and tries to keep
 * the tab of the factory that was active before. Standard commands go to the focused view in the
 * selected tab.
 */
#region Using Directives
using PELTELOR.ElreVia.Core.External;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ExternalFileObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject;

#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	public class LibraryContentsControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The navigator is created from the first GUID. The second selects the content view in
		/// every SetContent call. The visual-property GUID is read in NavigatorCallback.
		/// </summary>
		private static readonly Guid GUID_NAVIGATORCONTROL = new Guid("{37311807-6228-42fd-8258-23B4C2669F54}");
		private static readonly Guid GUID_STRUCTUREDVIEW = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
		private static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568a24-c491-472c-a21f-ee5d33859fab}");
		private static readonly Guid GUID_VISUALPROPERTY = new Guid("{477D844B-9B2A-407E-90A4-D36FD6DDE2FC}");

		private INavigatorControl _navigatorControl;
		/// <summary>
		/// Created once in OnLoad and reused by every SetContent call, so all fills use the same
		/// filter.
		/// </summary>
		private NavigatorControlFilterCallback _navigatorCallback;

		/// <summary>
		/// When false, the navigator's PerformAction event is ignored.
		/// </summary>
		private bool _bPerformActionOnDoubleClick;
		private ILibManEditorViewFactory[] _viewFactories;
		/// <summary>
		/// The factory whose tab was last active. It is kept across rebuilds so RefreshViews can
		/// reselect that factory's tab.
		/// </summary>
		private ILibManEditorViewFactory _selectedViewFactory;
		private LibManItemProviderDelegate _libManItemProvider;
		private LibManControl _host;
		/// <summary>
		/// Set once the window handle is gone. From then on RefreshViews does nothing.
		/// </summary>
		private bool _bHandleDestroyed;
		/// <summary>
		/// Guards GetSelectedObject so that an invalid project handle triggers only one refill and
		/// retry, not endless recursion.
		/// </summary>
		private bool _bDuringRefillOnInvalidProjectHandle;
		#region Ctor, Init

		public LibraryContentsControl()
		{
			InitializeComponent();
			// No page is selected while there are none (Mono paints the selected page's tab of an empty TabControl).
			_tabControl.SelectedIndex = -1;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// In the designer no navigator is created, so _navigatorControl stays null and
			// RefillNavigator returns early.
			if (DesignMode) return;

			_navigatorControl = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
			Debug.Assert(_navigatorControl != null);

            // Allows only a single selection. GetSelectedObject yields an object only when exactly
            // one node is selected.
            _navigatorControl.MultiSelect = false;
            _navigatorControl.ReadOnly = true;
            _navigatorControl.Control.Dock = DockStyle.Fill;
			_navigatorControl.SelectionChanged += OnNavigatorControlSelectionChanged;
			_navigatorControl.PerformAction += OnNavigatorControlPerformAction;
			_navigatorCallback = new NavigatorControlFilterCallback(NavigatorCallback);

			_splitContainer.Panel1.Controls.Add(_navigatorControl.Control);

			_pleaseWaitPictureBox.Image = Bitmap.FromHicon(SystemIcons.Information.Handle);
		}

		/// <summary>
		/// The provider delegate is called on every refill, view refresh and timer tick to get the
		/// current library item.
		/// </summary>
		internal void Initialize(
			bool bPerformActionOnDoubleClick, 
			LibManItemProviderDelegate libManItemProvider,
			LibManControl host)
		{
			_bPerformActionOnDoubleClick = bPerformActionOnDoubleClick;
			_libManItemProvider = libManItemProvider;
			_host = host;
		}
		#endregion
		#region Properties

		/// <summary>
		/// Only the first control of the selected tab is asked, and only while it has focus. The
		/// typed interface wins. Otherwise a generic provider must offer both functions, even for
		/// this query, and is sent
		/// &lt;Input&gt;&lt;commandGuid&gt;guid&lt;/commandGuid&gt;&lt;/Input&gt;.
		/// </summary>
		internal bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if (_tabControl.SelectedTab == null
				|| _tabControl.SelectedTab.Controls.Count == 0)
				return false;

			Control control = _tabControl.SelectedTab.Controls[0];
			if (!control.ContainsFocus)
				return false;

			if (control is ILibManEditorViewHasExtendedFunctions)
				return ((ILibManEditorViewHasExtendedFunctions)control).CanExecuteStandardCommand(commandGuid);

			if (control is IGenericInterfaceExtensionProvider
				&& ((IGenericInterfaceExtensionProvider)control).IsFunctionAvailable("CanExecuteStandardCommand")
				&& ((IGenericInterfaceExtensionProvider)control).IsFunctionAvailable("ExecuteStandardCommand"))
			{
				XmlDocument inputXmlDocument = new XmlDocument();
				inputXmlDocument.AppendChild(inputXmlDocument.CreateElement("Input"));

				inputXmlDocument.DocumentElement.AppendChild(inputXmlDocument.CreateElement("commandGuid"));
				inputXmlDocument.DocumentElement["commandGuid"].InnerText = commandGuid.ToString();

				XmlDocument outputXmlDocument = ((IGenericInterfaceExtensionProvider)control).CallFunction(
					"CanExecuteStandardCommand", inputXmlDocument);
				// XmlConvert.ToBoolean accepts only true, false, 1 or 0. Any other reply text
				// throws FormatException.
				return XmlConvert.ToBoolean(outputXmlDocument.DocumentElement.InnerText);
			}
			return false;
		}

		/// <summary>
		/// Uses the same focus and interface checks as CanExecuteStandardCommand but does not call
		/// it first. Returns true once the command is handed over and ignores the generic call's
		/// result.
		/// </summary>
		internal bool ExecuteStandardCommand(Guid commandGuid)
		{
			if (_tabControl.SelectedTab == null
				|| _tabControl.SelectedTab.Controls.Count == 0)
				return false;

			Control control = _tabControl.SelectedTab.Controls[0];
			if (!control.ContainsFocus)
				return false;

			if (control is ILibManEditorViewHasExtendedFunctions)
			{
				((ILibManEditorViewHasExtendedFunctions)control).ExecuteStandardCommand(commandGuid);
				return true;
			}

			if (control is IGenericInterfaceExtensionProvider
				&& ((IGenericInterfaceExtensionProvider)control).IsFunctionAvailable("CanExecuteStandardCommand")
				&& ((IGenericInterfaceExtensionProvider)control).IsFunctionAvailable("ExecuteStandardCommand"))
			{
				XmlDocument inputXmlDocument = new XmlDocument();
				inputXmlDocument.AppendChild(inputXmlDocument.CreateElement("Input"));

				inputXmlDocument.DocumentElement.AppendChild(inputXmlDocument.CreateElement("commandGuid"));
				inputXmlDocument.DocumentElement["commandGuid"].InnerText = commandGuid.ToString();

				((IGenericInterfaceExtensionProvider)control).CallFunction(
					"ExecuteStandardCommand", inputXmlDocument);
				return true;
			}
			return false;
		}

		internal Control[] Panes
		{
			// Builds a new array on each call. The navigator must already exist, which happens in
			// OnLoad.
			get { return new Control[] { _navigatorControl.Control, _tabControl }; }
		}
		#endregion

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			_bHandleDestroyed = true;
		}

		#region RefreshViews

		internal void RefreshViews()
		{
			if (_bHandleDestroyed) return;

			// The active factory is captured before the tabs are cleared. It only replaces the
			// remembered one when a tab was selected, so the preference survives a selection that
			// produced no tabs.
			ILibManEditorViewFactory activeViewFact =
				_tabControl.SelectedTab != null ?
                _tabControl.SelectedTab.Tag as ILibManEditorViewFactory : null;
            if (activeViewFact != null) _selectedViewFactory = activeViewFact;
			_tabControl.TabPages.Clear();
			 
			// Factories are found and created once. Instances that fail to create are skipped
			// without notice, and the array is cached for the control's lifetime.
			if (_viewFactories == null)
			{
				LList<ILibManEditorViewFactory> viewFactories = new LList<ILibManEditorViewFactory>();
				foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ILibManEditorViewFactory).FullName, null))
				{
					try
					{
                        ILibManEditorViewFactory fact = (ILibManEditorViewFactory)(ComponentManager.Singleton.CreateInstance(guid));
						Debug.Assert(fact != null);
                        viewFactories.Add(fact);
					}
					catch (Exception) { }
				}
				_viewFactories = viewFactories.ToArray();
			}
            Debug.Assert(_viewFactories != null);
            
            try
			{
				IMetaObjectStub mos = GetSelectedObject();
				ILibManItem lmi = _libManItemProvider();
				// Tabs appear only when exactly one node is selected and a library item exists.
				if (mos != null && lmi != null)
				{
					LList<ILibManEditorViewFactory> acceptingViewFactories = new LList<ILibManEditorViewFactory>();
					TabPage pageToSelect = null;
					// Every factory is asked first. A factory that throws is simply treated as not
					// accepting.
					foreach (ILibManEditorViewFactory viewFactory in _viewFactories)
					{
						try
						{
                            if (viewFactory.AcceptsObject(lmi, mos.ProjectHandle, mos.ObjectGuid))
								acceptingViewFactories.Add(viewFactory);
						}
						catch (Exception) { }
					}
					foreach (ILibManEditorViewFactory viewFactory in acceptingViewFactories)
					{
						try
						{
                            Control viewControl;
                            // Tries the richest interface first. Factory3 also gets the host and
                            // whether exactly one top-level node is selected. Without a host, the
                            // call falls back to the basic CreateView.
                            if (viewFactory is ILibManEditorViewFactory3 && _host != null)
                                viewControl = ((ILibManEditorViewFactory3)viewFactory).CreateView(lmi, mos.ProjectHandle, mos.ObjectGuid, _host, _host.GetSelectedTopLevelNodes().Count == 1);
                            else if (viewFactory is ILibManEditorViewFactory2 && _host != null)
                                viewControl = ((ILibManEditorViewFactory2)viewFactory).CreateView(lmi, mos.ProjectHandle, mos.ObjectGuid, _host);
                            else
                                viewControl = viewFactory.CreateView(lmi, mos.ProjectHandle, mos.ObjectGuid);
							// A factory that returns no view gets no tab.
							if (viewControl == null)
								continue;
							
							TabPage newTabPage = new TabPage();
							newTabPage.Text = viewFactory.Name;
							newTabPage.Tag = viewFactory;
							_tabControl.TabPages.Add(newTabPage);
							
							viewControl.Dock = DockStyle.Fill;
							newTabPage.Controls.Add(viewControl);
							
							// The first page created is selected by default, and the page of the
							// remembered factory overrides it. Example: A, B and C accept and B is
							// remembered, so A is picked first, then B replaces it, and C changes
							// nothing.
							if (pageToSelect == null || _selectedViewFactory == viewFactory)
								pageToSelect = newTabPage;
						}
						catch (Exception) { }
					}
					if (pageToSelect != null)
						_tabControl.SelectedTab = pageToSelect;
				}
			}
			catch (Core.Objects.InvalidProjectHandleException) { }
			// Focus always goes back to the navigator, even after a rebuild.
			_navigatorControl.Focus();
		}

		/// <summary>
		/// Returns the stub of the single selected node, or null otherwise. On an invalid project
		/// handle it refills the navigator once and retries. A nested failure finds the flag set
		/// and returns null, and finally clears the flag once the retry is done.
		/// </summary>
		private IMetaObjectStub GetSelectedObject()
		{
			ISVNode[] selectedNodes = _navigatorControl.SelectedSVNodes;
			Debug.Assert(selectedNodes != null);

			if (selectedNodes.Length == 1)
			{
				try
				{
					return SystemInstances.ObjectMgr.GetMetaObjectStub(selectedNodes[0].ProjectHandle, selectedNodes[0].ObjectGuid);
				}
				catch (InvalidProjectHandleException)
				{
					// obviously there's a problem with our Navigator content - refresh and try to fix it
					try
					{
						if (!_bDuringRefillOnInvalidProjectHandle)
						{
							_bDuringRefillOnInvalidProjectHandle = true;
							
							RefillNavigator(Guid.Empty);

							return GetSelectedObject();
						}
						else return null;
					}
					finally
					{
						_bDuringRefillOnInvalidProjectHandle = false;
					}
				}
			}
			else return null;
		}

		/// <summary>
		/// Selects the first node that matches both handle and GUID. Returns false without changing
		/// the selection when there is none.
		/// </summary>
		internal bool SetSelectedObject(int projectHandle, Guid objectGuid)
		{
			foreach (ISVNode node in _navigatorControl.AllSVNodes)
				if (node.ProjectHandle == projectHandle && node.ObjectGuid == objectGuid)
				{
                    _navigatorControl.SelectedSVNodes = new ISVNode[] { node };

					return true;
				}

			return false;
		}

		/// <summary>
		/// Does nothing before OnLoad. The navigator is refilled only when the project handle
		/// changed; otherwise only objectGuidToSelect is applied.
		/// </summary>
		internal void RefillNavigator(Guid objectGuidToSelect)
		{
            if (_navigatorControl == null)
                return;
            
            try
			{
				Cursor = Cursors.WaitCursor;

				// A new refill cancels any pending wait before doing anything else.
				_pleaseWaitPanel.Visible = false;
				_pleaseWaitTimer.Enabled = false;
				_nPleaseWaitProjectHandle = -1;

				int nCurrProjectHandle = _navigatorControl.ProjectHandle;

				// -2 is the handle used for an empty navigator, here and in the catch and wait
				// paths. It stays -2 when no item exists.
				int nNewProjectHandle = -2;
				ILibManItem lmi = _libManItemProvider();
				if (lmi != null)
				{
					lmi.Load();
					// The handle comes from ILibraryLoader2 by absolute path when possible,
					// otherwise from the file reference, and is -1 without a reference.
					if (Common.LibraryLoader != null && Common.LibraryLoader is ILibraryLoader2 && lmi.FileReference != null)
						nNewProjectHandle = ((ILibraryLoader2)Common.LibraryLoader).GetProjectHandle(lmi.FileReference.GetAbsolutePath(false));
					else
						nNewProjectHandle = lmi.FileReference != null ? lmi.FileReference.ProjectHandle : -1;
				}
				if (nCurrProjectHandle != nNewProjectHandle)
				{
					// Any negative handle is normalized to -2, so -1 and -2 both give an empty
					// navigator.
					if (nNewProjectHandle < 0)
					{
						nNewProjectHandle = -2;
					}
					else
					{
						SystemInstances.ObjectMgr.FinishLoadProject(nNewProjectHandle);
					}

                    IManagedLibrary ml;
                    if (lmi is IManagedLibManItem)
                        ml = ((IManagedLibManItem)lmi).ManagedLibrary;
                    else if (lmi is IPlaceholderLibManItem)
                        ml = ((IPlaceholderLibManItem)lmi).EffectiveResolution;
                    else
                        ml = null;
                    // A license error is flagged only for an IManagedLibrary3 whose check fails.
                    bool bLicenseError = ml is IManagedLibrary3 && !((IManagedLibrary3)ml).CheckLicense();
                    
                    IPreCompileContext pcc = lmi != null ? GetPreCompileContext(lmi) : null;

					// Waits only for a valid project with no context yet and no license error.
					// Example: handle 5, context null, license fine: the wait panel starts and the
					// method returns. Finally still resets the cursor, but the object selection
					// below is skipped.
					if (pcc == null && nNewProjectHandle >= 0 && !bLicenseError)
					{
						EnterPleaseWait(nNewProjectHandle);
						return;
					}
					_navigatorControl.SetContent(nNewProjectHandle, GUID_STRUCTUREDVIEW, _navigatorCallback, pcc);
					_navigatorControl.Refill();
				}
			}
			catch (Exception)
			{
				// display an empty navigator
				_navigatorControl.SetContent(-2, GUID_STRUCTUREDVIEW, _navigatorCallback, null);
				_navigatorControl.Refill();
			}
			finally
			{
				Cursor = Cursors.Default;
			}

			// Selects the first node with this GUID in any project and gives it focus.
			if (objectGuidToSelect != Guid.Empty)
			{
				foreach (ISVNode node in _navigatorControl.AllSVNodes)
					if (node.ObjectGuid == objectGuidToSelect)
					{
                        _navigatorControl.SelectedSVNodes = new ISVNode[] { node };
                        _navigatorControl.Control.Focus();
						_navigatorControl.Control.Select();
						break;
					}
			}
		}

		/// <summary>
		/// Opens each selected node in its default editor view. A failure on one node is shown as
		/// an error message and does not stop the other nodes.
		/// </summary>
		private void OnNavigatorControlPerformAction(object sender, EventArgs e)
		{
			if (!_bPerformActionOnDoubleClick) return;
			
			try
			{
				Cursor = Cursors.WaitCursor;

				foreach (ISVNode node in _navigatorControl.SelectedSVNodes)
				{
					try
					{
						IMetaObjectStub mos = node.GetMetaObjectStub();
						Debug.Assert(mos != null);
						Debug.Assert(SystemInstances.Engine.Frame != null);
						Guid viewFactoryGuid = GetDefaultEditorViewFactory(mos);
						SystemInstances.Engine.Frame.OpenEditorView(mos, viewFactoryGuid, null);
					}
					catch (Exception ex)
					{
						Core.SystemInstances.Engine.MessageService.Error(ex.Message);
					}
				}
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void OnNavigatorControlSelectionChanged(object sender, EventArgs e)
		{
			RefreshViews();
		}

		/// <summary>
		/// Filter for the navigator. Because &amp;&amp; binds tighter than ||, folders, external
		/// files and module declarations always pass this first test. Language-model and empty
		/// objects pass only when they are not library, device or PLC-logic objects.
		/// </summary>
		private bool NavigatorCallback(INavigatorControl control, IMetaObjectStub mos, object data)
		{
			bool bIsLibObj = typeof(ILibManObject).IsAssignableFrom(mos.ObjectType);
			bool bIsDeviceObj = typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType);
			bool bIsPlcLogicObj = typeof(IPlcLogicObject).IsAssignableFrom(mos.ObjectType);
			bool bIsLanguageModelObj = typeof(ILanguageModelProvider).IsAssignableFrom(mos.ObjectType) ||
                                    typeof(IEmptyObject).IsAssignableFrom(mos.ObjectType);
            bool bIsFolderObj = typeof(IFolderObject).IsAssignableFrom(mos.ObjectType);
            bool bIsModuleDeclObj = typeof(IModuleDeclObject).IsAssignableFrom(mos.ObjectType);
            bool bIsExternalFileObj = typeof(IExternalFileObject).IsAssignableFrom(mos.ObjectType);
            bool bAccept = !bIsLibObj && !bIsDeviceObj && !bIsPlcLogicObj && bIsLanguageModelObj || bIsFolderObj || bIsExternalFileObj || bIsModuleDeclObj;
			if (!bAccept)
				return false;
			
            // don't show items that are excluded from build
			if (IsExcludedFromBuild(mos))
				return false;
			
			// The data is the precompile context given to SetContent and may be null, so there is
			// no signature.
			IPreCompileContext pcc = (IPreCompileContext)data;
			
			ISignature signature = pcc != null ? pcc.GetSignature(mos.ObjectGuid) : null;
			// A visual object is hidden when its visual property is marked internal or its
			// signature carries the hide attribute. Otherwise it is shown.
			if (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
			{
				IMetaObject drawingMetaObj = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				IVisualProperty3 visualProperty = drawingMetaObj.GetProperty(GUID_VISUALPROPERTY) as IVisualProperty3;
				if (visualProperty != null && visualProperty.Internal)
					bAccept = false;
				
				else if (signature != null && signature.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE))
					bAccept = false;
				
				else
					bAccept = true;
			}
            else if (signature != null)
            {
                // Other objects that have their own signature are hidden according to the
                // AllReasonable hiding flags.
                if (VisibilityUtil.IsHiddenSignature(signature,
                    GUIHidingFlags.AllReasonable))
                    bAccept = false;
                else
                    bAccept = true;
            }                
            else // functions and FB-blocks may be placed into libraries as methods - we have to find their declaration
			{
				// Without an own signature, the parent's signature is searched for the first
				// property variable whose original name matches this object's name, ignoring case.
				// That variable decides visibility using the LIB flags. Without a parent signature
				// the object is shown.
				signature = pcc != null ? pcc.GetSignature(mos.ParentObjectGuid) : null;
				if (signature != null)
				{
					bool bHidden = false;
					foreach (IVariable variable in signature.All)
					{
						if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY)
                            && string.Equals(variable.OrgName, mos.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            if (VisibilityUtil.IsHiddenVariable(variable,
                                GUIHidingFlags.LIB))
                                bHidden = true;
                            break;
                        }
					}
					bAccept = !bHidden;
				}
				else
					bAccept = true;
			}
			
			return bAccept;
		}

		private static bool IsExcludedFromBuild(IMetaObjectStub mos)
		{
			// Prefers the language model manager. Otherwise the object counts as excluded if any
			// build property on it has ExcludeFromBuild set.
			if (SystemInstances.LanguageModelMgr is ILanguageModelManager17)
				return ((ILanguageModelManager17)SystemInstances.LanguageModelMgr).
                    IsExcludedFromBuild(mos.ProjectHandle, mos.ObjectGuid);
            else
                // we don't have a LanguageModelMgr, so we need to manually check if the object has a BuildProperty
                foreach (IObjectProperty property in mos.Properties)
                    if (property is IBuildProperty && ((IBuildProperty)(property)).ExcludeFromBuild)
                        return true;
			return false;
		}
		#endregion
		#region Misc. Helper Functions

		/// <summary>
		/// Asks the frame's view factory manager for the default editor, using the object type
		/// together with its embedded object types.
		/// </summary>
		private static Guid GetDefaultEditorViewFactory(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);
			Debug.Assert(SystemInstances.Engine.Frame != null);
			Type objectType = mos.ObjectType;
			Type[] embeddedObjectTypes = mos.EmbeddedObjectTypes;
			return SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(objectType, embeddedObjectTypes);
		}

		/// <summary>
		/// Looks up the context by name: the managed library's display name, else the placeholder's
		/// resolved display name, else the item's own name. Returns null only for a null item.
		/// </summary>
		private IPreCompileContext GetPreCompileContext(ILibManItem lmi)
		{
			Debug.Assert(lmi != null);
			if (lmi is IManagedLibManItem && ((IManagedLibManItem)lmi).ManagedLibrary != null)
			{
				return Common.GetLibraryContext(((IManagedLibManItem)lmi).ManagedLibrary.DisplayName);
			}
			else if (lmi is IPlaceholderLibManItem && ((IPlaceholderLibManItem)lmi).EffectiveResolution != null)
			{
				return Common.GetLibraryContext(((IPlaceholderLibManItem)lmi).EffectiveResolution.DisplayName);
			}
			else if (lmi != null)
			{
                return Common.GetLibraryContext(lmi.Name);
			}
			return null;
		}
		#endregion
		#region PleaseWait panel

		/// <summary>
		/// -1 while no wait is pending. Otherwise it holds the project handle whose context is
		/// awaited.
		/// </summary>
		int _nPleaseWaitProjectHandle = -1;

		/// <summary>
		/// Empties the navigator, shows the panel and starts the timer, which fires every 500 ms as
		/// set in InitializeComponent.
		/// </summary>
		private void EnterPleaseWait(int nProjectHandle)
		{
			_nPleaseWaitProjectHandle = nProjectHandle;

			_navigatorControl.SetContent(-2, GUID_STRUCTUREDVIEW, _navigatorCallback, null);
			_navigatorControl.Refill();

			_pleaseWaitPanel.Visible = true;
			_pleaseWaitTimer.Enabled = true;
		}

		/// <summary>
		/// With a context, fills the navigator for the awaited handle, and empties it if that
		/// handle has become invalid. Without a context it empties the navigator. In both cases it
		/// clears the wait state.
		/// </summary>
		private void LeavePleaseWait(IPreCompileContext pcc)
		{
			if (pcc != null)
			{
				try
				{
					_navigatorControl.SetContent(_nPleaseWaitProjectHandle, GUID_STRUCTUREDVIEW, _navigatorCallback, pcc);
				}
				catch (Core.Objects.InvalidProjectHandleException)
				{
					_navigatorControl.SetContent(-2, GUID_STRUCTUREDVIEW, _navigatorCallback, null);
				}
			}
			else
			{
				_navigatorControl.SetContent(-2, GUID_STRUCTUREDVIEW, _navigatorCallback, null);
			}
			_navigatorControl.Refill();
			_nPleaseWaitProjectHandle = -1;

			_pleaseWaitPanel.Visible = false;
			_pleaseWaitTimer.Enabled = false;
		}

		/// <summary>
		/// Keeps waiting while an item exists but its context is still null. If the item is gone,
		/// it leaves the wait state with an empty navigator.
		/// </summary>
		private void _pleaseWaitTimer_Tick(object sender, EventArgs e)
		{
			ILibManItem lmi = _libManItemProvider();
			if (lmi != null)
			{
				IPreCompileContext pcc = GetPreCompileContext(lmi);
				if (pcc != null)
				{
					LeavePleaseWait(pcc);
				}
			}
			else
				LeavePleaseWait(null);
		}
		#endregion

		#region Designer generated Code

		private IContainer components;

        private Panel _pleaseWaitPanel;
        private SplitContainer _splitContainer;
        private TabControl _tabControl;
        private PictureBox _pleaseWaitPictureBox;
        private Timer _pleaseWaitTimer;
		
		/// <summary>
		/// Disposing the container also disposes the timer, which was created with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets SelectedIndex to 0. The constructor then resets it to -1.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryContentsControl));
            this._pleaseWaitPanel = new System.Windows.Forms.Panel();
            this._pleaseWaitPictureBox = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            this._splitContainer = new System.Windows.Forms.SplitContainer();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._pleaseWaitTimer = new System.Windows.Forms.Timer(this.components);
            this._pleaseWaitPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pleaseWaitPictureBox)).BeginInit();
            this._splitContainer.Panel2.SuspendLayout();
            this._splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pleaseWaitPanel
            // 
            this._pleaseWaitPanel.BackColor = System.Drawing.SystemColors.Info;
            this._pleaseWaitPanel.Controls.Add(label1);
            this._pleaseWaitPanel.Controls.Add(this._pleaseWaitPictureBox);
            resources.ApplyResources(this._pleaseWaitPanel, "_pleaseWaitPanel");
            this._pleaseWaitPanel.Name = "_pleaseWaitPanel";
            // 
            // _pleaseWaitPictureBox
            // 
            resources.ApplyResources(this._pleaseWaitPictureBox, "_pleaseWaitPictureBox");
            this._pleaseWaitPictureBox.Name = "_pleaseWaitPictureBox";
            this._pleaseWaitPictureBox.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // _splitContainer
            // 
            resources.ApplyResources(this._splitContainer, "_splitContainer");
            this._splitContainer.Name = "_splitContainer";
            // 
            // _splitContainer.Panel2
            // 
            this._splitContainer.Panel2.Controls.Add(this._tabControl);
            // 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            // 
            // _pleaseWaitTimer
            // 
            this._pleaseWaitTimer.Interval = 500;
            this._pleaseWaitTimer.Tick += new System.EventHandler(this._pleaseWaitTimer_Tick);
            // 
            // LibraryContentsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._splitContainer);
            this.Controls.Add(this._pleaseWaitPanel);
            this.Name = "LibraryContentsControl";
            this._pleaseWaitPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pleaseWaitPictureBox)).EndInit();
            this._splitContainer.Panel2.ResumeLayout(false);
            this._splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Returns the current library item, or null when there is none. Null leads to an empty
        /// navigator and no tabs.
        /// </summary>
        internal delegate ILibManItem LibManItemProviderDelegate();
	}
}
