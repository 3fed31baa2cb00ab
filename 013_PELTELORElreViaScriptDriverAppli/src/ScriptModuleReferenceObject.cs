/*
 * Wraps a module reference object for script callers, exposing its target as a script object and
 * its target path. The reference object is read once in the constructor and is not refreshed. The
 * wrapper always reports itself as a module reference. Equality and hashing delegate to the held
 * reference object.
 */
using System;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine;

using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    public class ScriptModuleReferenceObject : IScriptModuleReferenceObject, IScriptApplicationComposerObjectMarker, IEquatable<IScriptModuleReferenceObject>
    {
        private IModuleReferenceObject m_mro;

        public ScriptModuleReferenceObject(IScriptObject scriptObj)
        {
            m_mro = SDH.GetObjToRead<IModuleReferenceObject>(scriptObj);
        }


        public IExtendedObject<IScriptObject> target
        {
            get
            {
                // The script object is built from the target's instance guid; when the reference
                // has no target, null is returned.
                if(m_mro.Target != null)
                {
                    // Target is function instance or module
                    return (SDH.CreateScriptObject(m_mro.Target.InstanceGuid, null));
                }
                else
                    return null;
            }
        }

        public string target_path
        {
            get
            {
                // The path comes straight from the reference object, so it is available even when
                // target is null.
                return m_mro.TargetPath;
            }
        }

        #region IScriptApplicationComposerObject

        public bool is_module_instance_object
        {
            get { return false; }
        }

        public bool is_module_reference_object
        {
            get { return true; }
        }

        #endregion

        #region IEquatable<IScriptModuleReferenceObject> Members

        /// <summary>
        /// Two instances of this class are equal when their held reference objects are equal. Any
        /// other implementation, or null, is compared by reference.
        /// </summary>
        public bool Equals(IScriptModuleReferenceObject other)
        {
            if (other is ScriptModuleReferenceObject)
            {
                return this.m_mro.Equals((other as ScriptModuleReferenceObject).m_mro);
            }
            else
                return base.Equals(other);
        }

        #endregion

        #region Equals(object obj)
        public override bool Equals(object obj)
        {
            return (obj is IScriptModuleReferenceObject && Equals((IScriptModuleReferenceObject)obj));
        } 
        #endregion

        /// <summary>
        /// Kept consistent with Equals by hashing the same field.
        /// </summary>
        public override int GetHashCode()
        {
            return m_mro.GetHashCode();
        }

       
    }
}
