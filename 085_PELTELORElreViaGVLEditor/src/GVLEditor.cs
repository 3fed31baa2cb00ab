/*
 * Edits a global variable list by wrapping a switchable declaration editor, created through the
 * component manager and hosted inside an info bar panel. Most view, selection, marking, command,
 * printing and visibility calls are forwarded to that inner editor. The control keeps the project
 * handle, object GUID and online state. It also caches a meta object in _metaObject, which
 * GetObjectToRead, GetObjectToModify, Save, Reload and SetObject all share. Save lets the inner
 * editor save first, then hands a modifiable cached object back to the object manager and drops
 * the cache. Generic events go to a provider created in the constructor, while the
 * "UndoableReplace" function is handled here and passed on to the inner editor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TabularDeclarationEditor;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.GVLEditor
{
	/// <summary>
	/// <see cref="IEditor"/> for the global variable list editor.
	/// It's a <see cref="UserControl"/> that displays an <see cref="ISwitchableDeclarationEditor"/> with a global variable
	/// declaration context, attached to an IGVLObject.
	/// </summary>
	[TypeGuidAttribute("{51D3D309-AFBA-492a-AD6E-3F492E1F2679}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/core_gvleditor_editor_home.htm")]
	public class GVLEditor : System.Windows.Forms.UserControl, IEditor, IEditorView, IObjectCommandTarget, IHasOnlineMode, IPrintable, IGenericInterfaceExtensionProvider, IEditorBasedFindReplace, INotifyOnVisibilityChanged
	{
		/// <summary>
		/// Component type identifier the constructor passes to ComponentManager to create the inner
		/// declaration editor.
		/// </summary>
		static readonly Guid GUID_SWITCHABLEDECLARATIONEDITOR = new Guid("{24CB8130-E4D8-411d-82DB-ACBCDD8CDA8C}");
		
		/// <summary>
		/// The <see cref="ISwitchableDeclarationEditor"/> interface to the <see cref="SwitchableDeclarationEditor"/> that is 
		/// integrated to the editor.
		/// This <see cref="ISwitchableDeclarationEditor"/> has an <see cref="UnresolvedDeclarationContext"/> context.
		/// </summary>
		ISwitchableDeclarationEditor _interfaceEditorView;

		/// <summary>
		/// Project handle and object GUID identify the edited object. Only SetObject sets them, and
		/// every object manager lookup, Equals and GetHashCode use them.
		/// </summary>
		int _nProjectHandle;
		Guid _objectGuid;
        /// <summary>
        /// Cached meta object. SetObject and Reload reset it to null, and so does Save once it has
        /// handed the object back. It may hold either a read-only or a modifiable object;
        /// GetObjectToModify and Save tell them apart with IsObjectToModify.
        /// </summary>
        IMetaObject _metaObject;
		
		//InfoBarControl control to display information text over the content (tabular) declaration view
		InfoBarControl _basePanel = new InfoBarControl();
		/// <summary>
		/// Current online state. Its InstancePath becomes the panel header text, and it is part of
		/// the editor's identity in Equals and GetHashCode.
		/// </summary>
		OnlineState _onlineState;

		/// <summary>
		/// Designer container that InitializeComponent here never assigns, so Dispose checks it for
		/// null.
		/// </summary>
		System.ComponentModel.Container components;

		/// <summary>
		/// One provider shared by all editor instances. It maps a GVL object to the text document
		/// of its variable declaration interface and throws ArgumentException for any other object.
		/// </summary>
		static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new GVLTextDocumentProvider();

		// IGenericInterfaceExtensionProvider implementation of GlobalVariableListEditor
		// provides this base interface to its aggregated tabular declaration ObjectEditor
		static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		/// <summary>
		/// Stays null if creating it in the constructor throws. RaiseEvent, AttachToEvent and
		/// DetachFromEvent then throw NotImplementedException.
		/// </summary>
		IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

		/// <summary>
		/// Property key used by GetObjectToModify to look up a file link on the meta object.
		/// </summary>
		static readonly Guid GUID_FILELINK = new Guid("{0E9188E9-4F07-4676-AFB5-399BCDDBC44B}");


		/// <summary>
		/// Standard constructor.
		/// Creates the <see cref="ISwitchableDeclarationEditor"/> interface and embeds it into the info bar panel.
		/// </summary>
		public GVLEditor()
		{
		    InitializeComponent();
		    _interfaceEditorView = (ISwitchableDeclarationEditor)ComponentManager.Singleton.CreateInstance(GUID_SWITCHABLEDECLARATIONEDITOR);
		    Debug.Assert(_interfaceEditorView != null);
		    // The inner editor gets this control as its owner, the shared text document provider
		    // and the global declaration context.
		    _interfaceEditorView.Initialize(this, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, UnresolvedDeclarationContext.GlobalContext);
		    _interfaceEditorView.Control.Dock = DockStyle.Fill;

		    // The inner editor fills the info bar panel. The panel header stays hidden until
		    // OnlineState is set with an application and an instance path.
		    _basePanel.ContentControl = _interfaceEditorView.Control;
		    _basePanel.HeaderVisible = false;
		    _basePanel.Dock = DockStyle.Fill;
		    // Clicking the header opens an editor view for the same object through the frame.
		    _basePanel.HeaderClick += OnBasePanelHeaderClick;
           
		    Controls.Add(_basePanel); 

		    // protection until online interface has been cleaned up
		    try
		    {
			    // Any exception from creation is swallowed and the field stays null.
			    _baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
		    }
		    catch
		    {
		    }
        }

		/// <summary>
		/// Editors are equal only when project handle, object GUID and online state all match. Two
		/// editors for the same object in different online states are therefore different.
		/// </summary>
		public override bool Equals(object obj)
		{
			GVLEditor other = obj as GVLEditor;
			return other != null
				&& _nProjectHandle == other._nProjectHandle
				&& _objectGuid == other._objectGuid
				&& _onlineState.Equals(other._onlineState)
				;
		}
		
		public override int GetHashCode()
		{
			// XOR of the same three values that Equals compares, so equal editors get equal hash
			// codes.
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode() ^ _onlineState.GetHashCode();
		}

		/// <summary>
		/// Only designer components are disposed here; base.Dispose disposes the child controls,
		/// including the info bar panel.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    ComponentResourceManager resources = new ComponentResourceManager(typeof (GVLEditor));
		    SuspendLayout();
		     resources.ApplyResources(this, "$this");
		    Name = "GVLEditor";
		    ResumeLayout(false);
        }
		#endregion
		
		#region IEditor Members
	
		/// <summary>
		/// Always returns an object for read access.
		/// Uses the <see cref="_metaObject"/> if forced to retain a reference by <see cref="GetObjectToModify"/>, or else
		/// gets an object reference from the <see cref="IObjectManager"/>.
		/// </summary>
		/// <returns><see cref="IMetaObject"/> for read access.</returns>
		public IMetaObject GetObjectToRead()
		{
			// Fetches lazily, then keeps returning the cached object, which may be a modifiable
			// one acquired earlier by GetObjectToModify.
			if(_metaObject == null)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			return _metaObject;
		}

		/// <summary>
		/// Releases the previously acquired <see cref="IMetaObject"/> (_metaObject == null) and reloads the
		/// embedded declaration editor.
		/// </summary>
		public void Reload()
		{
			// Dropping the cache makes the next GetObjectToRead or GetObjectToModify fetch again
			// from the object manager.
			_metaObject = null;
			Debug.Assert(_interfaceEditorView != null);
			_interfaceEditorView.Reload();
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			
			// Clearing the cache keeps an object belonging to the previous target from being
			// returned for the new one.
			_metaObject = null;
			Debug.Assert(_interfaceEditorView != null);
			_interfaceEditorView.SetObject(nProjectHandle, objectGuid);
		}
		
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		// save both GVLEditor and its aggregated tabular view
		public void Save(bool bCommit)
		{
			Debug.Assert(_interfaceEditorView != null);
			// The inner editor saves first, then this editor's own cached object.
			_interfaceEditorView.Save(bCommit);
			
			// save the GVLEditor itself
			if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{
				// Only a modifiable object is passed back. A read-only cached object stays cached,
				// and after a handback the next access fetches again.
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
				_metaObject = null;
			}
		}
		
		/// <summary>
		/// Always acquires an object for modification.
		/// The <see cref="_metaObject"/> (already aquired) or acquires one.
		/// </summary>
		/// <returns><see cref="IMetaObject"/>, if there is an object that can be modified. Has to be passed back
		/// to <see cref="IObjectManager.SetObject(IMetaObject, bool, object)"/>.</returns>
		public IMetaObject GetObjectToModify()
		{
			try
			{	
				// The checks run against the cached object when there is one. Otherwise they run
				// against a freshly read object, which is not cached.
				IMetaObject metaObject = _metaObject != null ? _metaObject : SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
				
				// For generated objects each protector may veto. The first one that sets
				// e.Exception ends the method with null, and the remaining protectors are not
				// asked.
				if (metaObject.Object is IGenerateableObject)
				{
					MetaObjectCancelEventArgs e = new MetaObjectCancelEventArgs(metaObject);
					foreach (IGeneratedObjectProtector protector in s_protectors.Protectors)
					{
						protector.CheckPermissionToModify(this, e);
						if (e.Exception != null)
							return null;
					}
				}
			    IFileLink link = metaObject.GetProperty(GUID_FILELINK) as IFileLink;
			    // A link counts only with a non-empty file name. A static linkage then refuses
			    // modification by returning null.
			    if (link != null && link.FileName != null && link.FileName != string.Empty)
			    {
			        if (link.Linkage == LinkType.Static)
			            return null;
			    }
				// A cached object that is already modifiable is reused. Otherwise a modifiable
				// object is acquired and replaces any read-only one in the cache. Example: cached
				// read-only object, not generated, no link, so IsObjectToModify is false and a new
				// modifiable object is acquired and cached.
				if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
                    return _metaObject;

                _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                return _metaObject;
			}
			catch
			{
				// Any exception, such as a failed read or acquisition, gives the same null result
				// as a refusal.
				return null;
			}
		}
		#endregion	// IEditor Members	
		
		#region IEditorView Members

		/// <summary>
		/// Selection, marking and position comparison pass positions to the inner editor unchanged.
		/// </summary>
		public void Select(long nPosition, int nLength)
		{
			Debug.Assert(_interfaceEditorView != null);
			_interfaceEditorView.Select(nPosition, nLength);
		}

		public void UnmarkAll(object tag)
		{
			Debug.Assert(_interfaceEditorView != null);
			_interfaceEditorView.UnmarkAll(tag);
		}

		public IEditor Editor
		{
			get { return this; }
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
			Debug.Assert(_interfaceEditorView != null);
			_interfaceEditorView.Mark(nPosition, nLength, tag);
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			Debug.Assert(_interfaceEditorView != null);
			_interfaceEditorView.GetSelection(out nPosition, out nLength);
		}
		#endregion	// IEditorView Members	
		
		#region IView Members
		
		/// <summary>
		/// Both command availability and command execution are decided by the inner editor.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			Debug.Assert(_interfaceEditorView != null);
			return _interfaceEditorView.CanExecuteStandardCommand(commandGuid);
		}

	    public Control Control
		{
			get { return this; }
		}

		public Control[] Panes
		{
			get 
			{
				// The only pane is the inner editor's control, not this wrapper.
				Control[] panes = new Control[1];
                panes[0] = _interfaceEditorView.Control;
                return panes;
			}
		}

		/// <summary>
		/// The large icon is the same image as the small icon.
		/// </summary>
		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Caption
		{
			get 
			{
				// Read from the object stub on every access, so a renamed object shows its new
				// name.
				return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
		}
		
		public string Description
		{
			get
			{
				// Full object name on the first line and the online state text on the second.
				return string.Format("{0}\r\n{1}", SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid), StringHelper.GetOnlineStateString(_onlineState.OnlineApplication, _onlineState.InstancePath));
			}
		}
		
		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Document; } 
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			Debug.Assert(_interfaceEditorView != null);
			_interfaceEditorView.ExecuteStandardCommand(commandGuid);
		}

		public Icon SmallIcon
		{
			// Loaded through the resource manager on every access; the factory uses the same
			// resource.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.GVLEditor.Resources.GVLSmall.ico"); }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Document; } 
		}
		#endregion	// IView Members
	
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			Debug.Assert(_interfaceEditorView != null);
			return _interfaceEditorView.ComparePositions(nPosition1, nPosition2);
		}

		public static Guid TypeGuid
		{
			// Reads the GUID from the TypeGuidAttribute on this class.
			get {return ((TypeGuidAttribute)typeof(GVLEditor).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;}
		}

		// IHasOnlineMode implementation
		#region IHasOnlineMode Members
		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			if(uiServices == null)
				throw new ArgumentNullException("uiServices");

			// Editor returns this, so the handle and GUID are this editor's own.
			return uiServices.SelectOnlineState(Editor.ProjectHandle, Editor.ObjectGuid, out onlineState);
		}

		public OnlineState OnlineState
		{
			get { return _onlineState; }
			set 
			{
                // A state without an application or without an instance path is treated as
                // offline: the header is hidden and OnlineApplication is cleared before the value
                // is forwarded and stored. Example: an application GUID set but InstancePath null
                // is stored with Guid.Empty.
                if (value.OnlineApplication == Guid.Empty || value.InstancePath == null)
				{
                    _basePanel.HeaderVisible = false;
					value.OnlineApplication = Guid.Empty;
				}
				else
                {
                   _basePanel.HeaderText = value.InstancePath;
					_basePanel.HeaderVisible = true;
				}

				Debug.Assert(_interfaceEditorView != null);

				// The state is forwarded only when the inner editor supports online mode.
				if (_interfaceEditorView is IHasOnlineMode)
					((IHasOnlineMode)_interfaceEditorView).OnlineState = value;
				
				// Stored before the frame is asked to update the caption for this view.
				_onlineState = value;
				SystemInstances.Engine.Frame.UpdateCaption(this);
			}
		}
		#endregion//IHasOnlineMode Members

		/// <summary>
		/// Handles <see cref="_basePanel"/>'s <see cref="InfoBarControl.HeaderClick"/> event.
		/// Opens the editor view of the edited object.
		/// </summary>
		void OnBasePanelHeaderClick(object sender, EventArgs e)
		{
			// Asserts that the stub exists, then asks the frame to open a view for it, passing
			// Guid.Empty and null as the remaining arguments.
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
			Debug.Assert(mos != null);
			SystemInstances.Engine.Frame.OpenEditorView(mos, Guid.Empty, null);
		}

		#region IPrintable Members

		public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
		{
			// Returns null when the inner editor is not printable.
			IPrintable printable = _interfaceEditorView as IPrintable;
			if (printable == null)
				return null;

			return printable.CreatePrintPainter(nPosition, nLength);
		}

		#endregion

		#region IGenericInterfaceExtensionProvider Members

		public void RaiseEvent(string stEvent, System.Xml.XmlDocument eventData)
		{
			// Events go to the provider created in the constructor; without it the method throws.
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			else
				throw new NotImplementedException();			  
		}

		public void AttachToEvent(string stEvent, PELTELOR.ElreVia.Core.GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			else
				throw new NotImplementedException();			  
		}

		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			else
				throw new NotImplementedException();			  
		}

		public bool IsFunctionAvailable(string stFunction)
		{
            if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			// Only the exact, case-sensitive name "UndoableReplace" is reported as available; a
			// null name throws.
			switch (stFunction)
			{
               case "UndoableReplace":
					return true;
			}
			return false;
		}

		public System.Xml.XmlDocument CallFunction(string stFunction, System.Xml.XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			if (functionData == null)
				throw new ArgumentNullException("functionData");
						
			// The result document has an "Output" root. An unknown function name returns it empty.
			System.Xml.XmlDocument functionOutput = new System.Xml.XmlDocument();
			functionOutput.AppendChild(functionOutput.CreateElement("Output"));
			
			switch (stFunction)
			{
               case "UndoableReplace":
					{
						// Reads the nPosition, nLength and stReplacement children of the input
						// root. A missing child causes a NullReferenceException and a non-numeric
						// value a FormatException. Example: nPosition 12, nLength 3, stReplacement
						// "abc" gives Output text "true" when the replacement succeeded.
						long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
						int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
						string stReplacement = functionData.DocumentElement["stReplacement"].InnerText;
						functionOutput.DocumentElement.InnerText = System.Xml.XmlConvert.ToString(UndoableReplace(nPosition, nLength, stReplacement));
					}
					break;
			}
			return functionOutput;
		}

		#endregion	// IGenericInterfaceExtensionProvider Members

		#region IEditorBasedFindReplace Members

		public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
		{
			// Tries the inner editor's direct replace first. If that is missing or returns false,
			// it falls back to the inner editor's generic "UndoableReplace" function with an
			// "Input" document of the same shape CallFunction parses. Otherwise the result is
			// false.
			if(_interfaceEditorView != null)
			{
				if(_interfaceEditorView is IEditorBasedFindReplace)
				{
					if(((IEditorBasedFindReplace)_interfaceEditorView).UndoableReplace(nPosition, nLength, stReplacement))
						return true;
				}
				if(_interfaceEditorView is IGenericInterfaceExtensionProvider)
				{
					 if(((IGenericInterfaceExtensionProvider)_interfaceEditorView).IsFunctionAvailable("UndoableReplace"))
					{
						System.Xml.XmlDocument functionInput = new System.Xml.XmlDocument();
						functionInput.AppendChild(functionInput.CreateElement("Input"));
						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("nPosition"));
						functionInput.DocumentElement["nPosition"].InnerText = nPosition.ToString();
						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("nLength"));
						functionInput.DocumentElement["nLength"].InnerText = nLength.ToString();
						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("stReplacement"));
						functionInput.DocumentElement["stReplacement"].InnerText = stReplacement;

						System.Xml.XmlDocument functionOutput = ((IGenericInterfaceExtensionProvider)_interfaceEditorView).CallFunction("UndoableReplace", functionInput);
						if(functionOutput != null)
						{
							// The inner result text is parsed as a boolean; "true" or "True"
							// counts as success.
							if(bool.Parse(functionOutput.DocumentElement.InnerText))
								return true;
						}
					}
				}
			}
			return false;
		}
		#endregion

		#region INotifyOnVisibilityChanged Members

	    /// <summary>
	    /// Visibility changes reach the inner editor only when it implements
	    /// INotifyOnVisibilityChanged.
	    /// </summary>
	    public void OnVisibilityChanged(bool bVisible)
	    {
	        if (_interfaceEditorView is INotifyOnVisibilityChanged)
	        {
	            ((INotifyOnVisibilityChanged)_interfaceEditorView).OnVisibilityChanged(bVisible);
	        }
	    }

		/// <summary>
		/// Enabling notification is likewise forwarded only to an inner editor that supports it.
		/// </summary>
		public void EnableVisibilityChangeNotification()
		{
			if(this._interfaceEditorView is INotifyOnVisibilityChanged)
			{
				((INotifyOnVisibilityChanged)this._interfaceEditorView).EnableVisibilityChangeNotification();
			}
		}

		#endregion
	
		/// <summary>
		/// Caches <see cref="IGeneratedObjectProtector">IGeneratedObjectProtectors</see>
		/// from the plugin cache.
		/// </summary>
		static GeneratableObjectProtectors s_protectors = new GeneratableObjectProtectors();
	}
	

}
