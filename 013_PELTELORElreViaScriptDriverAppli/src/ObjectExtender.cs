/*
 * Attaches composer wrappers to script objects and script modules. For a script object, the
 * instance extender checks the kind of the underlying object. A module instance yields a
 * ScriptModuleInstanceObject, followed by whatever each composer plug-in extension supplies for
 * it. A module reference yields a ScriptModuleReferenceObject, and any other script object yields
 * the shared no-composer marker. The module extender asks the same extensions for extra objects
 * for a script module. Both extenders read one static extension list, which is filled from the
 * plug-in cache on first access and kept afterwards.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.Composer;

using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    [TypeGuid("{EA4B0F50-006A-414E-8A35-C5893240664A}")]
    public class ModuleInstanceObjectExtender : IObjectExtender
    {
        /// <summary>
        /// This is an iterator, so none of the type checks run until a caller enumerates it. For a
        /// module instance, the wrapper comes first and the extension results follow in cached-list
        /// order.
        /// </summary>
        public IEnumerable<object> GetExtensions<T>(IExtendedObject<T> extendedObject) where T : IBaseObject<T>
        {
            var scriptObj = extendedObject.BaseObject as IScriptObject;

            if (IsModuleInstanceObject(scriptObj))
            {
                yield return new ScriptModuleInstanceObject(scriptObj);
                foreach (var extension in ComposerExtensions)
                {
                    // Each extension receives the module instance object read from the script
                    // object, not the wrapper yielded above. A null result means that extension
                    // adds nothing.
                    var extended = extension.GetScriptObjectExtender(SDH.GetObjToRead<IModuleInstanceObject>(scriptObj));
                    if (extended != null)
                    {
                        foreach (var obj in extended)                        
                            yield return obj;                        
                    }
                }
            }
            else if (IsModuleReferenceObject(scriptObj))
            {
                yield return new ScriptModuleReferenceObject(scriptObj);
            }
            else
                // the object is a script object but not a module object
                yield return NoScriptApplicationComposerObject.SINGLETON;
                
        }

        /// <summary>
        /// Stays null until ComposerExtensions first runs; after that the list holds one instance
        /// per registered plug-in type.
        /// </summary>
        private static IList<IComposerExtension3> s_Extensions;

        public IEnumerable<Type> ExtendableTypes
        {
            get
            {
                // we want to extend all script object types
                yield return typeof(IScriptObject);
            }
            
        }

        static bool IsModuleInstanceObject(IScriptObject scriptObj)
        {
            return SDH.IsOfType<IModuleInstanceObject>(scriptObj);
        }

        static bool IsModuleReferenceObject(IScriptObject scriptObj)
        {
            return SDH.IsOfType<IModuleReferenceObject>(scriptObj);
        }

        /// <summary>
        /// The list is built only when the field is null, so plug-ins registered after the first
        /// access are not picked up.
        /// </summary>
        internal static IEnumerable<IComposerExtension3> ComposerExtensions
        {
            get
            {
                if (s_Extensions == null)
                {                    
                    s_Extensions = new List<IComposerExtension3>();
                    // Each returned guid names a plug-in type implementing IComposerExtension3,
                    // and each one is instantiated once below.
                    var guids = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IComposerExtension3).ToString(), null) as IList<Guid>;
                    foreach (var guid in guids)
                    {
                        s_Extensions.Add(SDH.CreateInstance<IComposerExtension3>(guid));
                    }
                }
                return s_Extensions;                
            }
        }
    }   

    [TypeGuid("{71F6329F-F8BD-45D7-BA5C-E267E256AADE}")]
    public class ModuleObjectExtender : IObjectExtender
    {
        /// <summary>
        /// Nothing in this class reads this field; GetExtensions uses the instance extender's
        /// shared list instead.
        /// </summary>
        public static  IEnumerable<IComposerExtension3> s_Extensions;
                
        public IEnumerable<Type> ExtendableTypes
        {
            get
            {
                yield return typeof(IScriptModule);   
            }            
        }

        /// <summary>
        /// A base object that is not an IScriptModule produces an empty sequence.
        /// </summary>
        public IEnumerable<object> GetExtensions<T>(IExtendedObject<T> extendedObject) where T : IBaseObject<T>
        {
            IScriptModule mod = extendedObject.BaseObject as IScriptModule;
            if (mod != null)
            {
                foreach (var extension in ModuleInstanceObjectExtender.ComposerExtensions)
                {                    
                    // The extensions receive the inner module held by the ScriptModule, not the
                    // script-facing wrapper.
                    var extended = extension.GetScriptModuleExtender((mod as ScriptModule).Module);                    
                    if (extended != null)
                    {
                        foreach (var obj in extended)                        
                            yield return obj;                        
                    }
                }                
            }           
        }        
    }

}
