// Part of the stand-in for the platform: the extension points of the application composer. An
// extension ([TypeGuid] class) adds declaration sections to modules (its declaration creators read
// them), sub-editors and data to module instances, generators, and views for scripts.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Composer
{
    public interface IComposerExtension
    {
        IEnumerable<IInsertDeclSpec> InsertDeclSpecs { get; }
        void SetDefaultModuleInstanceData(ISec defSec, IModuleInstanceObject mio);
    }

    public interface IComposerExtension2 : IComposerExtension
    {
        string ExtensionPrefix { get; }
        IModuleInstanceSubeditorFactory[] SubeditorFactories { get; }
        IModuleInstanceDataFactory[] InstanceDataFactories { get; }
        IGeneratorFactory[] GeneratorFactories { get; }
        /// <summary>The sections the extension declares and the creators that read them; null if none.</summary>
        IDeclSpec DeclSpec { get; }
        void SetComposerHelperClass(IComposerHelper helperClass);
    }

    public interface IComposerExtension3 : IComposerExtension2
    {
        IEnumerable<object> GetScriptObjectExtender(IModuleInstanceObject mio);
        IEnumerable<object> GetScriptModuleExtender(IModule md);
    }

    public interface IModuleInstanceSubeditorFactory
    {
        Guid SubeditorGuid { get; }
        string GetDisplayName(IModuleInstanceObject mio);
        /// <summary>Whether the instance's editor shows this sub-editor.</summary>
        bool IsVisible(IModuleInstanceObject mio);
        IModuleInstanceSubeditor Create();
        string GetPositionText(IModuleInstanceObject mio, uint uiPosition);
        int ComparePositions(uint uiPosition1, uint uiPosition2);
    }

    public interface IModuleInstanceDataFactory
    {
    }

    /// <summary>A generator that the composer's generate run creates and runs.</summary>
    public interface IGeneratorFactory
    {
        string Name { get; }
        IGenerator CreateGenerator();
    }

    public interface IGenerator
    {
        /// <summary>Generates for the module instances of the project.</summary>
        void Generate(int nProjectHandle);
    }

    /// <summary>A generator factory whose generators have settings, which the composer keeps.</summary>
    public interface IGeneratorFactory2 : IGeneratorFactory
    {
        /// <summary>New settings with their defaults.</summary>
        IGeneratorSettings CreateSettings();
        IGeneratorSettingsEditor CreateSettingsEditor();
    }

    /// <summary>A generator that the generate run hands the settings that the composer keeps for it.</summary>
    public interface IGenerator2 : IGenerator
    {
        void Generate(int nProjectHandle, IGeneratorSettings settings);
    }

    public interface IInsertDeclSpec
    {
    }

    public interface IDeclSpec
    {
        IList<IExtensionDeclCreator> Creators { get; }
    }

    /// <summary>Reads the extension's declaration from a module declaration.</summary>
    public interface IExtensionDeclCreator
    {
        string Id { get; }
        IExtensionDecl Read(IMDecl mdcl);
    }

    /// <summary>A module declaration as written: the module, the function block implementing it, its sections.</summary>
    public interface IMDecl
    {
        string Name { get; }
        IDecl ImplementedBy { get; }
        IList<ISec> Secs { get; }
        /// <summary>The sections as the entries of the declaration.</summary>
        IList<ISec> Sections { get; }
        /// <summary>The declaration this one imports, or null.</summary>
        IMDecl Imports { get; }
    }

    /// <summary>A section "SEC Name [: Target] ... END_SEC" with its definitions and sub-sections.</summary>
    public interface ISec : IEntry2
    {
        string Name { get; }
        string Target { get; }
        IList<IDef> Defs { get; }
        IList<ISec> Secs { get; }
        ISecSyn SecSyn { get; }
        /// <summary>The definitions and sub-sections in the order written.</summary>
        IList<IEntry> Entries { get; }
    }

    /// <summary>A definition "Name := Value;" of a section.</summary>
    public interface IDef : IEntry2
    {
        string Name { get; }
        string Value { get; }
        IDefSyn DefSyn { get; }
    }
}
