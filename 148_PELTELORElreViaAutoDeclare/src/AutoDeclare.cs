/*
 * Holds the values of one variable declaration (name, type, initial value, address, comment, flags
 * and scope) while the auto declare dialog edits it, and writes that declaration into a project
 * object. The private Initialize fills these values from parser information about an unknown
 * identifier, from an identifier that is already declared, or with blank defaults. It then builds
 * the list of objects that can hold the declaration and picks one of them. Changing Scope or
 * Persistent rebuilds that list. Apply checks every item against the selected object's embedded
 * variable declaration object, writes or moves the declaration, and opens the changed object in
 * its default editor. The static helpers walk the parent chain of metaobject stubs in the primary
 * project.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.AutoDeclare
{
    #region class AutoDeclare

    [TypeGuid("{3974FBFC-65D3-4183-9827-3F1CBDDA5FA2}")]
    public class AutoDeclare : IAutoDeclare3
    {
        #region Constructors

        /// <summary>
        /// Leaves _invokedBy and both info fields null. One of the Initialize overloads has to run
        /// before the list helpers are used, because UpdateObjectList reads _invokedBy for the
        /// Global scope and for the fallback in the local scopes.
        /// </summary>
        public AutoDeclare()
        {
        }

        /// <summary>
        /// Declares an identifier that the parser reported as unknown. A non-null stPreselectedType
        /// takes the place of the type derived from declarationInfo.
        /// </summary>
        public AutoDeclare(IMetaObjectStub invokedBy, IDeclarationInfo declarationInfo, string stPreselectedType)
        {
            Initialize(invokedBy, declarationInfo, stPreselectedType);
        }

        /// <summary>
        /// Edits an identifier that is already declared. identifierInfoObjectGuid names the object
        /// that holds the existing declaration; Apply replaces the declaration there or moves it to
        /// another object.
        /// </summary>
        public AutoDeclare(IMetaObjectStub invokedBy, IIdentifierInfo identifierInfo, Guid identifierInfoObjectGuid)
        {
            Initialize(invokedBy, identifierInfo, identifierInfoObjectGuid);
        }

        /// <summary>
        /// Starts a blank declaration. Because both info fields are null, Initialize(null) takes
        /// its last branch: Local scope, empty strings and false flags.
        /// </summary>
        public AutoDeclare(IMetaObjectStub invokedBy)
        {
            if (invokedBy == null)
                throw new ArgumentNullException("invokedBy");
            _invokedBy = invokedBy;
            Initialize(null);
        }
        
        /// <summary>
        /// Both arguments are stored before the private Initialize runs, because that method picks
        /// its branch from _declarationInfo.
        /// </summary>
        public void Initialize(IMetaObjectStub invokedBy, IDeclarationInfo declarationInfo, string stPreselectedType)
        {
            if (invokedBy == null)
                throw new ArgumentNullException("invokedBy");
            if (declarationInfo == null)
                throw new ArgumentNullException("declarationInfo");

            _invokedBy = invokedBy;
            _declarationInfo = declarationInfo;
            Initialize(stPreselectedType);
        }

        /// <summary>
        /// Stores the identifier and the GUID of the object that holds it. Passing null as the
        /// preselected type means the type is taken from identifierInfo.
        /// </summary>
        public void Initialize(IMetaObjectStub invokedBy, IIdentifierInfo identifierInfo, Guid identifierInfoObjectGuid)
        {
            if (invokedBy == null)
                throw new ArgumentNullException("invokedBy");
            if (identifierInfo == null)
                throw new ArgumentNullException("identifierInfo");

            _invokedBy = invokedBy;
            _identifierInfo = identifierInfo;
            _identifierInfoObjectGuid = identifierInfoObjectGuid;
            Initialize(null);
        }

        #endregion

        #region IAutoDeclare Members

        public IMetaObjectStub InvokedBy
        {
            get { return _invokedBy; }
        }

        /// <summary>
        /// The setter rebuilds the candidate list and then re-picks the selection. Local-like
        /// scopes list the enclosing object and its POU, while Global lists GVLs, so a selection
        /// can become invalid when the scope changes.
        /// </summary>
        public VarDeclarationScope Scope
        {
            get { return _scope; }
            set
            {
                _scope = value;
                UpdateObjectList();
                UpdateSelectedObject();
            } // set
        } // get


        /// <summary>
        /// This and the other SetX methods forward to their property, so the same null check
        /// applies to them.
        /// </summary>
        public void SetName(string stName)
        {
            Name = stName;
        }

        public string Name
        {
            get { return _stName; }
            set
            {
                // Null is rejected here. The field starts as string.Empty, and Initialize turns a
                // null source name into an empty string before it assigns Name.
                if (value == null)
                    throw new ArgumentNullException();
                _stName = value;
            } // set
        } // get

        public void SetType(string stType)
        {
            Type = stType;
        }

        public string Type
        {
            get { return _stType; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                _stType = value;
            } // set
        } // get

        /// <summary>
        /// Candidate objects that can receive the declaration. UpdateObjectList clears and refills
        /// this list, and ObjectList hands out a new array built from it.
        /// </summary>
        private List<ExistingAutoDeclareObject> _objectList = new List<ExistingAutoDeclareObject>();

        public IAutoDeclareObject[] ObjectList
        {
            get { return _objectList.ToArray(); }
        }

        public IAutoDeclareObject SelectedObject
        {
            get { return _selectedObject; }
            // A value that is not an ExistingAutoDeclareObject is stored as null because of the
            // "as" cast. GetObjectError then reports that no object is selected.
            set { _selectedObject = value as ExistingAutoDeclareObject; }
        }

        #region String: InitValue

        public void SetInitValue(string stInitValue)
        {
            InitValue = stInitValue;
        }

        public string InitValue
        {
            get { return _stInitValue; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                _stInitValue = value;
            } // set
        } // get

        #endregion

        #region String: Address

        public void SetAddress(string stAddress)
        {
            Address = stAddress;
        }

        public string Address
        {
            get { return _stAddress; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                _stAddress = value;
            } // set
        } // get

        #endregion

        #region Flags

        /// <summary>
        /// Persistent is assigned last because only its setter rebuilds the object list. Constant
        /// and Retain are plain fields.
        /// </summary>
        public void SetFlags(bool bPersistent, bool bRetain, bool bConstant)
        {
            _bConstant = bConstant;
            _bRetain = bRetain;
            Persistent = bPersistent;
        }

        public bool Constant
        {
            get { return _bConstant; }
            set { _bConstant = value; } // set
        }

        public bool Retain
        {
            get { return _bRetain; }
            set { _bRetain = value; } // set
        } // get

        /// <summary>
        /// In Global scope this flag decides which kind of GVL gets listed: persistent GVLs when it
        /// is true, and ordinary non-persistent GVLs when it is false. The list and the selection
        /// are therefore refreshed on every change.
        /// </summary>
        public bool Persistent
        {
            get { return _bPersistent; }
            set
            {
                _bPersistent = value;
                UpdateObjectList();
                UpdateSelectedObject();
            } // set
        } // get

        #endregion

        #region String: Comment

        public void SetComment(string stComment)
        {
            Comment = stComment;
        }

        public string Comment
        {
            get { return _stComment; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                _stComment = value;
            } // set
        } // get

        #endregion

        /// <summary>
        /// Validates all seven items in a fixed order, and ThrowIfFailed raises
        /// AutoDeclareException with the first error message it gets. Only after every check passes
        /// does Apply open objects for modification.
        /// </summary>
        public void Apply()
        {
            // Check the values (the user may have changed the values since the last check)
            ThrowIfFailed(GetItemError(AutoDeclareItems.Name));
            ThrowIfFailed(GetItemError(AutoDeclareItems.Type));
            ThrowIfFailed(GetItemError(AutoDeclareItems.InitValue));
            // The Object check fails when nothing is selected, so the SelectedObject dereferences
            // below always have a selection to work with.
            ThrowIfFailed(GetItemError(AutoDeclareItems.Object));
            ThrowIfFailed(GetItemError(AutoDeclareItems.Address));
            ThrowIfFailed(GetItemError(AutoDeclareItems.Comment));
            ThrowIfFailed(GetItemError(AutoDeclareItems.Flags));

            IMetaObject newObject = null;
            IMetaObject oldObject = null;
            try
            {
                // The declaration is built from the values of this instance as they are at the
                // moment Apply runs.
                VarDeclaration vardecl = new VarDeclaration(this);

                // For an existing identifier: if the selected object is the one that already holds
                // it, the declaration is replaced in place under the old name. Otherwise it is
                // declared in the selected object and removed from the original holder, which
                // moves it. oldObject receives the selected object and newObject the original
                // holder.
                if (_identifierInfo != null)
                {
                    if (SelectedObject.ObjectGuid == _identifierInfoObjectGuid)
                    {
                        IVarDeclObject2 vardeclobj = OpenVarDeclObject(SelectedObject.ObjectGuid, true, out oldObject) as IVarDeclObject2;
                        // If the object does not offer IVarDeclObject2, Apply returns without
                        // writing anything. The outer finally still passes the opened object back
                        // through SetObject.
                        if (vardeclobj != null)
                            vardeclobj.ReplaceDeclaration(_identifierInfo.Name, vardecl);
                        else
                            return;
                    } // if
                    else
                    {
                        IVarDeclObject2 vardeclobj = OpenVarDeclObject(SelectedObject.ObjectGuid, true, out oldObject) as IVarDeclObject2;
                        IVarDeclObject2 vardeclobj2 = OpenVarDeclObject(_identifierInfoObjectGuid, true, out newObject) as IVarDeclObject2;
                        // Both objects have to support IVarDeclObject2. If either one does not,
                        // nothing is declared or removed.
                        if (vardeclobj != null && vardeclobj2 != null)
                        {
                            vardeclobj.Declare(vardecl);
                            vardeclobj2.RemoveDeclaration(_identifierInfo.Name);                            
                        }
                        else
                            return;
                    } // else
                } // if
                else
                {
                    // A new identifier, or a blank declaration, is simply added to the selected
                    // object.
                    IVarDeclObject vardeclobj = OpenVarDeclObject(SelectedObject.ObjectGuid, true, out oldObject);
                    Debug.Assert(vardeclobj != null);
                    vardeclobj.Declare(vardecl);
                } // else

                // The stub of the object that was written to selects the default editor view
                // factory for its object type and embedded types, so that the object can be shown
                // to the user.
                IMetaObjectStub mosVarDecl = SystemInstances.ObjectMgr.GetMetaObjectStub(oldObject.ProjectHandle, oldObject.ObjectGuid);
                Debug.Assert(mosVarDecl != null);
                Type varDeclObjType = mosVarDecl.ObjectType;
                Type[] embObjTypes = mosVarDecl.EmbeddedObjectTypes;
                Guid vdeWindowFrame = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(varDeclObjType, embObjTypes);

                // show the object unpreselected online state to avoid
                // an active command bar for comment and unused items in the variable declaration.
                IEditorView editorInFrontBeforeShow = SystemInstances.Engine.Frame.EditorViewInFront;
                try
                {
                    // The preselected online state has a null instance path and an empty
                    // application GUID. Begin and End are paired by try/finally, so the
                    // preselection is ended even when OpenEditorView throws.
                    OnlineState unpreselected = default(OnlineState);
                    unpreselected.InstancePath = null;
                    unpreselected.OnlineApplication = Guid.Empty;
                    Common.OnlineUIServices.BeginPreselectOnlineState(unpreselected);
                    SystemInstances.Engine.Frame.OpenEditorView(mosVarDecl, vdeWindowFrame, null);
                }
                finally
                {
                    Common.OnlineUIServices.EndPreselectOnlineState();
                    // The editor that was in front before the new view opened is brought back to
                    // the front. Nothing is restored when no editor was in front.
                    if (editorInFrontBeforeShow != null)
                    {
                        SystemInstances.Engine.Frame.EditorViewInFront = editorInFrontBeforeShow;
                    }
                }
            } // try
            finally
            {
                // Runs on every exit path, including the early returns and exceptions. Each object
                // that was opened for modification is handed back through SetObject.
                if (oldObject != null)
                    SystemInstances.ObjectMgr.SetObject(oldObject, true, null);
                if (newObject != null)
                    SystemInstances.ObjectMgr.SetObject(newObject, true, null);
            } // finally
        } // Apply()

        /// <summary>
        /// Returns null when the selection is usable. It returns a resource message when nothing is
        /// selected, or when the selected object has no embedded IVarDeclObject. The object is
        /// opened for reading only.
        /// </summary>
        public string GetObjectError()
        {
            if (SelectedObject == null)
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoObjectSelected");

            IMetaObject metaObject;
            IVarDeclObject vdo = OpenVarDeclObject(SelectedObject.ObjectGuid, false, out metaObject);
            if (vdo == null)
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "IncompatibleObjectSelected");

            return null;
        } // GetObjectError()

        /// <summary>
        /// Each property item is checked by passing its enum name as the property name; for
        /// example, AutoDeclareItems.InitValue becomes "InitValue". The Object item is checked by
        /// GetObjectError, and any other value reports no error.
        /// </summary>
        public string GetItemError(AutoDeclareItems item)
        {
            switch (item)
            {
                case AutoDeclareItems.Name:
                case AutoDeclareItems.Type:
                case AutoDeclareItems.InitValue:
                case AutoDeclareItems.Address:
                case AutoDeclareItems.Flags:
                case AutoDeclareItems.Comment:       return Check(Enum.GetName(typeof(AutoDeclareItems), item));
                case AutoDeclareItems.Object:        return GetObjectError();
                default:                                            return null;
            } // switch
        } // GetItemError()

        /// <summary>
        /// Returns null, meaning no error, when there is no selection or the selection has no
        /// variable declaration object. Those cases are reported only through the Object item.
        /// Otherwise a fresh VarDeclaration is built from the current values and handed to the
        /// object's own check.
        /// </summary>
        private string Check(string stProperty)
        {
            if (SelectedObject != null)
            {
                IMetaObject metaObject;
                IVarDeclObject vdo = OpenVarDeclObject(SelectedObject.ObjectGuid, false, out metaObject);
                if (vdo != null)
                {
                    VarDeclaration vardecl = new VarDeclaration(this);
                    return vdo.CheckVarDeclaration(vardecl, stProperty);
                } // if
            } // if
            return null;
        } // Check(string)

        #endregion

        #region Static members

        /// <summary>
        /// Opens the object in the primary project for modification or for reading, and always sets
        /// metaObject. It returns the first embedded object that implements IVarDeclObject, or null
        /// if there is none or the embedded list is null.
        /// </summary>
        private static IVarDeclObject OpenVarDeclObject(Guid objectGuid, bool bToModify, out IMetaObject metaObject)
        {
            if (bToModify)
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(ProjectHandle, objectGuid);
            else
                metaObject = SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, objectGuid);
            Debug.Assert(metaObject != null);

            IObject obj = metaObject.Object;
            Debug.Assert(obj != null);

            IEmbeddedObject[] embeddedObjects = obj.EmbeddedObjects;
            if (embeddedObjects != null)
            {
                foreach (IEmbeddedObject eo in embeddedObjects)
                {
                    if (eo is IVarDeclObject)
                        return (IVarDeclObject)eo;
                } // foreach
            } // if

            return null;
        } // OpenVarDeclObject(Guid, bool, out IMetaObject)

        /// <summary>
        /// Actions and transitions count as holders whatever their embedded types are. Any other
        /// object counts only if one of its embedded types implements IVarDeclObject, matched by
        /// full interface name. An exception during the lookup yields false.
        /// </summary>
        private static bool CheckVarDeclObject(Guid objectGuid)
        {
            try
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, objectGuid);
                Debug.Assert(mos != null);

                if (typeof(IActionObject).IsAssignableFrom(mos.ObjectType) || 
                    typeof(ITransitionObject).IsAssignableFrom(mos.ObjectType)
                    )
                    return true;

                Type[] embeddedTypes = mos.EmbeddedObjectTypes;
                if (embeddedTypes != null)
                {
                    foreach (Type et in embeddedTypes)
                    {
                        if (ReflectionHelper.CheckImplementsInterface(et, typeof(IVarDeclObject).FullName))
                            return true;
                    } // foreach
                } // if
            } // try
            catch
            {
                return false;
            } // catch
            return false;
        } // CheckVarDeclObject()

        /// <summary>
        /// A null message means the check passed, so nothing is thrown.
        /// </summary>
        private static void ThrowIfFailed(string stMessage)
        {
            if (stMessage != null)
                throw new AutoDeclareException(stMessage);
        } // ThrowIfFailed(string)

        #endregion

        #region class AutoDeclare - private

        #region private members

        private IMetaObjectStub         _invokedBy;
        private IDeclarationInfo        _declarationInfo;
        private IIdentifierInfo         _identifierInfo;
        /// <summary>
        /// GUID of the object that holds the existing declaration named by _identifierInfo. Apply
        /// compares it with the selected object to choose between replacing and moving.
        /// </summary>
        private Guid                    _identifierInfoObjectGuid;
        private VarDeclarationScope     _scope;
        private string                  _stName         = string.Empty;
        private string                  _stType         = string.Empty;
        /// <summary>
        /// The field keeps its value even when the object is not in _objectList;
        /// UpdateSelectedObject replaces it in that case.
        /// </summary>
        private ExistingAutoDeclareObject        _selectedObject;

        #endregion

        #region class Defaults

        private string _stInitValue = string.Empty;
        private string _stAddress = string.Empty;
        private string _stComment = string.Empty;
        private bool _bConstant = false;
        private bool _bRetain = false;
        private bool _bPersistent = false;
        /// <summary>
        /// Both flags stay true unless the target settings found in Initialize turn them off. They
        /// drive the type mapping in Initialize and the answers of IsSupportedType.
        /// </summary>
        private bool _bLIntDataTypes = true;
        private bool _bLRealDataTypes = true;

        #endregion

        #region Initialize

        /// <summary>
        /// The target settings are read first, because the type mapping below depends on them. The
        /// Scope and Persistent setters rebuild the list several times along the way; the final two
        /// calls run once every field is set.
        /// </summary>
        private void Initialize(string stPreselectedType)
        {
            // find target settings to determine enabled datatypes (e.g. LINT and LREAL of ELREVIA V2 are only permitted for specific devices)
            ITargetSettings targetSettings = TargetSettings;
            if (targetSettings != null)
            {
                // Each key defaults to true when the device settings do not define it.
                _bLIntDataTypes = targetSettings.GetBoolValue("codegenerator\\lint-data-types", true);
                _bLRealDataTypes = targetSettings.GetBoolValue("codegenerator\\lreal-data-type", true);
            }


            if (_declarationInfo != null)
            {
                // Only the input, output and global flags get their own scope; every other flag
                // gives Local.
                switch (_declarationInfo.VarFlag)
                {
                case VarFlag.VAR_INPUT:
                    Scope = VarDeclarationScope.Input;
                    break;
                case VarFlag.VAR_OUTPUT:
                    Scope = VarDeclarationScope.Output;
                    break;
                case VarFlag.VAR_GLOBAL:
                    Scope = VarDeclarationScope.Global;
                    break;
                default:
                    Scope = VarDeclarationScope.Local;
                    break;
                }

                Name = _declarationInfo.Name != null ? _declarationInfo.Name : string.Empty;
                // A preselected type wins over the derived type. When 64-bit integer types are
                // disabled, LWORD, ULINT, LINT and LTIME fall back to DWORD, UDINT, DINT and TIME,
                // and LREAL falls back to REAL when LREAL is disabled. For example, a derived LINT
                // on a device without LINT support leaves Type holding the string of
                // TypeClass.BTL_DINT.
                if (stPreselectedType != null)
                    Type = stPreselectedType;
                else if (_declarationInfo.DerivedType != null)
                {
                    Type = _declarationInfo.DerivedType.ToString();
                    
                    if (!_bLIntDataTypes)
                    {
                        switch (_declarationInfo.DerivedType.Class)
                        {
                            case TypeClass.BTL_LWORD:
                                Type = TypeClass.BTL_DWORD.ToString();
                                break;
                            case TypeClass.BTL_ULINT:
                                Type = TypeClass.BTL_UDINT.ToString();
                                break;
                            case TypeClass.BTL_LINT:
                                Type = TypeClass.BTL_DINT.ToString();
                                break;
                            case TypeClass.BTL_LTIME:
                                Type = TypeClass.BTL_TIME.ToString();
                                break;
                        }
                    }

                    if (!_bLRealDataTypes)
                    {
                        if (_declarationInfo.DerivedType.Class == TypeClass.BTL_LREAL)
                            Type = TypeClass.BTL_REAL.ToString();
                    }
                }
                else
                    Type = string.Empty;
            } // if
            else if (_identifierInfo != null)
            {
                // The flags are tested in a fixed order and the first match wins. A variable that
                // is both global and constant therefore gets the Global scope. An identifier
                // without a variable gets Unknown, for which UpdateObjectList lists nothing.
                if (_identifierInfo.Variable != null)
                {
                    if (_identifierInfo.Variable.GetFlag(VarFlag.VAR_GLOBAL))
                        Scope = VarDeclarationScope.Global;
                    else if (_identifierInfo.Variable.GetFlag(VarFlag.VAR_CONFIG))
                        Scope = VarDeclarationScope.GlobalConfig;
                    else if (_identifierInfo.Variable.GetFlag(VarFlag.VAR_INPUT))
                        Scope = VarDeclarationScope.Input;
                    else if (_identifierInfo.Variable.GetFlag(VarFlag.VAR_OUTPUT))
                        Scope = VarDeclarationScope.Output;
                    else if (_identifierInfo.Variable.GetFlag(VarFlag.VAR_ACCESS))
                        Scope = VarDeclarationScope.GlobalAccess;
                    else if (_identifierInfo.Variable.GetFlag(VarFlag.VAR_IN_OUT))
                        Scope = VarDeclarationScope.InOut;
                    else
                        Scope = VarDeclarationScope.Local;
                } // if
                else
                    Scope = VarDeclarationScope.Unknown;

                Name = _identifierInfo.Name != null ? _identifierInfo.Name : string.Empty;
                if (stPreselectedType != null)
                    Type = stPreselectedType;
                else
                    Type = _identifierInfo.Type != null ? _identifierInfo.Type.ToString() : string.Empty;
                // Each remaining value is copied from the existing variable, and a missing
                // variable or a missing part becomes an empty string or false.
                Address = _identifierInfo.Variable != null && _identifierInfo.Variable.Address != null ? _identifierInfo.Variable.Address.ToString() : string.Empty;
                Comment = _identifierInfo.Comment != null ? _identifierInfo.Comment : string.Empty;
                Constant = _identifierInfo.Variable != null && _identifierInfo.Variable.GetFlag(VarFlag.VAR_CONSTANT);
                InitValue = _identifierInfo.Variable != null && _identifierInfo.Variable.Initial != null ? _identifierInfo.Variable.Initial.ToString() : string.Empty;
                Persistent = _identifierInfo.Variable != null && _identifierInfo.Variable.GetFlag(VarFlag.VAR_PERSISTENT);
                Retain = _identifierInfo.Variable != null && _identifierInfo.Variable.GetFlag(VarFlag.VAR_RETAIN);
            } // else if
            else
            {
                // Blank defaults for a declaration that has no source information.
                Scope = VarDeclarationScope.Local;
                Name = string.Empty;
                Type = string.Empty;
                Address = string.Empty;
                Comment = string.Empty;
                Constant = false;
                InitValue = string.Empty;
                Persistent = false;
                Retain = false;
            } // else

            // cut (optional) STRUCT markup
            if (InitValue.StartsWith("STRUCT(") && InitValue.EndsWith(")"))
                InitValue = InitValue.Substring(6, InitValue.Length - 6);
            
            // The STRUCT trimming just above keeps everything after the first six characters, so
            // "STRUCT(a:=1)" becomes "(a:=1)". Only after that is the list rebuilt and a selection
            // picked, now that every field is in place.
            UpdateObjectList();
            UpdateSelectedObject();
        }

        #endregion

        #region TargetSettings

        /// <summary>
        /// First walks up from InvokedBy to the nearest application, falling back to the active
        /// application of the primary project. It then walks up from that application to the
        /// nearest device and returns the target settings for that device's identification. It
        /// returns null as soon as any of these steps finds nothing.
        /// </summary>
        private ITargetSettings TargetSettings
        {
            get
            {
                // get device on the module path through parent objects of the object that invoked this command
                if (InvokedBy == null)
                    return null;
                IMetaObjectStub mosCurrent = InvokedBy;
                Guid applicationGuid = Guid.Empty;
                while (mosCurrent != null)
                {
                    if (typeof(IApplicationObject).IsAssignableFrom(mosCurrent.ObjectType))
                    {
                        applicationGuid = mosCurrent.ObjectGuid;
                        break;
                    }
                    else if (mosCurrent.ParentObjectGuid != Guid.Empty)
                        mosCurrent = SystemInstances.ObjectMgr.GetMetaObjectStub(mosCurrent.ProjectHandle, mosCurrent.ParentObjectGuid);
                    else
                        break;
                }
                if (applicationGuid == Guid.Empty)
                {
                    // fallback to active application
                    IProject activeProject = SystemInstances.Engine.Projects.PrimaryProject;
                    if (activeProject != null)
                        applicationGuid = activeProject.ActiveApplication;
                }
                Guid deviceObjectGuid = Guid.Empty;
                if (applicationGuid != Guid.Empty)
                {
                    // The application stub is looked up in the project of InvokedBy, not in the
                    // primary project.
                    mosCurrent = SystemInstances.ObjectMgr.GetMetaObjectStub(InvokedBy.ProjectHandle, applicationGuid);
                    while (mosCurrent != null)
                    {
                        if (typeof(IDeviceObject).IsAssignableFrom(mosCurrent.ObjectType))
                        {
                            deviceObjectGuid = mosCurrent.ObjectGuid;
                            break;
                        }
                        else if (mosCurrent.ParentObjectGuid != Guid.Empty)
                        {
                            mosCurrent = SystemInstances.ObjectMgr.GetMetaObjectStub(mosCurrent.ProjectHandle, mosCurrent.ParentObjectGuid);
                        }
                        else
                        {
                            break;
                        }
                    } // while
                }
                if (deviceObjectGuid != Guid.Empty)
                {
                    // device not null - get target settings
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(InvokedBy.ProjectHandle, deviceObjectGuid);
                    if (mo != null && mo.Object is IDeviceObject)
                    {
                        IDeviceObject device = mo.Object as IDeviceObject;
                        IDeviceIdentification deviceIdent = device.DeviceIdentification;
                        return SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceIdent);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Rejects LWORD, LINT, ULINT and LTIME when 64-bit integer types are disabled, and LREAL
        /// when LREAL is disabled. Every other operator is reported as supported.
        /// </summary>
        public bool IsSupportedType(Operator opDataType)
        {
            switch (opDataType)
            {
                case Operator.BTL_LWORD:
                case Operator.BTL_LINT:
                case Operator.BTL_ULINT:
                case Operator.BTL_LTIME:
                    if (!_bLIntDataTypes)
                        return false;
                    break;
                case Operator.BTL_LREAL:
                    if (!_bLRealDataTypes)
                        return false;
                    break;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Rebuilds the candidate list for the current scope. Unknown scope leaves it empty, and
        /// any scope value not handled here raises a debug failure.
        /// </summary>
        public void UpdateObjectList()
        {
            _objectList.Clear();
            switch (_scope)
            {
                case VarDeclarationScope.Local:
                case VarDeclarationScope.Input:
                case VarDeclarationScope.Output:
                case VarDeclarationScope.GlobalConfig:
                case VarDeclarationScope.InOut:
                case VarDeclarationScope.GlobalAccess:
                    {
                        // The starting object is the declaration holder if there is one, otherwise
                        // the identifier holder, otherwise the invoking object. If that object
                        // cannot hold declarations, the list stays empty.
                        ExistingAutoDeclareObject aado = null;
                        if (_declarationInfo != null)
                            aado = CreateAutoDeclareObject(_declarationInfo.ObjectGuid);
                        else if (_identifierInfo != null)
                            aado = CreateAutoDeclareObject(_identifierInfoObjectGuid);
                        else
                            aado = CreateAutoDeclareObject(_invokedBy.ObjectGuid);

                        if (aado == null)
                            break;

                        // add the object itself unless it is an action or a transition
                        IMetaObjectStub mosEnclosingObject = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, aado.ObjectGuid);
                        Debug.Assert(mosEnclosingObject != null);
                        // Actions and transitions pass CheckVarDeclObject, but they are never
                        // listed themselves; only their POU is. Methods and property accessors are
                        // listed themselves.
                        if (!typeof(IActionObject).IsAssignableFrom(mosEnclosingObject.ObjectType) &&
                            !typeof(ITransitionObject).IsAssignableFrom(mosEnclosingObject.ObjectType))
                        {
                            _objectList.Add(aado);
                        }

                        // if its an action or a method or a transition declare the POU
                        if ((typeof(IActionObject).IsAssignableFrom(mosEnclosingObject.ObjectType) ||
                            typeof(IPOUMethodObject).IsAssignableFrom(mosEnclosingObject.ObjectType) ||
                            typeof(IPropertyAccessorObject).IsAssignableFrom(mosEnclosingObject.ObjectType) ||
                            typeof(ITransitionObject).IsAssignableFrom(mosEnclosingObject.ObjectType)) &&
                            mosEnclosingObject.ParentObjectGuid != Guid.Empty)
                        {
                            mosEnclosingObject = SystemInstances.ObjectMgr.GetMetaObjectStub(mosEnclosingObject.ProjectHandle, mosEnclosingObject.ParentObjectGuid);
                            Debug.Assert(mosEnclosingObject != null);
                            if (typeof(IPOUObject).IsAssignableFrom(mosEnclosingObject.ObjectType))
                            {
                                aado = CreateAutoDeclareObject(mosEnclosingObject.ObjectGuid);
                                if (aado == null)
                                    break;
                                _objectList.Add(aado);
                                break;
                            }
                            else if (typeof(IPropertyObject).IsAssignableFrom(mosEnclosingObject.ObjectType) &&
                                mosEnclosingObject.ParentObjectGuid != Guid.Empty)
                            {
                                mosEnclosingObject = SystemInstances.ObjectMgr.GetMetaObjectStub(mosEnclosingObject.ProjectHandle, mosEnclosingObject.ParentObjectGuid);
                                Debug.Assert(mosEnclosingObject != null);
                                if (typeof(IPOUObject).IsAssignableFrom(mosEnclosingObject.ObjectType))
                                {
                                    aado = CreateAutoDeclareObject(mosEnclosingObject.ObjectGuid);
                                    if (aado == null)
                                        break;
                                    _objectList.Add(aado);
                                    break;
                                }
                            }
                        } // if

                        break;
                    } // case
                case VarDeclarationScope.Global:
                    {
                        // bAppInApp is true when the invoker's application sits directly under
                        // another application, which changes how GVLs from other applications are
                        // filtered below.
                        Guid appGuid = GetApplicationGuid(_invokedBy.ProjectHandle, _invokedBy.ObjectGuid);
                        bool bAppInApp = HasParentApp(_invokedBy.ProjectHandle, appGuid);

                        // Scans every object of the primary project. Each object is kept when its
                        // GVL kind matches the Persistent flag and it passes the application
                        // filter.
                        Guid[] allObjectGuids = SystemInstances.ObjectMgr.GetAllObjects(ProjectHandle);
                        Debug.Assert(allObjectGuids != null);

                        foreach (Guid objGuid in allObjectGuids)
                        {
                            IMetaObjectStub mosGVL = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, objGuid);

                            Debug.Assert(mosGVL != null);
                            bool bIsGVL = false;
                            if (_bPersistent)
                                bIsGVL = typeof(IPersistentGVLObject).IsAssignableFrom(mosGVL.ObjectType);
                            else
                                bIsGVL = typeof(IGVLObject).IsAssignableFrom(mosGVL.ObjectType) && !typeof(IPersistentGVLObject).IsAssignableFrom(mosGVL.ObjectType);
                            if (bIsGVL)
                            {
                                Guid gvlAppGuid = GetApplicationGuid(ProjectHandle, objGuid);

                                // For a top-level application, a GVL is kept when it belongs to
                                // the same application or to no application at all.
                                if (!bAppInApp)
                                {
                                    // ignore GVLs from neither own application nor library application
                                    if (gvlAppGuid != appGuid && gvlAppGuid != Guid.Empty)
                                        bIsGVL = false;
                                }
                                else
                                {
                                    // ignore GVLs from different applications (library application is always included)
                                    if (gvlAppGuid != Guid.Empty && appGuid != Guid.Empty)
                                    {
                                        string stAppName = SystemInstances.ObjectMgr.GetDottedFullName(_invokedBy.ProjectHandle, appGuid);
                                        string stGvlAppName = SystemInstances.ObjectMgr.GetDottedFullName(ProjectHandle, gvlAppGuid);
                                        if (stAppName != stGvlAppName && !stAppName.StartsWith(stGvlAppName + "."))
                                            bIsGVL = false;
                                    } // if
                                } // else

                                if (bIsGVL)
                                {
                                    ExistingAutoDeclareObject aado = CreateAutoDeclareObject(mosGVL.ObjectGuid);
                                    if (aado != null)
                                    {
                                        // Chooses an insertion index, where -1 means append. A GVL
                                        // without an application goes before the first top-level
                                        // entry with a case-insensitively greater name. A GVL
                                        // inside an application goes before the first top-level
                                        // entry, or before the first entry with a shorter name
                                        // path, or before the first entry with the same path
                                        // length and a greater name.
                                        int iIndex = -1;
                                        foreach (ExistingAutoDeclareObject exObj in _objectList)
                                        {
                                            IMetaObjectStub mosGVLL = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, exObj.ObjectGuid);
                                            if (gvlAppGuid == Guid.Empty)
                                            {
                                                if (mosGVLL.ParentObjectGuid == Guid.Empty)
                                                {
                                                    if (String.Compare(aado.Name, exObj.Name, true) < 0)
                                                    {
                                                        iIndex = _objectList.IndexOf(exObj);
                                                        break;
                                                    }
                                                } // if
                                            } // if
                                            else
                                            {
                                                if (mosGVLL.ParentObjectGuid == Guid.Empty)
                                                {
                                                    iIndex = _objectList.IndexOf(exObj);
                                                    break;
                                                } // if
                                                string[] gvlAppPath = SystemInstances.ObjectMgr.GetObjectNamePath(ProjectHandle, objGuid);
                                                string[] exAppPath = SystemInstances.ObjectMgr.GetObjectNamePath(ProjectHandle, exObj.ObjectGuid);

                                                if (gvlAppPath.Length > exAppPath.Length)
                                                {
                                                    iIndex = _objectList.IndexOf(exObj);
                                                    break;
                                                } // if
                                                else if ((gvlAppPath.Length == exAppPath.Length) &&
                                                    String.Compare(mosGVL.Name, mosGVLL.Name, true) < 0)
                                                {
                                                    iIndex = _objectList.IndexOf(exObj);
                                                    break;
                                                }
                                            } // else
                                        } // foreach
                                        if (iIndex == -1)
                                            _objectList.Add(aado);
                                        else
                                            _objectList.Insert(iIndex, aado);
                                    } // if
                                } // if
                            } // if
                        } // foreach

                        break;
                    } // case
                case VarDeclarationScope.Unknown:
                    break;
                default:
                    Debug.Fail("Unknown scope.");
                    break;
            } // switch
        } // UpdateObjectList()

        /// <summary>
        /// Checks the object itself and its ancestors, but only while the object checked still has
        /// a parent, so an application at the root is never returned. It returns Guid.Empty when no
        /// application is found.
        /// </summary>
        private static Guid GetApplicationGuid(int nProjectHandle, Guid objGuid)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objGuid);
            while (mos.ParentObjectGuid != Guid.Empty)
            {
                if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                    return mos.ObjectGuid;
                mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
            } // while
            return Guid.Empty;
        } // GetApplicationGuid(int, Guid)

        /// <summary>
        /// True only when the direct parent of the object is an application. An empty GUID gives
        /// false.
        /// </summary>
        private static bool HasParentApp(int nProjectHandle, Guid objGuid)
        {
            if (objGuid == Guid.Empty)
                return false;
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objGuid);
            if (mos.ParentObjectGuid != Guid.Empty)
            {
                mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
                if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                    return true;
            } // if
            return false;
        } // HasParentApp(int, Guid)

        /// <summary>
        /// When nothing is selected yet, the holder object of the declaration or identifier is
        /// taken. If List.Contains does not find the selection, the first list entry replaces it.
        /// With an empty list the selection stays as it is, which may be null.
        /// </summary>
        public void UpdateSelectedObject()
        {
            if (_selectedObject == null)
            {
                if (_declarationInfo != null)
                    _selectedObject = CreateAutoDeclareObject(_declarationInfo.ObjectGuid);
                else if (_identifierInfo != null)
                    _selectedObject = CreateAutoDeclareObject(_identifierInfoObjectGuid);
            } // if

            if (_selectedObject == null || !_objectList.Contains(_selectedObject))
            {
                if (_objectList.Count > 0)
                    _selectedObject = _objectList[0];
            } // if
        } // UpdateSelectedObject()

        /// <summary>
        /// Every static lookup in this class uses the primary project, whatever the project handle
        /// of the invoking stub is.
        /// </summary>
        private static int ProjectHandle
        {
            get
            {
                Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
                return SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }
        }

        /// <summary>
        /// Returns null for objects that cannot hold declarations. Otherwise the display text is
        /// "Name [Path]", where the ancestors in Path are joined with ": ", outermost first. The
        /// walk stops at an application unless that application's parent is also an application.
        /// For example, method M in POU P in application App under device D yields "M [App: P]".
        /// </summary>
        private static ExistingAutoDeclareObject CreateAutoDeclareObject(Guid objectGuid)
        {
            if (CheckVarDeclObject(objectGuid))
            {
                IMetaObjectStub mosEnclosing = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, objectGuid);
                Debug.Assert(mosEnclosing != null);
                string stName = GetLocalizedName(mosEnclosing);
                string stPath = string.Empty;
                while (mosEnclosing.ParentObjectGuid != Guid.Empty)
                {
                    mosEnclosing = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, mosEnclosing.ParentObjectGuid);
                    Debug.Assert(mosEnclosing != null);
                    if (stPath.Length == 0)
                        stPath = GetLocalizedName(mosEnclosing);
                    else
                        stPath = string.Format("{0}: {1}", GetLocalizedName(mosEnclosing), stPath);
                    if (typeof(IApplicationObject).IsAssignableFrom(mosEnclosing.ObjectType))
                    {
                        if (mosEnclosing.ParentObjectGuid == Guid.Empty)
                            break;
                        IMetaObjectStub applicationMos = SystemInstances.ObjectMgr.GetMetaObjectStub(mosEnclosing.ProjectHandle, mosEnclosing.ParentObjectGuid);
                        if (!typeof(IApplicationObject).IsAssignableFrom(applicationMos.ObjectType))
                            break;
                    } // if
                } // while
                if (stPath.Length > 0)
                    stName = string.Format("{0} [{1}]", stName, stPath);
                return new ExistingAutoDeclareObject(objectGuid, stName);
            } // if
            return null;
        } // CreateAutoDeclareObject(Guid)

        /// <summary>
        /// Objects whose type implements IHasLocalizedDisplayName are opened for reading to get
        /// their localized display name; all other objects use the stub name.
        /// </summary>
        private static string GetLocalizedName(IMetaObjectStub mos)
        {
            Debug.Assert(mos != null);
            if (typeof(IHasLocalizedDisplayName).IsAssignableFrom(mos.ObjectType))
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                Debug.Assert(mo != null);

                return ((IHasLocalizedDisplayName)mo.Object).LocalizedDisplayName;
            } // if
            return mos.Name;
        } // GetLocalizedName(IMetaObjectStub)

        #endregion
    } // class AutoDeclare

    #endregion
} // namespace PELTELOR.ElreVia.AutoDeclare
