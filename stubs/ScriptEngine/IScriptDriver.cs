// Part of the stand-in for the platform: the extension points of the script engine. Script drivers
// ([TypeGuid] classes) give scripts their objects; object extenders add views to the objects that
// scripts see (part 042 finds both through the plug-in cache).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ScriptEngine
{
    public interface IScriptDriver
    {
        /// <summary>Called once for each executor that loads the drivers.</summary>
        void OnDriverLoad(IScriptExecutor executor);
    }

    /// <summary>An object that scripts see together with the extensions of its type.</summary>
    public interface IBaseObject<T> where T : IBaseObject<T>
    {
        IExtendedObject<T> Extender { get; }
    }

    public interface IExtendedObject<T> where T : IBaseObject<T>
    {
        T BaseObject { get; }

        /// <summary>The extensions that the object extenders give for the base object.</summary>
        IEnumerable<object> Extensions { get; }
    }

    public interface IObjectExtender
    {
        /// <summary>The base object types whose objects this extender extends.</summary>
        IEnumerable<Type> ExtendableTypes { get; }

        IEnumerable<object> GetExtensions<T>(IExtendedObject<T> extendedObject) where T : IBaseObject<T>;
    }
}
