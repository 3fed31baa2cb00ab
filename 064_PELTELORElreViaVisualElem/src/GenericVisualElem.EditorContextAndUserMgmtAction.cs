/*
 * Holds editor-side helpers for visual elements and for the user-management input action. A nested
 * editor context copies the project handle, object guid, style, hotkeys and target constraints
 * from the editor. GenericVisualElem keeps a description tree that is dropped when a member
 * changes. The user-management action is made by its factory, edited through a radio-button
 * control via Load and Save, and turned into ST code, XML and referenced visualization names, all
 * from one stored dialog type. Other types find the application that holds a visualization's data,
 * wrap code snippets, create named style colors and fonts, and map library display names to nested
 * namespaces across a project's library managers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;

namespace PELTELOR.ElreVia.VisualElem
{
	#region GenericVisualElem

    public partial class GenericVisualElem : GenericObject2, IVisualElem17, IVisualElem16,
		IVisualElem15, IVisualElem14, IVisualElem13, IVisualElem12, IVisualElem11,
		IVisualElem10, IVisualElem9, IVisualElem8, IVisualElem7, IVisualElem6, IVisualElem5, 
		IVisualElem4, IVisualElem3, IVisualElem2, IVisualElem,IGenericObject, IArchivable,
		ICloneable, IComparable, IVisualElemMemberProvider, IVisualElemSpecialPainting
    {
        #region EditorContext
        
		internal partial class EditorContext
		{
			/// <summary>
			/// Takes a copy of the editor's values at construction, so later changes in editorCtx
			/// reach this context only through SetHoteysInfo and SetTargetConstrains. The two
			/// hotkey casts throw InvalidCastException if the editor hands over objects of other
			/// types.
			/// </summary>
			internal EditorContext(IVisualElemEditiorContext editorCtx, GenericVisualElem elem) 
			{
				Debug.Assert(editorCtx != null, "editorCtx != null");
				Debug.Assert(elem != null, "elem != null");
				_nProjectHandle = editorCtx.ProjectHandle;
				_gdObject = editorCtx.ObjectGuid;
				_style = editorCtx.CurrentlyActiveStyle;
				_availableHotkeys = (IAvailableHotkeysProvider)editorCtx.AvailableHotkeysProvider;
				_hotkeysConfig = (IHotkeysConfiguration)editorCtx.HotkeysConfiguration;
				// Filtering the constraints needs the element's name, so it runs last, after the
				// plain fields are set.
				SetTargetConstrains(editorCtx.TargetConstraints, elem); 
			}

			/// <summary>
			/// Stays null until SetTargetConstrains receives a non-null array. Each entry keeps the
			/// position it had in the editor's array.
			/// </summary>
			public IVisualElemTargetConstraint[] TargetConstraints
			{
				get
				{
					return _targetConstraints;
				}
			}

			public int ProjectHandle
			{
				get
				{
					return _nProjectHandle;
				}
			}

			public Guid ObjectGuid
			{
				get
				{
					return _gdObject;
				}
			}
			
			public VisualStyles.IVisualizationStyle CurrentlyActiveStyle
			{
				get
				{
					return _style;
				}						
			}
			
			public IAvailableHotkeysProvider AvailableHotkeysProvider 
			{
				get
				{
					return _availableHotkeys;
				}
			}
			
			public IHotkeysConfiguration HotkeysConfiguration 
			{
				get
				{
					return _hotkeysConfig;
				}
			}


	        /// <summary>
	        /// Replaces both hotkey sources together and leaves every other value in the context as
	        /// it was.
	        /// </summary>
	        internal void SetHoteysInfo(IAvailableHotkeysProvider availableHotkeysProvider, IHotkeysConfiguration hotkeysConfiguration)
	        {
		        _availableHotkeys = availableHotkeysProvider;
		        _hotkeysConfig = hotkeysConfiguration;
	        }
				
           
			/// <summary>
			/// Builds the element's own copy of the editor's constraints. Entries flagged
			/// FlagTargetContraint are cloned and made active only if their '|' separated element
			/// list names this element or holds "all". Other entries are shared with the caller's
			/// array. A null array leaves the current constraints in place.
			/// </summary>
			internal void SetTargetConstrains(IVisualElemTargetConstraint[] targetConstraints, GenericVisualElem elem)
			{
				Debug.Assert(elem != null, "elem != null");
				if (targetConstraints != null)
				{
					_targetConstraints = new IVisualElemTargetConstraint[targetConstraints.Length];
					int nIndex = 0;
					bool bElementIsinFlagList = false;
					string[] sElementsInFlags;
					foreach (IVisualElemTargetConstraint visuTargetConstraint in targetConstraints)
					{
						// Only flag constraints are cloned, because their Active value is set per
						// element and the caller's object must keep its own state.
						if (visuTargetConstraint.Flag == VisualElemTargetContraintFlags.FlagTargetContraint)
                        {
                            //getElements, Flag set?
                            bElementIsinFlagList = false;
                            sElementsInFlags = visuTargetConstraint.ElementList.Split('|');
                            foreach (string sElement in sElementsInFlags)
                            {
                                // The element name must match exactly, while "all" matches in any
                                // letter case. For example, the list "Lamp|ALL" activates an
                                // element named "Button", but the list "Lamp|button" does not.
                                if (sElement.Equals(elem._stName) || sElement.ToLowerInvariant().Equals("all"))
                                {
                                    bElementIsinFlagList = true;
                                }
                            }
                            // The clone is taken before Active is set, so the caller's constraint
                            // object keeps its own Active value.
                            _targetConstraints[nIndex] = (IVisualElemTargetConstraint)((ICloneable)visuTargetConstraint).Clone();
					        _targetConstraints[nIndex].Active = bElementIsinFlagList;
						}
						else
						{
							// nIndex advances in step with the foreach, so a shared entry lands at
							// the same position it had in the source array.
							_targetConstraints[nIndex] = targetConstraints[nIndex];
						}
						nIndex++;
					}
					// Clears _sentinel. This is the same step InvalidateDescriptionTree takes to
					// mark the element's property tree as out of date after the constraints
					// change.
					elem._sentinel = null;
				}
			}
		}

		/// <summary>The editor context, for the complex inputs that build property nodes for this element.</summary>
		internal EditorContext _EditorContext
		{
			get { return _editorContext; }
		}

		/// <summary>The group element this element is nested in; a group sets itself on its nested elements.</summary>
		public IVisualElem NestedElementParent
		{
			get { return _veNestedElementParent; }
			set { _veNestedElementParent = value; }
		}

		/// <summary>The hotkeys the editor offers, as the editor context has them (null without one).</summary>
		internal IAvailableHotkeysProvider HotkeysProvider
		{
			get { return _editorContext.AvailableHotkeysProvider; }
		}
        #endregion

		/// <summary>
		/// The description tree with this element's member values. The plain one (no target type,
		/// no prefix) is kept until a member changes (InvalidateDescriptionTree) or UpdateVisualElem
		/// drops it; the others are built on every call.
		/// </summary>
		private ITypeNodeTree GetDescriptionTreeWithPrefixHelp(VisualTargetType targetType, string stPrefix)
		{
			// Without an original tree there is nothing to fill with member values, so both the
			// cached request and the uncached ones return null.
			if (OriginalDescriptionTree == null)
				return null;
			// A target type or a prefix produces a different tree, so such trees are built on each
			// call and never taken from or stored in the cache.
			if (targetType != VisualTargetType.NotSpecified || stPrefix != null)
				return OriginalDescriptionTree.GetTypeNodeTreeByInstance(_memberList, this, targetType, stPrefix);
			// The plain tree is built at most once, then reused until it is dropped. It is cast to
			// TypeNodeTree before it is stored.
			if (_cachedDescriptionTree == null)
				_cachedDescriptionTree = (TypeNodeTree)OriginalDescriptionTree.GetTypeNodeTreeByInstance(_memberList, this, targetType, null);
			return _cachedDescriptionTree;
		}

		/// <summary>A member value changed: the cached description tree and the property tree built from it no longer show it.</summary>
		internal void InvalidateDescriptionTree()
		{
			_cachedDescriptionTree = null;
			_sentinel = null;
		}
    }

    #endregion

    #region ApplicationConfigurationEvaluator
    /// <summary>
    /// Finds the application whose data a visualization uses. It looks first at the name held in
    /// the element's m_sApplication member, then at the project's object tree.
    /// </summary>
    [TypeGuid("{A5C89243-982C-48A0-A732-871B6E664B87}")]
    public sealed class ApplicationConfigurationEvaluator : IApplicationConfigurationEvaluator
    {
        /// <summary>
        /// Type guid passed to ComponentManager to create the object manager utilities used for
        /// both lookups below.
        /// </summary>
        static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

        /// <summary>
        /// Returns the value of the member m_sApplication (may be an empty string 
        /// but never null). There is no guarantee that the resulting string is a 
        /// valid name that identifies an application.
        /// </summary>
        public string GetDataContainingApplication(IVisualElem visuElem)
        {
            string stApplication = string.Empty;

            // Only a NameGuidObject value supplies a name. A missing member, a null value or a
            // value of any other type leaves the string empty.
            IVisualElemMember member = visuElem.GetVisualElemMember("m_sApplication");
            if (member != null && member.Value != null && member.Value is NameGuidObject)
            {
                stApplication = ((NameGuidObject)member.Value).Name;
            }
            // A NameGuidObject whose Name is null still yields the empty string, so callers only
            // need to test for empty.
            if (stApplication == null)
            {
                stApplication = string.Empty;
            }
            return stApplication;
        }

        /// <summary>
        /// Returns the meta object stub of the application which contains 
        /// the libraries used to find the variables and other data used by 
        /// the specified visualization. If this method returns null, it means
        /// that it was either not possible to find the application or that the
        /// visualization is independent of any application.
        /// </summary>
        public IMetaObjectStub GetDataContainingApplication(IMetaObject moVisu, IVisualElem visuElem)
        {
            IMetaObjectStub moApp = null;
            // The utilities are created anew on each call. The "as" cast gives null if the created
            // component lacks IObjectManagerUtilities3.
            IObjectManagerUtilities3 omu = ComponentManager.Singleton.CreateInstance(OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities3;
            // The string overload picks between the two lookups below, and an empty name counts as
            // no application configured.
            string stApplicationName = this.GetDataContainingApplication(visuElem);
            if (string.IsNullOrEmpty(stApplicationName))
            {
                // If no application was configured, use the owning object.
                moApp = omu.FindOwningObject(moVisu.ProjectHandle, moVisu.ObjectGuid, typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject));
            }
            else
            {
                // Ok, this one wins.
                List<Type> lstTypeProhibited = new List<Type>();
                lstTypeProhibited.Add(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject));
                lstTypeProhibited.Add(typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject));
                // With a configured name, the search looks for an application object of that name
                // and passes the device and application types as the prohibited list. The doc
                // comment above allows the result to be null.
                moApp = omu.FindObject(moVisu.ProjectHandle, typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject), stApplicationName, lstTypeProhibited);
            }
            return moApp;
        }
    }

    #endregion

	#region VisuUserMgmtInputActionControl

	/// <summary>
	/// Editor control where the user picks one of four user-management dialogs. TypeOf maps the
	/// checked radio button to and from VisuUserMgmtDialogType. ObjectGuid and ProjectHandle should
	/// be set before TypeOf is read, because the getter adds libraries to that object's project.
	/// </summary>
	public class VisuUserMgmtInputActionControl : System.Windows.Forms.UserControl, IInputActionControl
	{
		private System.Windows.Forms.RadioButton _rbLogin;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton _rbChangeUserPassword;
		private System.Windows.Forms.RadioButton _rbOpenUserConfiguration;
		private System.Windows.Forms.RadioButton _rbLogout;
		
		/// <summary>
		/// Identify the object whose project receives the libraries. They stay Guid.Empty and 0
		/// until the action's Load sets them.
		/// </summary>
		private System.Guid _gdObject;
		private int _nProjectHandle;

		public VisuUserMgmtInputActionControl()
		{
			InitializeComponent();
			// Login is the starting choice. All four buttons sit in groupBox1, so checking one
			// clears the others.
			_rbLogin.Checked = true;
			UpdateControlStates();
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisuUserMgmtInputActionControl));
			this._rbLogin = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._rbLogout = new System.Windows.Forms.RadioButton();
			this._rbChangeUserPassword = new System.Windows.Forms.RadioButton();
			this._rbOpenUserConfiguration = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _rbLogin
			// 
			resources.ApplyResources(this._rbLogin, "_rbLogin");
			this._rbLogin.Name = "_rbLogin";
			this._rbLogin.CheckedChanged += new System.EventHandler(this.__rbLogin_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._rbLogout);
			this.groupBox1.Controls.Add(this._rbLogin);
			this.groupBox1.Controls.Add(this._rbChangeUserPassword);
			this.groupBox1.Controls.Add(this._rbOpenUserConfiguration);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _rbLogout
			// 
			resources.ApplyResources(this._rbLogout, "_rbLogout");
			this._rbLogout.Name = "_rbLogout";
			this._rbLogout.CheckedChanged += new System.EventHandler(this._rbLogout_CheckedChanged);
			// 
			// _rbChangeUserPassword
			// 
			resources.ApplyResources(this._rbChangeUserPassword, "_rbChangeUserPassword");
			this._rbChangeUserPassword.Name = "_rbChangeUserPassword";
			this._rbChangeUserPassword.CheckedChanged += new System.EventHandler(this._rbChangeUserPassword_CheckedChanged);
			// 
			// _rbOpenUserConfiguration
			// 
			resources.ApplyResources(this._rbOpenUserConfiguration, "_rbOpenUserConfiguration");
			this._rbOpenUserConfiguration.Name = "_rbOpenUserConfiguration";
			this._rbOpenUserConfiguration.CheckedChanged += new System.EventHandler(this._rbOpenUserConfiguration_CheckedChanged);
			// 
			// VisuUserMgmtInputActionControl
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "VisuUserMgmtInputActionControl";
			resources.ApplyResources(this, "$this");
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#region public

		public VisuUserMgmtDialogType TypeOf
		{
			get
			{
				// Reading this property has side effects: under this compiler version flag the
				// dialogs library is added on every read, before any button is tested.
				if (CompilerVersions.GE_V35_4)
					InputUtilities.AddVisuDialogsLibrary(this._nProjectHandle, this._gdObject);
				// Login, password change and user configuration also add the user-management
				// library. Logout only gets the dialogs library added above.
				if (_rbLogin.Checked)
				{
					InputUtilities.AddVisuUserMgmtLibrary(_nProjectHandle, _gdObject);
					return VisuUserMgmtDialogType.Login;
				}
				if (_rbLogout.Checked)
					return VisuUserMgmtDialogType.Logout;
				if (_rbChangeUserPassword.Checked)
				{
					InputUtilities.AddVisuUserMgmtLibrary(_nProjectHandle, _gdObject);
					return VisuUserMgmtDialogType.ChangeUserPassword;
				}
				if (_rbOpenUserConfiguration.Checked)
				{
					InputUtilities.AddVisuUserMgmtLibrary(_nProjectHandle, _gdObject);
					return VisuUserMgmtDialogType.OpenUserConfiguration;
				}

				// With no button checked the result falls back to Login, and on this path no
				// user-management library is added.
				return VisuUserMgmtDialogType.Login;

			}
			set
			{
				// A value outside the four cases leaves the previously checked button in place.
				switch (value)
				{
					case VisuUserMgmtDialogType.Login :
						_rbLogin.Checked = true ;
						break;
					case VisuUserMgmtDialogType.Logout :
						_rbLogout.Checked = true ;
						break;
					case VisuUserMgmtDialogType.ChangeUserPassword :
						_rbChangeUserPassword.Checked = true ;
						break;
					case VisuUserMgmtDialogType.OpenUserConfiguration :
						_rbOpenUserConfiguration.Checked = true ;
						break;
				}
				UpdateControlStates();
			}
		}

		/// <summary>
		/// guid of the owning object of this control
		/// is used to find the library
		/// </summary>
		public System.Guid ObjectGuid
		{
			get
			{
				return _gdObject;
			}
			set
			{
				_gdObject = value;
			}
		}

		/// <summary>
		/// project handle of the opoject of this control
		/// is used to find the librarys available for this guid
		/// </summary>
		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
			set
			{
				_nProjectHandle = value;
			}
		}

		#endregion
		
		#region Private

		private void UpdateControlStates()
		{
		}

		#endregion

		#region EventHandlers
		
		private void __rbLogin_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _rbLogout_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _rbChangeUserPassword_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _rbOpenUserConfiguration_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		#endregion
				
		#region IInputActionControl Member

		/// <summary>
		/// Initializes the control with positional/dimensonal information
		/// </summary>
		/// <param name="nodeBounds">node size</param>
		/// <param name="viewBounds">visible part</param>
		public void InitializeBounds(System.Drawing.Rectangle nodeBounds, System.Drawing.Rectangle viewBounds) 
		{
			// The node and view bounds are not used. The control always sits at 20,30, measures
			// 246 by 231 and has a single border.
			Location = new Point(20, 30);
			Size = new Size(246, 231);
			BorderStyle = BorderStyle.FixedSingle; 
		}


		/// <summary>
		/// Sets the combined line and column position offsets
		/// </summary>
		/// <param name="lPositionOffset">position offsets to be set</param>
		/// <param name="control">only for internal tranfer of position offsets</param>
		public void SetPositionOffset(long lPositionOffset, System.Windows.Forms.Control control)
		{
			int nLine;
			int nColumn;
			ControlPositionHelper.SplitPosition(lPositionOffset, out nLine, out nColumn);
			// The call ends by giving the control input focus once the offset has been split.
			Focus();
		}

		/// <summary>
		/// Gets the combined line and column position offsets
		/// </summary>
		/// <param name="control">Only for internal tranfer of position offsets</param>
		/// <returns>set line and column position offsets</returns>
		public long GetPositionOffset(System.Windows.Forms.Control control)
		{
			int nLine = 0;
			int nColumn = 0;
			return ControlPositionHelper.CombinePosition(nLine, nColumn);
		}

		#endregion
	}
	#endregion

	#region VisuUserMgmtInputAction

	/// <summary>
	/// Encapsulates the definition of an input action, which realizes command pattern.
	/// </summary>
	[TypeGuid("{90722319-5366-4489-810A-357C35644546}")]
	[StorageVersion("3.5.2.0")]
	public class VisuUserMgmtInputAction : GenericObject2, IInputAction, IIntegratedVisuInputAction, IInputAction2, IInputAction3, IInputAction4, IInputActionReferencesVisualizations
	{
		#region Private Variables

		/// <summary>
		/// The only stored setting. It is copied on duplication and serialized under "Type". Load,
		/// Save, code generation, XML output and referenced names all derive from it.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("Type")]
		[StorageVersion("3.5.2.0")]
		private VisuUserMgmtDialogType _type;

		#endregion

		#region IInputAction Members

		/// <summary>
		/// Constructor.
		/// </summary>
		public VisuUserMgmtInputAction() : base()
		{
		}
		
		public override string ToString()
		{
			// The enum name, for example "Login", serves as display text.
			return _type.ToString();
		}

		/// <summary>
		/// Loads all relevant information of this instance into an IInputActionControl instance.
		/// </summary>
		/// <param name="control">IInputActionControl instance to be filled.</param>
		/// <param name="elem">The visual element to which this input action belongs.</param>
		/// <exception cref="ArgumentNullException">In case of null being passed for parameter control or elem.</exception>
		/// <exception cref="ArgumentException">In case of control not suporting IInputActionControl interface.</exception>
		public void Load(Control control, IVisualElem elem)
		{
			// Only elem is checked here. The control is checked by the four-argument Load.
			if (elem == null)
				throw new ArgumentNullException("elem", "Argument must not be null for a call to Load(Control, IVisualElem)");
			// The project handle comes from the engine's primary project, not from the element.
			Load(control, SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem);
		}

		/// <summary>
		/// Saves all relevant information from a IInputActionControl instance into the instance.
		/// </summary>
		/// <param name="control">IInputActionControl instance containing all relevant information.</param>
		/// <exception cref="ArgumentNullException">In case of null being passed for parameter control.</exception>
		/// <exception cref="ArgumentException">In case of control not suporting IInputActionControl interface.</exception>
		public void Save(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (!(control is VisuUserMgmtInputActionControl))
				throw new ArgumentException("control");
			VisuUserMgmtInputActionControl _control = (VisuUserMgmtInputActionControl)control;
			// Reading TypeOf can add libraries to the control's project, so saving also registers
			// the libraries the chosen dialog needs.
			_type = _control.TypeOf;
		}

		
		public string GenerateSTCode(IInputCodeGenerationData data)
		{
			// Fallback name of the client-data variable. It is replaced when the generation data
			// exposes its special variables.
			string stClientData = "pClientData";
			IInputCodeGenerationData2 data2 = data as IInputCodeGenerationData2 ;
			if(data2 != null)
				stClientData = data2.SpecialVariables.ClientDataVariable;
			
			ILibraryIdentifiers _ILibraryIdentifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
			// The library identifiers supply the name of the logout function used in the Logout
			// case.
			Debug.Assert( _ILibraryIdentifiers != null);

			StringBuilder sb = new StringBuilder(200);
			
			sb.Append("{implicit on}\r\n");
			if (CompilerVersions.GE_V35_4)
			{
				sb.AppendLine("{IF defined(variable:Visu__VisualManager__GVL__3.__VisuUserMgmt_Exist)}");
			}
			switch (_type)
			{
				case VisuUserMgmtDialogType.Login:
					sb.AppendFormat("VisuUserManagement.OpenLoginDialog({0});\r\n", stClientData);
					break;
				case VisuUserMgmtDialogType.Logout:
					// Logout calls a function named by the library identifiers rather than a fixed
					// VisuUserManagement method.
					sb.AppendFormat("{0}({1});\r\n", _ILibraryIdentifiers.Visu_FctLogoutUser, stClientData);
					break;
				case VisuUserMgmtDialogType.ChangeUserPassword:
					sb.AppendFormat("VisuUserManagement.OpenChangePasswordDialog({0});\r\n", stClientData);
					break;
				case VisuUserMgmtDialogType.OpenUserConfiguration:
					sb.AppendFormat("VisuUserManagement.OpenUserManagementDialog({0});\r\n", stClientData);
					break;
			} 
			if (CompilerVersions.GE_V35_4)
			{
				sb.AppendLine("{ELSE}");
				string stText = Strings.Warning_UserMgmtDeleted;
				// Doubled braces in the format string keep literal { and } in the output, so a
				// text T becomes {warning 'T' show_compile}.
				sb.AppendLine(String.Format("{{warning '{0}' show_compile}}", stText));
				sb.AppendLine("{END_IF}");
			}
			sb.Append("{implicit off}\r\n");
			return sb.ToString();
		}

		/// <summary>
		/// From compiler version 3.3 on, the name is returned unchanged. For earlier versions, a
		/// dotted name keeps only its last part unless it has exactly two parts. Examples:
		/// "App.Lib.Item" gives "Item", "Lib.Item" stays "Lib.Item", and "Item" stays "Item".
		/// </summary>
		private string GetNameWithoutAppSpec(string st)
		{
			if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 0))
				return st;

			string[] ast = st.Split(new char[] { '.' });
			if (ast.Length == 0)
				return string.Empty;
			if (ast.Length == 2)
				return st;
			return ast[ast.Length - 1];
		}
	
		#endregion
		
		#region IIntegratedVisuInputAction

		/// <summary>
		/// The action needs no element data, variables or online execution, so every member in this
		/// region does nothing or returns a fixed value.
		/// </summary>
		public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
		}

		public IIntegratedVisuInputActionAvailability Available
		{
			get
			{
				return IIntegratedVisuInputActionAvailability.Always;
			}
		}

		public string Message
		{
			get
			{
				return String.Empty;
			}
		}

		public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
			return null;
		}

		public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
		{
			return false;
		}

		public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
		{
		}

		#endregion

		#region IInputAction2 Members
		
		
		/// <summary>
		/// The owning object and project are set before TypeOf, so a later Save, which reads
		/// TypeOf, adds libraries to the right project.
		/// </summary>
		public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (!(control is VisuUserMgmtInputActionControl))
				throw new ArgumentException("control");
			VisuUserMgmtInputActionControl _control = (VisuUserMgmtInputActionControl)control;
			_control.ObjectGuid = gdOwningObject;
			_control.ProjectHandle = nProjectHandle;
			_control.TypeOf = _type;
		}

		public string LocalizedName
		{
			get
			{
				return Strings.VisuUserMgmt_Name;
			}
		}

		public bool RequiresElementInstance
		{
			get
			{
				return false;
			}
		}

		#endregion
		
		#region IInputAction3 Members

		public ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter)
		{
			// Writes the dialog type as a Type element, for example <Type>Logout</Type>, and
			// returns null for the collection.
			xmlwriter.WriteElementString("Type", _type.ToString());
			return null;
		}

		#endregion
		
		#region IInputAction4 Members

		public IEnumerable<IInputCodeSnippet> STSnippets
		{
			get
			{
				// No ST snippets are offered, so SetSnippetValue has nothing to accept.
				return new IInputCodeSnippet[0];
			}
		}

		public bool SetSnippetValue(string stSnippet, byte btTag)
		{
			// A null snippet throws. Any other value returns false, since no snippet is offered.
			if (stSnippet == null)
				throw new ArgumentNullException("stSnippet");
			return false;
		}

		#endregion

        #region IInputActionReferencesVisualizations Members

        public string[] ReferencedVisuNames
        {
            get
            {
                // Each dialog that opens a page names the visualization it uses. Logout and any
                // other value give an empty array.
                switch (_type)
                {
                    case VisuUserMgmtDialogType.Login:
                        return new string[1] { "VisuUserManagement.VUM_Login" };
                    case VisuUserMgmtDialogType.ChangeUserPassword:
                        return new string[1] { "VisuUserManagement.VUM_ChangePassword" };
                    case VisuUserMgmtDialogType.OpenUserConfiguration:
                        return new string[1] { "VisuUserManagement.VUM_UserManagement" };
                }
                return new string[0];
            }
        }

        #endregion
    }
	#endregion
	
	#region VisuUserMgmtInputActionFactory

	[TypeGuid("{EC0C0850-AB5B-4C6A-AB3F-23F58576051D}")]
	public class VisuUserMgmtInputActionFactory : IInputActionFactory2, IInputActionFactory, IActionFactoryAdditional
	{
		/// <summary>
		/// Stays Guid.Empty until SetObjectGuid is called. Only the three-argument IsAvailable
		/// reads it.
		/// </summary>
		private Guid _objGuid = Guid.Empty;

		#region IInputActionFactory Members

		public bool IsAvailable(IVisualElem elem, string stEvent)
		{
			// This overload decides from the element's type name and owning object, passing false
			// as the last argument.
			return Utilities.VisuUsermanagementExists(elem.TypeName, elem.OwningObjectGuid, false);
		}

		public Icon LargeIcon
		{
			get
			{
				// The same icon is returned for both sizes.
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return Strings.VisuUserMgmt_Description;
			}
		}

		public string Name
		{
			get
			{
				return Strings.VisuUserMgmt_Name;
			}
		}

		public Control CreateControl()
		{
			return new VisuUserMgmtInputActionControl();
		}

		public IInputAction CreateInputAction()
		{
			return new VisuUserMgmtInputAction();
		}

		#endregion

		#region IInputActionFactory2 Members

		public Icon SmallIcon
		{
			get
			{
				// The engine's resource manager loads the icon from an embedded resource on each
				// read.
				return (SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ExecuteSmall.ico"));
			}
		}

		public string Category
		{
			get
			{
				return String.Empty;
			}
		}
		
		public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)
		{
			// This overload ignores elem, condition and stEvent. It checks the object set by
			// SetObjectGuid, with an empty type name and true.
			return Utilities.VisuUsermanagementExists(String.Empty, _objGuid , true);
		}

		#endregion

		#region IActionFactoryAdditional Members

		public Type GetActionType()
		{
			// Lets callers get the action type without creating an action.
			return typeof(VisuUserMgmtInputAction);
		}

		public void SetObjectGuid(Guid objGuid)
		{
			_objGuid = objGuid;
		}

		#endregion


	}
	#endregion
    
    #region InputCodeSnippet

    /// <summary>
    /// Immutable holder of a code snippet, its tag and whether it is a statement. The code must not
    /// be null, while the tag and the flag may take any value.
    /// </summary>
    public class InputCodeSnippet : IInputCodeSnippet
    {
        private string _stCode;
        private byte _btTag;
        private bool _bStatement;
        
        public InputCodeSnippet(string stCode, byte btTag, bool bIsStatement)
        {
            if (stCode == null)
                throw new ArgumentNullException("stCode");

            _stCode = stCode;
            _bStatement = bIsStatement;
            _btTag = btTag;
        }
        
        public string Code
        {
            get
            {
                return _stCode;
            }
        }

        public byte Tag
        {
            get
            {
                return _btTag;
            }
        }

        public bool IsStatement
        {
            get
            {
                return _bStatement;
            }
        }
    }
    #endregion
    
    #region NamedStyleElementFactory

    /// <summary>
    /// Creates a new named color or font on each call, passing the given values straight to the
    /// constructor.
    /// </summary>
    [TypeGuid("{5301F5EF-C052-42E0-B633-19A8F5B09064}")]
    internal sealed class NamedStyleElementFactory : INamedStyleElementFactory
    {
        public INamedStyleColor CreateColorInstance(Color c, string stCanonicalName)
        {
            return new NamedStyleColor(c, stCanonicalName);
        }

        public INamedStyleFont CreateFontInstance(string stStyleEntryName, string stFontName, int iFontSize, FontStyle fontStyle, object color)
        {
            return new NamedStyleFont(stStyleEntryName, stFontName, iFontSize, fontStyle, color);
        }
    }

    #endregion
   
    #region NamespacesCache

    /// <summary>
    /// The IEC namespace is used to access objects in libraries. Each library has
    /// its own namespace, and all items within a library are identified by the
    /// library's namespace and the item's name. The namespace is some kind of
    /// internal property of the library, because unless the project is using the
    /// library and has added it to the list of libraries, the namespace is
    /// invisible to the programmer on the ST level.
    ///
    /// This class maps from library name to namespace.
    /// </summary>
    public class NamespacesCache
    {
        /// <summary>
        /// Builds a new table on every call, and nothing is kept between calls. Keys are library
        /// display names compared without regard to case, and values are dotted namespaces. It
        /// throws when there is no primary project and includes managers at project level or
        /// directly under the given application.
        /// </summary>
        public static Dictionary<string, string> GetNamespacesTable(Guid application)
        {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            if (project == null)
                throw new InvalidOperationException("FillNamespaceTable only allowed when there is a primary project");
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each manager's hierarchy is walked from its top nodes. A name already added from an
            // earlier manager is not overwritten by a later one.
            foreach (LibManObject.ILibManObject6 lm in GetLibraryManagers(project.Handle, application))
            {
                AddLibrariesRecursive(lm, lm.GetLibraryHierarchy(), result);
            }
            return result;
        }

        /// <summary>
        /// Adds every node on one level before visiting any child level, so for a duplicate display
        /// name the node met first keeps its namespace. Nodes with a RecursionNode or without a
        /// managed library add no entry, but their children are still visited.
        /// </summary>
        private static void AddLibrariesRecursive(LibManObject.ILibManObject6 lmo, IEnumerable<LibManObject.ILibManNode> libs, Dictionary<string, string> result)
        {
            Debug.Assert(lmo != null, "lmo != null");
            Debug.Assert(libs != null , "lib != null");
            Debug.Assert(result != null, "result != null");
            foreach (LibManObject.ILibManNode node in libs)
            {
                // ContainsKey uses the dictionary's case-insensitive comparer, so "Lib" and "LIB"
                // count as one name.
                if (node.RecursionNode == null && node.ManagedLibrary != null && !result.ContainsKey(node.ManagedLibrary.DisplayName))
                {
                    result.Add(node.ManagedLibrary.DisplayName, GetNamespaceFromNode(lmo, node));
                }
            }
            foreach (LibManObject.ILibManNode node in libs)
            {
                AddLibrariesRecursive(lmo, node.ChildNodes, result);
            }
        }

        /// <summary>
        /// Builds the full namespace by walking from the node up through its parents, collecting
        /// each item's namespace from the manager. For example, a node with namespace "c" under "b"
        /// under a top node "a" gives "a.b.c".
        /// </summary>
        private static string GetNamespaceFromNode(LibManObject.ILibManObject6 lmo, LibManObject.ILibManNode lib)
        {
            Debug.Assert(lmo != null, "lmo != null");
            Debug.Assert(lib != null, "");
            List<string> namesTmp = new List<string>();
            while (lib != null)
            {
                LibManObject.ILibManItem lmi = lmo.Find(lib.Id);
                Debug.Assert(lmi != null, "lmi != null");
                namesTmp.Add(lmi.Namespace);
                lib = lib.ParentNode;
            }
            // The list was filled from the node upward, so reversing it puts the topmost parent
            // first.
            namesTmp.Reverse();
            return string.Join(".", namesTmp.ToArray());
        }

        /// <summary>
        /// Collects the project's library managers that sit at project level (empty parent guid) or
        /// directly under the given application.
        /// </summary>
        private static IEnumerable<LibManObject.ILibManObject6> GetLibraryManagers(int projectHandle, Guid application)
        {
            Debug.Assert(projectHandle >= 0, "projectHandle >= 0");
            List<LibManObject.ILibManObject6> result = new List<LibManObject.ILibManObject6>();
            foreach (Guid objectId in SystemInstances.ObjectMgr.GetAllObjects(projectHandle))
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectId);
                Debug.Assert(mos != null, "mos != null");
                // The stub's type is tested first, so only library-manager objects are opened for
                // reading.
                if (typeof(LibManObject.ILibManObject).IsAssignableFrom(mos.ObjectType))
                {
                    if (mos.ParentObjectGuid == Guid.Empty || mos.ParentObjectGuid == application)
                    {
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, objectId);
                        Debug.Assert(mo != null, "mo != null");
                        LibManObject.ILibManObject6 lm = mo.Object as LibManObject.ILibManObject6;

                        if (lm == null)
                        {
                            // Any matching manager without ILibManObject6 stops the whole table
                            // build with this exception.
                            throw new InvalidOperationException("Interface ILibManObject6 not implemented. Please use older compilerversion");
                        }
                        result.Add(lm);
                    }
                }
            }
            return result;
        }

    }

    #endregion
}
