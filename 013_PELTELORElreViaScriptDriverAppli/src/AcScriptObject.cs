/*
 * Wraps composer module declarations (slots, instance references, variable arrays, metadata,
 * top-level info and task info) as script-facing objects whose lowercase members read straight
 * through to the wrapped declaration. The *Instance subclasses also keep the module instance
 * object they belong to, plus its project handle and object guid. A cached instance whose
 * MetaObject has become null is fetched again for reading on the next access. Several reads on
 * those subclasses consult the instance first and fall back to the declaration-level base members,
 * while writes fetch a writable copy by the same handle and guid and change it inside a
 * CommitWrapper using block. Equality and hashing of every wrapper delegate to the wrapped
 * declaration object, and list results are built through SDH.CreatePythonListOfTpye.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    #region Composer Module

    /// <summary>
    /// Script view of one slot declaration; every property reads from the stored declaration on
    /// each access rather than copying values at construction.
    /// </summary>
    public class ScriptModuleSlot : IScriptModuleSlot, IEquatable<IScriptModuleSlot>
    {
        /// <summary>
        /// The constructor does not check the declaration for null, so with a null declaration
        /// every property and GetHashCode throws a NullReferenceException.
        /// </summary>
        protected PELTELOR.ElreVia.Composer.IModuleSlotDecl m_SlotDecl = null;

        public ScriptModuleSlot(IModuleSlotDecl decl)
        {
            m_SlotDecl = decl;
        }

        /// <summary>
        /// Gives C# callers the raw declaration that the script properties read from.
        /// </summary>
        public IModuleSlotDecl ComposerSlotDecl
        { 
            get { return m_SlotDecl; }
        }

        #region IScriptModuleSlot Implementation

        public string role
        {
            get { return m_SlotDecl.Role; }
        }

        public string id
        { 
            get { return m_SlotDecl.Id; }
        }

        public bool is_submodule_slot
        {
            // Ownership is compared against one enum value here and another in is_reference_slot,
            // so at most one of the two is true.
            get { return m_SlotDecl.Ownership == ESlotOwnership.eSO_SubModule; }
        }

        public bool is_reference_slot
        {
            get { return m_SlotDecl.Ownership == ESlotOwnership.eSO_Reference; }
        }

        public bool is_single
        {
            // is_single and is_multi test SlotType against different values, so they are never
            // both true.
            get { return m_SlotDecl.SlotType == ESlotType.eST_Single; }
        }

        public bool is_multi
        {
            get { return m_SlotDecl.SlotType == ESlotType.eST_Multi; }
        }

        public int max_connections
        {
            get { return m_SlotDecl.MaxConnections;}
        }

        public int min_connections
        {
            get { return m_SlotDecl.MinConnections;}
        }

        public string default_inst_name
        { 
            get 
            {
                // Only declarations that also implement IModuleSlotDecl2 carry a default instance
                // name; for any other declaration the script gets an empty string rather than
                // null.
                if (m_SlotDecl is IModuleSlotDecl2)
                {
                    IModuleSlotDecl2 decl2 = m_SlotDecl as IModuleSlotDecl2;
                    return decl2.DefaultInstName;
                }

                return string.Empty;
            }
        }

        public string type
        {
            // Only the Name of the declared Type is exposed to scripts.
            get { return m_SlotDecl.Type.Name; }
        }
        
        public string var_path
        { 
            get { return m_SlotDecl.VarPath; }
        }
        
        public string var_array_size_path
        { 
            get { return m_SlotDecl.ArraySizeVarPath; }
        }

        public string inst_prefix
        { 
            get { return m_SlotDecl.InstPrefix; }
        }

        public IList<string> pragmas
        { 
            get { return SDH.CreatePythonListOfTpye<string>(m_SlotDecl.Pragmas); }
        }

        #region IEquatable<IScriptModuleSlot> Members

        /// <summary>
        /// Two ScriptModuleSlot wrappers, including ScriptModuleSlotInstance which inherits this,
        /// are equal when their declarations are equal, whatever parent instance they hold; any
        /// other IScriptModuleSlot is compared by reference through object.Equals.
        /// </summary>
        public bool Equals(IScriptModuleSlot other)
        {
            // The as-cast copes with a null argument: it yields null, the call reaches
            // object.Equals(null), and the result is false.
            if (other as ScriptModuleSlot != null)
                return m_SlotDecl.Equals((other as ScriptModuleSlot).m_SlotDecl);

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            // Routes through the typed Equals so that object-level comparisons and hashed
            // collections agree with it.
            return (obj is IScriptModuleSlot && Equals((IScriptModuleSlot)obj));
        }

        public override int GetHashCode()
        {
            // The hash comes from the declaration to match Equals, so slot instances of one
            // declaration under different parents land in the same bucket and compare equal.
            return m_SlotDecl.GetHashCode();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// A slot declaration bound to a concrete module instance, adding the modules that are actually
    /// connected to that slot.
    /// </summary>
    public class ScriptModuleSlotInstance : ScriptModuleSlot, IScriptModuleSlotInstance
    {
        /// <summary>
        /// The cached parent, with the project handle and guid needed to reload it. These stay
        /// null, Guid.Empty and -1 when the constructor got no parent or a parent without a
        /// MetaObject, and ModuleInstanceObject then returns null.
        /// </summary>
        protected IModuleInstanceObject m_mio = null;
        protected Guid m_gdMio = Guid.Empty;
        protected int m_nProjMio = -1;

        public ScriptModuleSlotInstance(IModuleSlotDecl decl, IModuleInstanceObject parentMio)
            : base(decl)
        {
            // Both the parent and its MetaObject are required because the guid and handle are read
            // from the MetaObject.
            if ((parentMio != null)
                && (parentMio.MetaObject != null))
            {
                m_mio = parentMio;
                m_gdMio = parentMio.MetaObject.ObjectGuid;
                m_nProjMio = parentMio.MetaObject.ProjectHandle;
            }
        }

        public IModuleInstanceObject ModuleInstanceObject
        {
            get 
            {
                // A cached object whose MetaObject has gone null is replaced by a read object
                // fetched with the stored handle and guid. If m_mio was never set, the property
                // just returns null.
                if ((m_mio != null)
                    && (m_mio.MetaObject == null))
                    m_mio = SDH.GetObjToRead<IModuleInstanceObject>(m_nProjMio, m_gdMio);
                return m_mio;
            }
        }


        /// <summary>
        /// Builds script objects for this slot's connections of the requested ownership. Example: a
        /// slot with two sub-module connections and one reference connection yields two entries for
        /// eSO_SubModule and one for eSO_Reference. The list is empty when there is no parent
        /// instance or no slot id matches.
        /// </summary>
        private IList<IExtendedObject<IScriptObject>> GetConnectedModules(ESlotOwnership ownership)
        {
            List<IExtendedObject<IScriptObject>> lstRes = SDH.CreatePythonListOfTpye<IExtendedObject<IScriptObject>>(null) as List<IExtendedObject<IScriptObject>>;
            if (ModuleInstanceObject != null)
            {
                //get current slot and its connected modules 
                ISlotInstance si = Fun.Find<ISlotInstance>(slot => string.Compare(slot.SlotId, id, StringComparison.InvariantCultureIgnoreCase) == 0, ModuleInstanceObject.Slots);
                if (si != null)
                {
                    foreach (IModuleConnection conn in si.Modules)
                    {
                        // Only connections whose own ownership equals the requested one are
                        // converted; the two branches read the target guid from different places.
                        if (conn.Ownership == ownership)
                        {
                            //case 1: sub modules (ESO_SubModule)
                            if (ownership == ESlotOwnership.eSO_SubModule)
                                lstRes.Add(SDH.CreateScriptObject(conn.Target.InstanceGuid, null));
                            //case 2: reference modules (ESO_Reference)
                            else if (ownership == ESlotOwnership.eSO_Reference)
                                lstRes.Add(SDH.CreateScriptObject((conn as IModuleReferenceObject).MetaObject.ObjectGuid, null));
                        }
                    }
                }
            }
            // AsReadOnly returns a read-only wrapper, so scripts cannot add or remove entries
            // through the returned list.
            return lstRes.AsReadOnly();
        }

        #region IScriptModuleSlotInstance implementation
        /// <summary>
        /// Recomputed from the parent instance on every read; nothing is cached between calls.
        /// </summary>
        public IList<IExtendedObject<IScriptObject>> connected_sub_modules
        { 
            get { return GetConnectedModules(ESlotOwnership.eSO_SubModule); }
        }
        
        public IList<IExtendedObject<IScriptObject>> connected_ref_modules
        { 
            get { return GetConnectedModules(ESlotOwnership.eSO_Reference); }
        }

        #endregion
    }

    /// <summary>
    /// Declaration-level view of an instance reference. Without a module instance it has no
    /// connections, so get_connected_instances returns an empty script list.
    /// </summary>
    public class ScriptModuleInstRef : IScriptModuleInstRef, IEquatable<IScriptModuleInstRef>
    {
        protected IModuleInstRefDecl m_InstRefDecl = null;

        public ScriptModuleInstRef(IModuleInstRefDecl decl)
        {
            m_InstRefDecl = decl;
        }

        #region IScriptModuleInstRef Implementation
        public string description
        {
            get { return m_InstRefDecl.Description; }
        }

        public string id
        {
            get  { return m_InstRefDecl.Id; }
        }

        public bool is_single
        {
            get { return m_InstRefDecl.InstRefType == EInstRefType.eIRT_Single; }
        }

        public bool is_multi
        {
            get { return m_InstRefDecl.InstRefType == EInstRefType.eIRT_Multi; }
        }

        public int max_connections
        {
            get { return m_InstRefDecl.MaxConnections; }
        }

        public int min_connections
        {
            get { return m_InstRefDecl.MinConnections; }
        }

        public string type
        {
            get { return m_InstRefDecl.Type.Name; }
        }

        public bool is_interface_type
        {
            get { return m_InstRefDecl.IsInterfaceType; }
        }

        public string var_path
        {
            get { return m_InstRefDecl.VarPath; }
        }

        public string array_size_var_path
        {
            get { return m_InstRefDecl.ArraySizeVarPath; }
        }

        public IList<string> get_connected_instances()
        {
            return SDH.CreatePythonListOfTpye<string>(new List<string>());
        }

        #region IEquatable<IScriptModuleInstRef> Members

        /// <summary>
        /// Equality and hash follow the wrapped instance-reference declaration, in the same pattern
        /// as ScriptModuleSlot.
        /// </summary>
        public bool Equals(IScriptModuleInstRef other)
        {
            if (other as ScriptModuleInstRef != null)
                return m_InstRefDecl.Equals((other as ScriptModuleInstRef).m_InstRefDecl);

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleInstRef && Equals((IScriptModuleInstRef)obj));
        }

        public override int GetHashCode()
        {
            return m_InstRefDecl.GetHashCode();
        }


        #endregion
        #endregion
    }

    /// <summary>
    /// An instance reference bound to a module instance; it reads and replaces the names of the
    /// instances it points to.
    /// </summary>
    public class ScriptModuleInstRefInstance : ScriptModuleInstRef, IScriptModuleInstRefInstance
    {
        protected IModuleInstanceObject m_mio = null;
        protected Guid m_gdMio = Guid.Empty;
        protected int m_nProjMio = -1;

        public ScriptModuleInstRefInstance(IModuleInstRefDecl decl, IModuleInstanceObject parentMio)
            : base(decl)
        {
            if ((parentMio != null)
                && (parentMio.MetaObject != null))
            {
                m_mio = parentMio;
                m_gdMio = parentMio.MetaObject.ObjectGuid;
                m_nProjMio = parentMio.MetaObject.ProjectHandle;
            }
        }

        public IModuleInstanceObject ModuleInstanceObject
        {
            get 
            {
                // Same lazy reload as ScriptModuleSlotInstance.ModuleInstanceObject: a cached
                // object without a MetaObject is fetched again by handle and guid.
                if ((m_mio != null)
                    && (m_mio.MetaObject == null))
                    m_mio = SDH.GetObjToRead<IModuleInstanceObject>(m_nProjMio, m_gdMio);
                return m_mio;
            }
        }



        #region IScriptModuleInstRefInstance implementation

        /// <summary>
        /// Declared with new, so it hides the base method rather than overriding it, and a call
        /// through a ScriptModuleInstRef-typed variable reaches the base empty list. With a parent,
        /// it finds the inst reference whose DeclId matches this declaration's id
        /// case-insensitively and returns its instance names, or an empty list if none matches.
        /// </summary>
        public new IList<string> get_connected_instances()
        {
            if (ModuleInstanceObject != null)
            {
                //get list of instance references of current InstRefDecl
                IEnumerable<string> lstInstances = new List<string>();
                IModuleInstRef ir = Fun.Find<IModuleInstRef>(instRef => string.Compare(instRef.DeclId, m_InstRefDecl.Id, StringComparison.InvariantCultureIgnoreCase) == 0, ModuleInstanceObject.InstReferences);
                if(ir != null)
                    lstInstances = Fun.Join<string>(lstInstances, ir.Instances);

                return SDH.CreatePythonListOfTpye<string>(lstInstances);
            }
            return base.get_connected_instances();
        }

        /// <summary>
        /// Replaces the referenced instances stored under this declaration id with listInstances,
        /// on a writable copy of the parent. Example: passing ["A", "B"] stores a ModuleInstRef
        /// with this id and those two names. Nothing happens without a parent or when no writable
        /// copy comes back.
        /// </summary>
        public void set_connected_instances(IList<string> listInstances)
        {
            if (ModuleInstanceObject != null)
            {
                // The writable copy is looked up by the parent's current handle and guid rather
                // than taken from the cached read object.
                IModuleInstanceObject mioW = SDH.GetObjToWrite<IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                if (mioW != null)
                {
                    // The change is made inside the CommitWrapper's using scope, so its disposal
                    // runs straight after the change, even when SetReferencedInstances throws.
                    using (new CommitWrapper(mioW.MetaObject))
                    {
                        mioW.SetReferencedInstances(new ModuleInstRef(id, listInstances));
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Read-only script view of a module variable array; equality and hash follow the wrapped array
    /// object.
    /// </summary>
    public class ScriptModuleVarArray : IScriptModuleVarArray, IEquatable<IScriptModuleVarArray>
    {
        private IModuleVarArray m_VarArray = null;

        public ScriptModuleVarArray(IModuleVarArray vararray)
        {
            m_VarArray = vararray;
        }
        #region IScriptModuleVarArray implementation

        public string id
        { 
            get { return m_VarArray.Id; }
        }
        
        public string type
        { 
            get { return m_VarArray.Type.Name; }
        }
        
        public string var_path
        { 
            get { return m_VarArray.VarPath; }
        }
        
        public string array_size_var_path
        { 
            get { return m_VarArray.ArraySizeVarPath; }
        }
        
        public string instance_name
        { 
            get { return m_VarArray.InstanceName; }
        }

        public IList<string> pragmas
        { 
            get { return SDH.CreatePythonListOfTpye<string>(m_VarArray.Pragmas); }
        }

        #region IEquatable<IScriptModuleVarArray> Members

        public bool Equals(IScriptModuleVarArray other)
        {
            if (other as ScriptModuleVarArray != null)
                return m_VarArray.Equals((other as ScriptModuleVarArray).m_VarArray);

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleVarArray && Equals((IScriptModuleVarArray)obj));
        }

        public override int GetHashCode()
        {
            return m_VarArray.GetHashCode();
        }

        #endregion
        #endregion
    }


    /// <summary>
    /// Script view of a module's descriptive metadata strings; equality and hash follow the wrapped
    /// metadata.
    /// </summary>
    public class ScriptModuleMetaData : IScriptModuleMetaData, IEquatable<IScriptModuleMetaData>
    {
        protected IModuleMetaData m_MetaData = null;

        public ScriptModuleMetaData(IModuleMetaData metadata)
        {
            m_MetaData = metadata;
        }

        #region IScriptModuleMetaData Implementation

        public string description
        {
            get { return m_MetaData.Description; }
        }

        public string category
        { 
            get { return m_MetaData.Category; }
        }

        public string inst_prefix
        { 
            get { return m_MetaData.InstPrefix; }
        }

        public string default_inst_name
        { 
            get 
            {
                // As with slots, only metadata that also implements IModuleMetaData2 has a default
                // instance name; otherwise an empty string is returned.
                if (m_MetaData is IModuleMetaData2)
                {
                    IModuleMetaData2 metaData2 = m_MetaData as IModuleMetaData2;
                    return metaData2.DefaultInstName;
                }

                return string.Empty;
            }
        }


        #region IEquatable<IScriptModuleMetaData> Members

        public bool Equals(IScriptModuleMetaData other)
        {
            if (other as ScriptModuleMetaData != null)
                return m_MetaData.Equals((other as ScriptModuleMetaData).m_MetaData);

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleMetaData && Equals((IScriptModuleMetaData)obj));
        }

        public override int GetHashCode()
        {
            return m_MetaData.GetHashCode();
        }

        #endregion

        #endregion
    }

    public class ScriptModuleToplevelInfo : IScriptModuleToplevelInfo, IEquatable<IScriptModuleToplevelInfo>
    {
        protected IModuleToplevelInfo m_Toplevel = null;

        public ScriptModuleToplevelInfo(IModuleToplevelInfo toplevel)
        {
            m_Toplevel = toplevel;
        }

        #region IScriptModuleToplevelInfo Implementation

        /// <summary>
        /// Returns the declared default home; the instance subclass hides this with a version that
        /// prefers the instance's own home location.
        /// </summary>
        public string get_home()
        {
            return m_Toplevel.DefaultHome;
        }

        public string gvl_name
        { 
            get { return m_Toplevel.GVLName; }
        }


        private IScriptModuleStdTaskInfo GetStdTaskInfo(EStandardTask task)
        {
            string stTaskName = string.Empty;
            if (stTaskName != string.Empty)
                return new ScriptModuleStdTaskInfo(m_Toplevel.GetStandardTaskinfo(task), stTaskName);
            else
            {
                // Wraps the declared standard task info for the given level, or returns null when
                // the declaration has none for that level.
                IModuleStandardTaskInfo taskInfo = m_Toplevel.GetStandardTaskinfo(task);
                return taskInfo != null ? new ScriptModuleStdTaskInfo(taskInfo) : null;
            }
        }
        

        public IScriptModuleStdTaskInfo get_standard_task_high()
        {
            return GetStdTaskInfo(EStandardTask.eTask_High);
        }

        public IScriptModuleStdTaskInfo get_standard_task_medium()
        {
            return GetStdTaskInfo(EStandardTask.eTask_Medium);
        }

        public IScriptModuleStdTaskInfo get_standard_task_low()
        {
            return GetStdTaskInfo(EStandardTask.eTask_Low);
        }

        public IList<IScriptModuleCustomTaskInfo> custom_tasks
        { 
            get 
            {
                // Each declared custom task is mapped to a new ScriptModuleCustomTaskInfo, and the
                // mapped sequence is turned into a script list that is rebuilt on every read.
                return SDH.CreatePythonListOfTpye<IScriptModuleCustomTaskInfo>(Fun.Map<IModuleCustomTaskInfo, ScriptModuleCustomTaskInfo>(info => new ScriptModuleCustomTaskInfo(info), m_Toplevel.CustomTasks));
            }
        }

        public IList<string> pragmas
        { 
            get { return SDH.CreatePythonListOfTpye<string>(m_Toplevel.Pragmas); }
        }

        #region IEquatable<IScriptModuleToplevelInfo> Members

        public bool Equals(IScriptModuleToplevelInfo other)
        {
            if (other as ScriptModuleToplevelInfo != null)
                return m_Toplevel.Equals((other as ScriptModuleToplevelInfo).m_Toplevel);

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleToplevelInfo && Equals((IScriptModuleToplevelInfo)obj));
        }

        public override int GetHashCode()
        {
            return m_Toplevel.GetHashCode();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Top-level info bound to a module instance; reads prefer values stored on the instance, and
    /// writes go to a writable copy of it.
    /// </summary>
    public class ScriptModuleToplevelInfoInstance : ScriptModuleToplevelInfo, IScriptModuleToplevelInfoInstance
    {
        protected IModuleInstanceObject m_mio = null;

        protected Guid m_gdMio = Guid.Empty;

        protected int m_nProjMio = -1;


        public ScriptModuleToplevelInfoInstance(IModuleToplevelInfo toplevel, IModuleInstanceObject parentMio)
            : base(toplevel)
        {
            // The parent's ToplevelInfo is also required. Without it the fields stay unset,
            // ModuleInstanceObject returns null, the getters fall back to the declaration, and the
            // setters do nothing.
            if((parentMio != null)
                && (parentMio.MetaObject != null)
                && (parentMio.ToplevelInfo != null))
            {
                m_mio = parentMio;
                m_gdMio = parentMio.MetaObject.ObjectGuid;
                m_nProjMio = parentMio.MetaObject.ProjectHandle;
            }
        }

        public IModuleInstanceObject ModuleInstanceObject
        {
            get 
            {
                if ((m_mio != null)
                    && (m_mio.MetaObject == null))
                    m_mio = SDH.GetObjToRead<IModuleInstanceObject>(m_nProjMio, m_gdMio);
                return m_mio;
            }
        }

        #region IScriptModuleToplevelInfoInstance Implementation
        /// <summary>
        /// Only a null HomeLocation falls back to the declared default; an empty string set on the
        /// instance is returned as it is. Example: with the instance home null and the declared
        /// default "Root", "Root" is returned.
        /// </summary>
        public new string get_home()
        {
            if ((ModuleInstanceObject != null) && (ModuleInstanceObject.ToplevelInfo != null))
            {
                if (ModuleInstanceObject.ToplevelInfo.HomeLocation != null)
                    return ModuleInstanceObject.ToplevelInfo.HomeLocation;
            }

            return base.get_home();
        }

        private IScriptModuleStdTaskInfo GetStdTaskInfo(EStandardTask task)
        {
            string stTaskName = string.Empty;
            
            if (ModuleInstanceObject != null)
                stTaskName = ModuleInstanceObject.ToplevelInfo.GetTaskName(task);

            return null;
            
        }

        /// <summary>
        /// A null from the instance-level lookup falls through ?? to the base getter, which itself
        /// returns null when the declaration has no task at this level.
        /// </summary>
        public new IScriptModuleStdTaskInfo get_standard_task_high()
        {
            return GetStdTaskInfo(EStandardTask.eTask_High) ?? base.get_standard_task_high();
        }

        public new IScriptModuleStdTaskInfo get_standard_task_medium()
        {
            return GetStdTaskInfo(EStandardTask.eTask_Medium) ?? base.get_standard_task_medium();
        }

        public new IScriptModuleStdTaskInfo get_standard_task_low()
        {
            return GetStdTaskInfo(EStandardTask.eTask_Low) ?? base.get_standard_task_low();
        }

        /// <summary>
        /// Stores stHome on a writable copy of the parent, inside a CommitWrapper built on its
        /// MetaObject. There is no effect without a parent or a writable copy.
        /// </summary>
        public void set_home(string stHome)
        {
            if (ModuleInstanceObject != null)
            {
                IModuleInstanceObject mioW = SDH.GetObjToWrite<IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                if (mioW != null)
                {
                    using (new CommitWrapper(mioW.MetaObject))
                    {
                        mioW.ToplevelInfoW.SetHomeLocation(stHome);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the task name for a standard task level only if the module's metadata declares that
        /// level; otherwise it returns without touching the instance. Example:
        /// set_standard_task_low on a module whose metadata top-level info has no low task changes
        /// nothing.
        /// </summary>
        private void SetStdTaskInfo(EStandardTask task, string stTaskName)
        {
            if (ModuleInstanceObject != null)
            {
                if (ModuleInstanceObject.MetaData != null)
                {
                    // The declared task info is looked up through the instance's MetaData, not
                    // through this wrapper's m_Toplevel.
                    IModuleStandardTaskInfo taskInfo = ModuleInstanceObject.MetaData.ToplevelInfo.GetStandardTaskinfo(task);
                    if (taskInfo == null) return;

                    IModuleInstanceObject mioW = SDH.GetObjToWrite<IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                    if (mioW != null)
                    {
                        using (new CommitWrapper(mioW))
                        {
                            mioW.ToplevelInfoW.SetTaskName(task, stTaskName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three setters differ only in the task level they pass to SetStdTaskInfo.
        /// </summary>
        public void set_standard_task_high(string stTaskName)
        {
            SetStdTaskInfo(EStandardTask.eTask_High, stTaskName);
        }

        public void set_standard_task_medium(string stTaskName)
        {
            SetStdTaskInfo(EStandardTask.eTask_Medium, stTaskName);
        }
        
        public void set_standard_task_low(string stTaskName)
        {
            SetStdTaskInfo(EStandardTask.eTask_Low, stTaskName);
        }

        #endregion
    }

    /// <summary>
    /// Script view of one standard task declaration. The reported name can be given explicitly or
    /// taken from the declaration, while description and flags are always read from the
    /// declaration.
    /// </summary>
    public class ScriptModuleStdTaskInfo : IScriptModuleStdTaskInfo, IEquatable<IScriptModuleStdTaskInfo>
    {
        protected IModuleStandardTaskInfo m_TaskInfo;
        protected string m_stTaskName;

        /// <summary>
        /// The given name replaces taskinfo.Name for the name property, but Equals and GetHashCode
        /// look only at the task info, so wrappers with different names can still compare equal.
        /// </summary>
        public ScriptModuleStdTaskInfo(IModuleStandardTaskInfo taskinfo, string name)
        {
            m_TaskInfo = taskinfo;
            m_stTaskName = name;
        }

        /// <summary>
        /// taskinfo.Name is read once here, so the name is fixed at construction while description
        /// and flags are read on each access; a null taskinfo throws here.
        /// </summary>
        public ScriptModuleStdTaskInfo(IModuleStandardTaskInfo taskinfo)
        {
            m_TaskInfo = taskinfo;
            m_stTaskName = taskinfo.Name;
        }

        #region IScriptModuleStdTaskInfo Implementation

        public string name
        { 
            get { return m_stTaskName; }
        }

        public string description
        {
            get { return m_TaskInfo.Description; }
        }
        
        /// <summary>
        /// Each flag property casts Flags to int and masks a single bit. For Flags 5 (0x01 | 0x04),
        /// is_update_ios and is_create_if_missing are true and is_readonly is false.
        /// </summary>
        public bool is_update_ios
        { 
            get { return ((int)m_TaskInfo.Flags & 0x04) != 0; }
        }
        
        public bool is_create_if_missing
        { 
            get { return ((int)m_TaskInfo.Flags & 0x01) != 0; }
        } 
        
        public bool is_readonly
        { 
            get { return ((int)m_TaskInfo.Flags & 0x02) != 0; }
        }

        #region IEquatable<IScriptModuleStdTaskInfo> Members

        /// <summary>
        /// The task name plays no part in equality; only the wrapped task info is compared.
        /// </summary>
        public bool Equals(IScriptModuleStdTaskInfo other)
        {
            if (other as ScriptModuleStdTaskInfo != null)
                return m_TaskInfo.Equals((other as ScriptModuleStdTaskInfo).m_TaskInfo);

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleStdTaskInfo && Equals((IScriptModuleStdTaskInfo)obj));
        }

        public override int GetHashCode()
        {
            return m_TaskInfo.GetHashCode();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Script view of one custom task declaration; equality and hash follow the wrapped task
    /// object.
    /// </summary>
    public class ScriptModuleCustomTaskInfo : IScriptModuleCustomTaskInfo, IEquatable<IScriptModuleCustomTaskInfo>
    {
        protected IModuleCustomTaskInfo m_CustomTask = null;

        public ScriptModuleCustomTaskInfo(IModuleCustomTaskInfo customtask)
        {
            m_CustomTask = customtask;
        }

        #region IScriptModuleCustomTaskInfo Implementation

        public string method_name
        { 
            get { return m_CustomTask.MethodName; }
        }

        public int priority
        { 
            get { return m_CustomTask.Priority; }
        }

        public int interval
        { 
            // Interval is reported in whole milliseconds, and the int cast drops the fraction, so
            // 2.7 ms gives 2 and 1.5 s gives 1500.
            get { return (int)m_CustomTask.Interval.TotalMilliseconds; }
        }
        
        public bool is_shared
        { 
            // Custom task flags use their own bit layout: 0x02 drives is_update_ios here, where
            // ScriptModuleStdTaskInfo uses 0x04. Example: Flags 3 makes both is_shared and
            // is_update_ios true.
            get { return ((int)m_CustomTask.Flags & 0x01) != 0; }
        }
        
        public bool is_update_ios
        { 
            get { return ((int)m_CustomTask.Flags & 0x02) != 0; } 
        }

        #region IEquatable<IScriptModuleCustomTaskInfo> Members

        /// <summary>
        /// Matching ScriptModuleCustomTaskInfo wrappers compare their wrapped tasks; any other
        /// implementation is compared by reference.
        /// </summary>
        public bool Equals(IScriptModuleCustomTaskInfo other)
        {
            if (other as ScriptModuleCustomTaskInfo != null)
                return m_CustomTask.Equals((other as ScriptModuleCustomTaskInfo).m_CustomTask);

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleCustomTaskInfo && Equals((IScriptModuleCustomTaskInfo)obj));
        }

        public override int GetHashCode()
        {
            return m_CustomTask.GetHashCode();
        }
        #endregion
        #endregion
    }
    #endregion

}
