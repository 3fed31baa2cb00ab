// Part of the stand-in for the platform: the helper class of the application composer
// ({301A10D0-...}) that the composer hands to its extensions and script drivers: the module helpers
// (repository, adding instances, I/O mappings), the generator helpers and the compile helpers.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    public interface IComposerHelper
    {
        IModuleHelpers ModuleHelpers { get; }
        IGeneratorHelpers GeneratorHelpers { get; }
        ICompileHelpers CompileHelpers { get; }
        /// <summary>Makes the specs of an extension's sections (an IDefSpecFactory2).</summary>
        IDefSpecFactory DefSpecFactory { get; }
        IDefTypeFactory DefTypeFactory { get; }
    }

    public interface IModuleRepository
    {
        IList<IModule> AllModules { get; }
        /// <summary>The modules that can be instantiated at top level.</summary>
        IList<IModule> ToplevelModules { get; }
        /// <summary>The module of the qualified name (case ignored), or null.</summary>
        IModule Find(string stQualifiedName);
    }

    public interface IModuleHelpers
    {
        IModuleRepository GetModuleRepository();
        Guid AddSubModuleAtIndex(string stInstanceName, IModule module, int nIndex, IModuleSlotObject slot, IMetaObjectStub parentStub);
        Guid AddReferenceToModule(IModuleInstanceObject target, int nIndex, IModuleSlotObject slot, IMetaObjectStub parentStub);
        /// <summary>Sets the connection of the I/O on the instance (opened for modification by the caller).</summary>
        void ChangeIOMapping(IIoConnection connection, IModuleIoDecl decl, IModuleInstanceObject mio, int nProjectHandle);
        /// <summary>Whether the instance may be connected to the slot (its module's block is or implements the slot's type).</summary>
        bool IsCompatibleModuleInstance(bool bEditable, IModuleSlotObject slot, IModuleInstanceObject mio);
    }

    public interface IModuleHelpers2 : IModuleHelpers
    {
        /// <summary>Adds a top-level instance of the module to the primary project; Guid.Empty if none was added.</summary>
        Guid AddToplevelModule(string stInstanceName, IModule module);
        /// <summary>The path of instance names from one instance to another, '/' separated, or null.</summary>
        string GetRelativePath(IModuleInstanceObject from, IModuleInstanceObject to);
    }

    public interface IModuleHelpers3 : IModuleHelpers2
    {
    }

    public interface IGeneratorHelpers
    {
        string GetQualifiedModulePath(int nProjectHandle, IModule module);
        /// <summary>The IEC path of the instance's function block (the instance names from the top, '.' separated).</summary>
        string GetInstFBPath(IModuleRepository repository, IModuleInstance instance, bool bQualified);
    }

    public interface ICompileHelpers
    {
        ICompileInfo GetCompileInfo();
    }
}
