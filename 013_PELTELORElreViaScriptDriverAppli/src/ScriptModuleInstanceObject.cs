/*
 * Wraps a module instance object for script callers, exposing its name, module, declared
 * parameters, IOs, slots, instance references, top-level info, parent and ownership. The
 * constructor keeps the object together with its guid and project handle. If the held object has
 * lost its meta object, ModuleInstanceObject reads it again by handle and guid. The other members
 * go through that property, so they see the re-read object. Each list property builds new wrappers
 * on every call from the current metadata, pairing each declaration with the instance object.
 * Equality and hashing use the held module instance object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Composer;

using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    public class ScriptModuleInstanceObject : IScriptModuleInstanceObject, IScriptApplicationComposerObjectMarker, IEquatable<IScriptModuleInstanceObject>
    {
        /// <summary>
        /// The guid and handle are kept so the object can be fetched again later; the handle comes
        /// from casting to IScriptTreeObject, so the script object must support that interface.
        /// </summary>
        public ScriptModuleInstanceObject(IScriptObject scriptObject)
        {
            m_mio = SDH.GetObjToRead<IModuleInstanceObject>(scriptObject);
            m_gdMio = scriptObject.guid;
            m_nProjMio = ((IScriptTreeObject)scriptObject).handle;
        }

        public IModuleInstanceObject ModuleInstanceObject
        {
            get
            {
                // A null MetaObject is taken as the sign that the held reference is no longer
                // current. A null m_mio is returned as it is, with no reload.
                if (m_mio != null && ((IObject)m_mio).MetaObject == null)
                {
                    m_mio = SDH.GetObjToRead<IModuleInstanceObject>(m_nProjMio, m_gdMio);
                }
                return m_mio;
            }
        }

        public string name
        {
            get
            {
                return ModuleInstanceObject.InstanceName;
            }
        }

        public IExtendedObject<IScriptModule> module
        {
            get
            {
                // The module is created once and then cached. It is not rebuilt when
                // ModuleInstanceObject reloads the object, and it stays null while MetaData is
                // null.
                if (m_ScriptModule == null && (ModuleInstanceObject.MetaData != null))
                {
                    m_ScriptModule = ScriptModule.CreateScriptModule(ModuleInstanceObject.MetaData);
                }
                return m_ScriptModule;
            }
        }

        public IList<IScriptModuleParameterInstance> parameters
        {
            get
            {
                // The MetaData read below goes through ModuleInstanceObject, so it uses the
                // current object. Every call builds new wrapper
                // objects.
                if (module != null)
                {
                    return SDH.CreatePythonListOfTpye<IScriptModuleParameterInstance>(
                            from dcl in ModuleInstanceObject.MetaData.Params
                            select new ScriptModuleParameterInstance(dcl, this.ModuleInstanceObject));
                }
                else
                {
                    // Without module metadata, the list is created from null rather than from any
                    // declarations.
                    return SDH.CreatePythonListOfTpye<IScriptModuleParameterInstance>(null);
                }
            }
        }

        public IList<IScriptModuleIoInstance> ios
        {
            get
            {
                if (module != null)
                {
                    return SDH.CreatePythonListOfTpye<IScriptModuleIoInstance>(
                            from dcl in ModuleInstanceObject.MetaData.Ios
                            select new ScriptModuleIoInstance(dcl, this.ModuleInstanceObject));
                }
                else
                {
                    return SDH.CreatePythonListOfTpye<IScriptModuleIoInstance>(null);
                }
            }
        }

        public IList<IScriptModuleSlotInstance> slots
        {
            get
            {
                if (module != null)
                {
                    return SDH.CreatePythonListOfTpye<IScriptModuleSlotInstance>(
                            from dcl in ModuleInstanceObject.MetaData.Slots
                            select new ScriptModuleSlotInstance(dcl, this.ModuleInstanceObject));
                }
                else
                {
                    return SDH.CreatePythonListOfTpye<IScriptModuleSlotInstance>(null);
                }
            }
        }

        public IList<IScriptModuleInstRefInstance> inst_refs
        {
            get
            {
                if (module != null)
                {
                    return SDH.CreatePythonListOfTpye<IScriptModuleInstRefInstance>(
                            from dcl in ModuleInstanceObject.MetaData.InstanceRefs
                            select new ScriptModuleInstRefInstance(dcl, this.ModuleInstanceObject));
                }
                else
                {
                    return SDH.CreatePythonListOfTpye<IScriptModuleInstRefInstance>(null);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no module or when the metadata has no ToplevelInfo; otherwise
        /// it returns a new wrapper on every call.
        /// </summary>
        public IScriptModuleToplevelInfoInstance toplevel_info
        {
            get 
            {

                if (module != null)
                {
                    if (ModuleInstanceObject.MetaData.ToplevelInfo != null)
                    {
                        return new ScriptModuleToplevelInfoInstance(ModuleInstanceObject.MetaData.ToplevelInfo, this.ModuleInstanceObject);
                    }
                    else
                        return null;
                }
                else
                {
                    return null;
                }
            }
        }

        public IExtendedObject<IScriptObject> parent_instance
        {
            get
            {
                if (ModuleInstanceObject.Parent != null)  // Mio or Mro
                {
                    return (SDH.CreateScriptObject(ModuleInstanceObject.Parent.InstanceGuid, null));
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Both the parent slot and the parent must exist. The slot declaration is paired with the
        /// parent's instance object, not this one, which is read back through parent_instance.
        /// </summary>
        public IScriptModuleSlotInstance parent_slot
        {
            get
            {
                if (ModuleInstanceObject.ParentSlotObject != null && ModuleInstanceObject.Parent != null)
                {
                    IModuleInstanceObject parent_inst_obj = SDH.GetObjToRead<IModuleInstanceObject>(parent_instance.BaseObject);
                    return new ScriptModuleSlotInstance(ModuleInstanceObject.ParentSlotObject.Declaration, parent_inst_obj);
                }
                else
                    return null;                    
            }
        }
        
        /// <summary>
        /// Holds the last read module instance object; ModuleInstanceObject may replace it, and
        /// Equals and GetHashCode read it directly.
        /// </summary>
        IModuleInstanceObject m_mio;
        /// <summary>
        /// Project handle and guid from construction, used together to read the object again.
        /// </summary>
        int m_nProjMio;
        System.Guid m_gdMio;
        IExtendedObject<IScriptModule> m_ScriptModule;

        public bool is_submodule
        {
            get 
            {
                // The instance object is viewed as an IModuleConnection; an instance counts as a
                // submodule only when its ownership is Submodule.
                IModuleConnection conn = this.ModuleInstanceObject;
                return (conn.Ownership == ModuleConnectionType.Submodule);
            }
        }

        #region IScriptApplicationComposerObject


        public bool is_module_instance_object
        {
            get { 
                return true; 
            }
        }

        public bool is_module_reference_object
        {
            get { 
                return false; 
            }
        }

        #endregion

        #region IEquatable<IScriptModuleInstanceObject> Members

        /// <summary>
        /// Two instances of this class are equal when their held instance objects are equal. Any
        /// other implementation, or null, is checked with object reference equality.
        /// </summary>
        public bool Equals(IScriptModuleInstanceObject other)
        {
            if (other is ScriptModuleInstanceObject)
            {
                return this.m_mio.Equals((other as ScriptModuleInstanceObject).m_mio);
            }
            else
                return base.Equals(other);
        }

        #endregion

        #region Equals(object obj)
        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleInstanceObject && Equals((IScriptModuleInstanceObject)obj));
        } 
        #endregion

        /// <summary>
        /// The hash matches Equals because both use m_mio.
        /// </summary>
        public override int GetHashCode()
        {
            return m_mio.GetHashCode();
        }
    }

}
