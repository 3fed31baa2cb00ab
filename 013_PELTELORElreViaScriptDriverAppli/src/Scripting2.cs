/*
 * Exposes composer module declarations and module instances to the script engine, so scripts can
 * read a module's name, parameters, I/Os, slots, instance references, variable arrays, metadata
 * and generator extensions, and can change parameter values and I/O mappings on instances.
 * ScriptModule holds one Composer.IModule and builds new wrapper lists from it on every property
 * read, using Fun.Map and SDH.CreatePythonListOfTpye. The parameter and I/O wrappers each hold one
 * declaration. Their instance subclasses also keep the owning module instance's project handle and
 * object GUID, and reload a readable copy when the cached object's MetaObject has become null. For
 * writes they fetch a writable copy with SDH.GetObjToWrite and change it inside a CommitWrapper
 * using block, while equality and hash codes defer to the wrapped declaration or module.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    /// <summary>
    /// The constructor is private, so instances are made only through CreateScriptModule, which
    /// hands scripts the Extender wrapper rather than the object itself.
    /// </summary>
    public class ScriptModule:PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule2
    {
        /// <summary>
        /// Set once in the constructor; every property reads it live, so values reflect the
        /// module's state at the time of the read.
        /// </summary>
        protected Composer.IModule m_Module;
        /// <summary>
        /// Key passed to GetExtensionDecl by device_generator_data to look up the device generator
        /// extension.
        /// </summary>
        public static readonly string DEV_GEN_ID = "dvg";
        /// <summary>
        /// Key passed to GetExtensionDecl by alarm_generator_data to look up the alarm extension.
        /// </summary>
        public static readonly string ALARM_GEN_ID = "alg.AlarmDecl";
        private ScriptModule(Composer.IModule md)
        {
            m_Module = md;
        }

        public Composer.IModule Module
        {
            get
            {
                return m_Module;
            }
        }

        /// <summary>
        /// Wraps md and returns module.Extender, which SDH.ScriptEngine builds anew on each read of
        /// that property.
        /// </summary>
        public static PELTELOR.ElreVia.ScriptEngine.IExtendedObject<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule> CreateScriptModule(PELTELOR.ElreVia.Composer.IModule md)
        {
            PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule module = new ScriptModule(md);
            return module.Extender;
        }

        #region IScriptModule Members

        public string name
        {
            get { return m_Module.ModuleName; }
        }

        public string qualified_name
        {
            get
            {
                // The path is resolved against the engine's primary project handle, not against
                // any project stored with the module.
                return SDH.CH.GeneratorHelpers.GetQualifiedModulePath(ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, m_Module);
            }
        }

        public IList<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleParameter> parameters
        {
            get
            {
                // Each read maps every entry of m_Module.Params to a new ScriptModuleParameter and
                // builds a fresh script list from them; these are declaration-level wrappers, so
                // get_value returns the declared InitialValue, not a value of any instance.
                return SDH.CreatePythonListOfTpye<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleParameter>(Fun.Map<Composer.IModuleParamDecl, ScriptModuleParameter>(
                    delegate(Composer.IModuleParamDecl dcl) { return new ScriptModuleParameter(dcl); },
                    m_Module.Params));
            }
        }

        public IList<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIo> ios
        {
            get
            {
                // Same pattern as parameters; the ScriptModuleIo wrappers built here have no
                // instance, so their get_display_mapping returns an empty string.
                return SDH.CreatePythonListOfTpye<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIo>(Fun.Map<Composer.IModuleIoDecl, ScriptModuleIo>(
                    delegate(Composer.IModuleIoDecl dcl) { return new ScriptModuleIo(dcl); },
                    m_Module.Ios));
            }
        }

        public IList<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleSlot> slots
        {
            get
            {
                return SDH.CreatePythonListOfTpye<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleSlot>(Fun.Map<Composer.IModuleSlotDecl, ScriptModuleSlot>(
                    delegate(Composer.IModuleSlotDecl dcl) { return new ScriptModuleSlot(dcl); },
                    m_Module.Slots));
            }
        }

        public IList<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleInstRef> inst_refs
        {
            get
            {
                return SDH.CreatePythonListOfTpye<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleInstRef>(Fun.Map<Composer.IModuleInstRefDecl, ScriptModuleInstRef>(
                    delegate(Composer.IModuleInstRefDecl dcl) { return new ScriptModuleInstRef(dcl); },
                    m_Module.InstanceRefs));
            }
        }

        public IList<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleVarArray> var_arrays
        {
            get
            {
                return SDH.CreatePythonListOfTpye<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleVarArray>(Fun.Map<Composer.IModuleVarArray, ScriptModuleVarArray>(
                    delegate(Composer.IModuleVarArray dcl) { return new ScriptModuleVarArray(dcl); },
                    m_Module.VarArrays));
            }
        }

        public PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleToplevelInfo toplevel_info
        {
            get
            {
                // A module without top-level info yields null rather than a wrapper around null.
                if (m_Module.ToplevelInfo != null)
                    return new ScriptModuleToplevelInfo(m_Module.ToplevelInfo);
                else
                    return null;
            }
        }

        public PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleMetaData meta_data
        {
            // Unlike toplevel_info, no null check is made; MetaData is passed straight to the
            // wrapper.
            get { return new ScriptModuleMetaData(m_Module.MetaData); }
        }

        public IList<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleProxy> proxies
        {
            get
            {
               return SDH.CreatePythonListOfTpye<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleProxy >(Fun.Map<Composer.IModuleProxyDecl, ScriptModuleProxy>(
                    delegate(Composer.IModuleProxyDecl dcl) { return new ScriptModuleProxy(dcl); },
                    m_Module.ProxyDecls));
            }
        }

        public PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIECDecl iec_declaration
        {
            get
            {
                return new ScriptModuleIECDecl(m_Module.FBDeclaration);
            }
        }

        public bool is_param_page_disabled
        {
            // True when the DisableParametersPage bit is set, whatever other bits Flags holds.
            get { return (m_Module.Flags & Composer.EModuleDeclFlags.DisableParametersPage) != 0; }
        }

        public bool is_toplevel_page_disabled
        {
            get { return (m_Module.Flags & Composer.EModuleDeclFlags.DisableToplevelPage) != 0; }
        }

        public PELTELOR.ElreVia.ScriptEngine.IExtendedObject<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule> Extender
        {
            // A new extended object is created on each read, so two reads give distinct objects;
            // comparing them relies on the Equals overloads below.
            get { return SDH.ScriptEngine.CreateExtendedObject<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule>(this); }
        }

        #endregion

        #region IEquatable<IScriptModule> Members

        /// <summary>
        /// Two ScriptModule wrappers are equal when their modules are equal; any other
        /// implementation falls back to object.Equals, which compares references here.
        /// </summary>
        public bool Equals(PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule other)
        {
            if (other is ScriptModule)
                return m_Module.Equals((other as ScriptModule).m_Module);
            return base.Equals(other);
        }

        #endregion

        #region IEquatable<IExtendedObject<IScriptModule>> Members

        /// <summary>
        /// Unwraps the extended object and compares the underlying modules; if the base object is
        /// not a ScriptModule it is passed on to another Equals overload.
        /// </summary>
        public bool Equals(PELTELOR.ElreVia.ScriptEngine.IExtendedObject<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule> other)
        {
            if (other.BaseObject is ScriptModule)
                return m_Module.Equals((other.BaseObject as ScriptModule).m_Module);
            return Equals(other.BaseObject);
        }

        #endregion

        /// <summary>
        /// Dispatches on the runtime type so both plain and extended script modules compare by
        /// module; anything else, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule)
                return Equals((PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule)obj);
            if (obj is PELTELOR.ElreVia.ScriptEngine.IExtendedObject<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule>)
                return Equals((PELTELOR.ElreVia.ScriptEngine.IExtendedObject<PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModule>)obj);
            return false;
        }

        /// <summary>
        /// Uses the module's hash so it agrees with Equals, which also compares modules.
        /// </summary>
        public override int GetHashCode()
        {
            return m_Module.GetHashCode();
        }

        #region IScriptModule2 Members

        public PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleDeviceGeneratorData device_generator_data
        {
            get
            {
                // The as-cast yields null both when no extension is registered under DEV_GEN_ID
                // and when it has another type; either way the property returns null.
                Composer.IDevGenDecl dcl=m_Module.GetExtensionDecl(DEV_GEN_ID) as Composer.IDevGenDecl;
                if (dcl != null)
                    return new ScriptModuleDeviceGeneratorData(dcl);
                else
                    return null;
            }
        }

        public PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleAlarmGeneratorData alarm_generator_data
        {
            get
            {
                // Same lookup for the alarm extension; the wrapper also receives the primary
                // project handle.
                ApplicationComposerAlarmGenerator.IAlarmExtensionDecl alarmDcl=m_Module.GetExtensionDecl(ALARM_GEN_ID) as ApplicationComposerAlarmGenerator.IAlarmExtensionDecl;
                if (alarmDcl != null)
                    return new ScriptModuleAlarmGeneratorData(alarmDcl, ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle);
                else
                    return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Declaration-level parameter view; values come from the declaration, not from a module
    /// instance.
    /// </summary>
    public class ScriptModuleParameter : PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleParameter2
    {
        protected Composer.IModuleParamDecl m_ParDecl;

        public ScriptModuleParameter(Composer.IModuleParamDecl decl)
        {
            m_ParDecl = decl;
        }

        #region IScriptModuleParameter Members

        public string name
        {
            get { return m_ParDecl.Name; }
        }

        public string description
        {
            get { return m_ParDecl.Description; }
        }

        public string id
        {
            get { return m_ParDecl.Id; }
        }

        public string get_value()
        {
            // Returns the declared initial value; ScriptModuleParameterInstance supplies its own
            // get_value that prefers the instance's stored value.
            return m_ParDecl.InitialValue;
        }

        public string type
        {
            get { return m_ParDecl.Type; }
        }

        public string var_path
        {
            get { return m_ParDecl.VarPath; }
        }

        #endregion

        #region IEquatable<IScriptModuleParameter> Members

        public bool Equals(PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleParameter other)
        {
            if (other is ScriptModuleParameter)
                return m_ParDecl.Equals((other as ScriptModuleParameter).m_ParDecl);
            return base.Equals(other);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj is PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleParameter)
                return Equals((PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleParameter)obj);
            return false;
        }

        public override int GetHashCode()
        {
            return m_ParDecl.GetHashCode();
        }

        #region IScriptModuleParameter2 Members

        public string minimum
        {
            get
            {
                // Only an IModuleParamDecl3 carries bounds; a null Min, or an older declaration
                // type, gives an empty string, so scripts get a string in every case.
                if (m_ParDecl is Composer.IModuleParamDecl3 dcl)
                    return dcl.Min == null ? string.Empty : dcl.Min;
                return string.Empty;
            }
        }

        public string maximum
        {
            get
            {
                // Same rule as minimum, applied to Max.
                if (m_ParDecl is Composer.IModuleParamDecl3 dcl)
                    return dcl.Max == null ? string.Empty : dcl.Max;
                return string.Empty;
            }
        }
        #endregion
    }

    /// <summary>
    /// Binds a parameter declaration to one module instance so its value can be read from and
    /// written to that instance.
    /// </summary>
    public class ScriptModuleParameterInstance : ScriptModuleParameter, PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleParameterInstance
    {
        protected Composer.IModuleInstanceObject m_mio;
        /// <summary>
        /// Stays Guid.Empty, and m_nProjMio stays -1, when the parent or its MetaObject was null at
        /// construction; m_mio then stays null and the instance methods do nothing or fall back to
        /// the declaration.
        /// </summary>
        protected Guid m_gdMio=Guid.Empty;
        protected int m_nProjMio=-1;

        public ScriptModuleParameterInstance(Composer.IModuleParamDecl decl, Composer.IModuleInstanceObject parentMio)
            : base(decl)
        {
            if (parentMio != null && parentMio.MetaObject != null)
            {
                m_mio = parentMio;
                m_gdMio = parentMio.MetaObject.ObjectGuid;
                m_nProjMio = parentMio.MetaObject.ProjectHandle;
            }
        }
        public Composer.IModuleInstanceObject ModuleInstanceObject
        {
            get
            {
                // When the cached object's MetaObject has become null, a readable copy is fetched
                // again by the saved project handle and GUID; a null m_mio is never reloaded.
                if (m_mio != null && m_mio.MetaObject == null)
                    m_mio=SDH.GetObjToRead<Composer.IModuleInstanceObject>(m_nProjMio, m_gdMio);
                return m_mio;
            }
        }

        /// <summary>
        /// This hides rather than overrides the base get_value, since the base is not virtual; a
        /// call through a ScriptModuleParameter-typed reference runs the base version.
        /// </summary>
        public string get_value()
        {
            if(ModuleInstanceObject!=null)
            {
                // Finds the stored value whose DeclId matches the declaration id ignoring case;
                // for example, a declaration id "Speed" and a stored entry "speed" with Value "10"
                // returns "10", and with no entry the declared initial value is returned.
                Composer.IParamValue val=Fun.Find<Composer.IParamValue>(delegate(Composer.IParamValue p) {
                    return string.Compare(p.DeclId, m_ParDecl.Id, StringComparison.InvariantCultureIgnoreCase) == 0;
                },
                    ModuleInstanceObject.ParameterValues);
                if(val!=null)
                {
                    return val.Value;
                }
            }
            return base.get_value();
        }

        public void set_value(string value)
        {
            if(ModuleInstanceObject!=null)
            {
                // A writable copy is fetched by the readable object's project handle and GUID; if
                // none is returned, nothing is written.
                Composer.IModuleInstanceObject mio = SDH.GetObjToWrite<Composer.IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                if (mio != null)
                {
                    // The change is made inside the CommitWrapper using block around the writable
                    // object's MetaObject, which is disposed when the block ends even if an
                    // exception is thrown.
                    using(CommitWrapper cm=new CommitWrapper(mio.MetaObject))
                    {
                        // The lookup uses the id property, which returns the declaration id, and
                        // matches ignoring case as get_value does.
                        Composer.IParamValue val = Fun.Find<Composer.IParamValue>(delegate(Composer.IParamValue p)
                        {return string.Compare(p.DeclId, id, StringComparison.InvariantCultureIgnoreCase) == 0;
                        },mio.ParameterValues);
                        // An existing entry for this id is removed only when one is found, before
                        // the new value is set; the value is written even if it equals the
                        // declared initial value.
                        if(val!=null)
                            mio.RemoveParamValue(id);
                        mio.SetParamValue(new ParamValue(id, value));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Declaration-level I/O view with no instance; name comes from DisplayName, not from an
    /// internal name.
    /// </summary>
    public class ScriptModuleIo : PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIo
    {
        protected Composer.IModuleIoDecl m_IoDecl;

        public ScriptModuleIo(Composer.IModuleIoDecl decl)
        {
            m_IoDecl = decl;
        }

        #region IScriptModuleIo Members

        public string name
        {
            get { return m_IoDecl.DisplayName; }
        }

        public string description
        {
            get { return m_IoDecl.Description; }
        }

        public string id
        {
            get { return m_IoDecl.Id; }
        }

        public bool is_output
        {
            // is_output and is_input each test one exact Dir value, so a direction that is neither
            // reports false for both.
            get { return m_IoDecl.Dir==Composer.EModuleIo.eOutput; }
        }

        public bool is_input
        {
            get { return m_IoDecl.Dir==Composer.EModuleIo.eInput; }
        }

        public string get_display_mapping()
        {
            // A bare declaration has no mapping, so an empty string is returned;
            // ScriptModuleIoInstance returns the instance's mapping instead.
            return string.Empty;
        }

        public string type
        {
            get { return m_IoDecl.Type; }
        }

        public string var_path
        {
            get { return m_IoDecl.VarPath; }
        }

        #endregion

        #region IEquatable<IScriptModuleIo> Members

        public bool Equals(PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIo other)
        {
            if (other is ScriptModuleIo)
                return m_IoDecl.Equals((other as ScriptModuleIo).m_IoDecl);
            return base.Equals(other);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj is PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIo)
                return Equals((PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIo)obj);
            return false;
        }

        public override int GetHashCode()
        {
            return m_IoDecl.GetHashCode();
        }
    }

    /// <summary>
    /// Binds an I/O declaration to one module instance so its mapping can be read and replaced by
    /// void, missing, direct, channel or expression connections.
    /// </summary>
    public class ScriptModuleIoInstance : ScriptModuleIo, PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIoInstance
    {
        protected Composer.IModuleInstanceObject m_mio;
        /// <summary>
        /// As in ScriptModuleParameterInstance, these keep their defaults when the parent or its
        /// MetaObject is null, and every mapping method then does nothing.
        /// </summary>
        protected Guid m_gdMio=Guid.Empty;
        protected int m_nProjMio=-1;

        public ScriptModuleIoInstance(Composer.IModuleIoDecl decl, Composer.IModuleInstanceObject parentMio):base(decl)
        {
            if(parentMio!=null && parentMio.MetaObject!=null)
            {
                m_mio=parentMio;
                m_gdMio=parentMio.MetaObject.ObjectGuid;
                m_nProjMio=parentMio.MetaObject.ProjectHandle;
            }
        }

        public Composer.IModuleInstanceObject ModuleInstanceObject
        {
            get
            {
                // Reloads a readable copy by the saved project handle and GUID when the cached
                // object's MetaObject has become null.
                if (m_mio != null && m_mio.MetaObject == null)
                    m_mio = SDH.GetObjToRead<Composer.IModuleInstanceObject>(m_nProjMio, m_gdMio);
                return m_mio;
            }
        }

        public string get_display_mapping()
        {
            if (ModuleInstanceObject != null)
            {
                // Looks up this declaration's mapping ignoring case; no mapping gives the
                // MI_IoMissing_Display text, otherwise the connection renders itself, and with no
                // instance the base empty string is returned.
                Composer.IIoMapping mapping=PELTELOR.ElreVia.Utilities.Fun.Find<Composer.IIoMapping>(
                    delegate(Composer.IIoMapping m) { return string.Compare(m.DeclId, m_IoDecl.Id, StringComparison.InvariantCultureIgnoreCase) == 0; },
                    ModuleInstanceObject.IoMapping);
                if (mapping == null)
                    return ScriptStrings.MI_IoMissing_Display;
                return mapping.Connection.Display();
            }
            return base.get_display_mapping();
        }

        /// <summary>
        /// Removes the mapping for stId only when one exists; the caller must pass a writable
        /// object and call this inside its commit block.
        /// </summary>
        private void RemoveMappingIfSet(Composer.IModuleInstanceObject mioW, string stId)
        {
            Composer.IIoMapping mapping = PELTELOR.ElreVia.Utilities.Fun.Find<Composer.IIoMapping>(
                    delegate(Composer.IIoMapping m) { return string.Compare(m.DeclId, stId, StringComparison.InvariantCultureIgnoreCase) == 0; },
                    mioW.IoMapping);
            if(mapping!=null)
                mioW.RemoveIoMapping(stId);
        }

        public void set_void_mapping()
        {
            if (ModuleInstanceObject != null)
            {
                Composer.IModuleInstanceObject mioW = SDH.GetObjToWrite<Composer.IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                if (mioW != null)
                {
                    using (CommitWrapper cm = new CommitWrapper(mioW.MetaObject))
                    {
                        // Replaces the current mapping with an IoVoidConnection, passing the
                        // project handle saved at construction.
                        SDH.CH.ModuleHelpers.ChangeIOMapping(new IoVoidConnection(), m_IoDecl, mioW, m_nProjMio);
                    }
                }
            }
        }

        public void set_missing_mapping()
        {
            if (ModuleInstanceObject != null)
            {
                Composer.IModuleInstanceObject mioW = SDH.GetObjToWrite<Composer.IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                if (mioW != null)
                {
                    using (CommitWrapper cm = new CommitWrapper(mioW.MetaObject))
                    {
                        // First sets a void connection, then removes the mapping entry, so the
                        // instance is left with no mapping for this id and get_display_mapping
                        // then shows the missing text.
                        SDH.CH.ModuleHelpers.ChangeIOMapping(new IoVoidConnection(), m_IoDecl, mioW, m_nProjMio);
                        RemoveMappingIfSet(mioW, id);
                    }

                }
            }
        }

        public void set_direct_mapping(PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptModuleIoInstance other)
        {
            // Requires ModuleHelpers to implement IModuleHelpers2 for GetRelativePath; otherwise,
            // or without an instance, nothing changes.
            if (ModuleInstanceObject != null && SDH.CH.ModuleHelpers is Composer.IModuleHelpers2)
            {
                // The other I/O must be a ScriptModuleIoInstance; its module instance is the
                // target, and a target without one makes the call return without changes.
                Composer.IModuleInstanceObject target = (other as ScriptModuleIoInstance).ModuleInstanceObject;
                if (target == null)
                    return;
                // Path from this instance to the target; null means no path was found and nothing
                // is changed, otherwise it is split on '/' into a DPath.
                string relPath=(SDH.CH.ModuleHelpers as Composer.IModuleHelpers2).GetRelativePath(ModuleInstanceObject, target);
                if (relPath == null)
                    return;
                DPath relPath2 = new DPath(relPath, '/');

                // The target's own mapping for the other I/O is first set to void and then
                // removed, in its own commit, before this side is changed, so the other end is
                // left unmapped.
                Composer.IModuleInstanceObject targetToWrite = SDH.GetObjToWrite<Composer.IModuleInstanceObject>(target.MetaObject.ProjectHandle, target.MetaObject.ObjectGuid);
                using (CommitWrapper cm = new CommitWrapper(targetToWrite))
                {
                    if (targetToWrite != null)
                    {
                        // The handle passed here is this instance's saved project handle, also for
                        // the target.
                        SDH.CH.ModuleHelpers.ChangeIOMapping(new IoVoidConnection(), (other as ScriptModuleIoInstance).m_IoDecl, targetToWrite, m_nProjMio);
                        RemoveMappingIfSet(targetToWrite, (other as ScriptModuleIoInstance).m_IoDecl.Id);
                    }
                }

                Composer.IModuleInstanceObject mioW = SDH.GetObjToWrite<Composer.IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                using (CommitWrapper cm = new CommitWrapper(mioW))
                {
                    if (mioW != null)
                    {
                        // This instance's I/O is then mapped directly to the other I/O, addressed
                        // by the relative path and the other declaration's id.
                        SDH.CH.ModuleHelpers.ChangeIOMapping(new IoDirectConnection(relPath2, other.id), m_IoDecl, mioW, m_nProjMio);
                    }
                }
            }
        }

        public void set_io_channel_mapping(string channel)
        {
            if (ModuleInstanceObject != null)
            {
                Composer.IModuleInstanceObject mioW = SDH.GetObjToWrite<Composer.IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                if (mioW != null)
                {
                    using (CommitWrapper cm = new CommitWrapper(mioW.MetaObject))
                    {
                        // The channel text is turned into a connection by IoChannel.Parse, and
                        // that connection replaces the current mapping inside the commit.
                        SDH.CH.ModuleHelpers.ChangeIOMapping(IoChannel.Parse(channel), m_IoDecl, mioW, m_nProjMio);
                    }
                }
            }
        }

        public void set_expression_mapping(string expression)
        {
            if (ModuleInstanceObject != null)
            {
                Composer.IModuleInstanceObject mioW = SDH.GetObjToWrite<Composer.IModuleInstanceObject>(ModuleInstanceObject.MetaObject.ProjectHandle, ModuleInstanceObject.MetaObject.ObjectGuid);
                if (mioW != null)
                {
                    using (CommitWrapper cm = new CommitWrapper(mioW.MetaObject))
                    {
                        // Same as set_io_channel_mapping, but the text is parsed by
                        // IoExpression.Parse into an expression connection.
                        SDH.CH.ModuleHelpers.ChangeIOMapping(IoExpression.Parse(expression), m_IoDecl, mioW, m_nProjMio);
                    }
                }
            }
        }
    }
}
