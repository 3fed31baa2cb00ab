// Part of the stand-in for the platform: the declarations of the application composer's modules (a
// module, its parameters, I/Os, slots, instance references, variable arrays, top-level info, meta
// data, proxies) as the composer reads them from module declarations.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Composer
{
    [Flags]
    public enum EModuleDeclFlags
    {
        None = 0,
        DisableParametersPage = 1,
        DisableToplevelPage = 2
    }

    public enum EModuleIo
    {
        eInput,
        eOutput
    }

    public enum ESlotOwnership
    {
        eSO_SubModule,
        eSO_Reference,
        /// <summary>A top-level instance, in no slot.</summary>
        eSO_None,

        // Further spellings used by the parts.
        Own = eSO_SubModule, Owned = eSO_SubModule, Static = eSO_SubModule, Reference = eSO_Reference
    }

    public enum ESlotType
    {
        eST_Single,
        eST_Multi,
        /// <summary>A slot that modules of the repository are connected to (part 009 offers modules only for these;
        /// in the stand-in's declarations a slot with "Connectable := TRUE;").</summary>
        ConnectableSlot
    }

    public enum EInstRefType
    {
        eIRT_Single,
        eIRT_Multi
    }

    public enum EStandardTask
    {
        eTask_High,
        eTask_Medium,
        eTask_Low
    }

    /// <summary>A reference to a text of a text list.</summary>
    public interface ITextRef
    {
        string TextlistName { get; }
        string Id { get; }
    }

    public interface IModule
    {
        string ModuleName { get; }
        IList<IModuleParamDecl> Params { get; }
        IList<IModuleIoDecl> Ios { get; }
        IList<IModuleSlotDecl> Slots { get; }
        IList<IModuleInstRefDecl> InstanceRefs { get; }
        IList<IModuleVarArray> VarArrays { get; }
        IModuleToplevelInfo ToplevelInfo { get; }
        IModuleMetaData MetaData { get; }
        IList<IModuleProxyDecl> ProxyDecls { get; }
        IDecl FBDeclaration { get; }
        EModuleDeclFlags Flags { get; }
        /// <summary>The declaration that the extension's creator with this id reads from the module, or null.</summary>
        IExtensionDecl GetExtensionDecl(string stId);
    }

    public interface IModuleParamDecl
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        string InitialValue { get; }
        string Type { get; }
        string VarPath { get; }
    }

    public interface IModuleParamDecl3 : IModuleParamDecl
    {
        string Min { get; }
        string Max { get; }
    }

    public interface IModuleIoDecl
    {
        string Id { get; }
        string DisplayName { get; }
        string Description { get; }
        EModuleIo Dir { get; }
        string Type { get; }
        string VarPath { get; }
    }

    public interface IModuleSlotDecl
    {
        string Id { get; }
        string Role { get; }
        ESlotOwnership Ownership { get; }
        ESlotType SlotType { get; }
        IDecl Type { get; }
        string VarPath { get; }
        string ArraySizeVarPath { get; }
        string InstPrefix { get; }
        int MinConnections { get; }
        int MaxConnections { get; }
        IList<string> Pragmas { get; }
    }

    public interface IModuleSlotDecl2 : IModuleSlotDecl
    {
        string DefaultInstName { get; }
    }

    public interface IModuleInstRefDecl
    {
        string Id { get; }
        string Description { get; }
        EInstRefType InstRefType { get; }
        IDecl Type { get; }
        bool IsInterfaceType { get; }
        string VarPath { get; }
        string ArraySizeVarPath { get; }
        int MinConnections { get; }
        int MaxConnections { get; }
    }

    public interface IModuleVarArray
    {
        string Id { get; }
        string InstanceName { get; }
        IDecl Type { get; }
        string VarPath { get; }
        string ArraySizeVarPath { get; }
        IList<string> Pragmas { get; }
    }

    public interface IModuleMetaData
    {
        string Description { get; }
        string Category { get; }
        string InstPrefix { get; }
        /// <summary>The module's icon in the composer's views.</summary>
        System.Drawing.Icon SmallIcon { get; }
    }

    public interface IModuleMetaData2 : IModuleMetaData
    {
        string DefaultInstName { get; }
    }

    public interface IModuleStandardTaskInfo
    {
        string Name { get; }
        EStandardTask Flags { get; }
        string Description { get; }
    }

    public interface IModuleCustomTaskInfo
    {
        string MethodName { get; }
        int Priority { get; }
        TimeSpan Interval { get; }
        EStandardTask Flags { get; }
    }

    public interface IModuleToplevelInfo
    {
        string GVLName { get; }
        string DefaultHome { get; }
        IList<string> Pragmas { get; }
        IList<IModuleCustomTaskInfo> CustomTasks { get; }
        IModuleStandardTaskInfo GetStandardTaskinfo(EStandardTask task);
    }

    public interface IModuleProxyDecl
    {
        string Id { get; }
        IDecl FBDecl { get; }
    }

    /// <summary>What an extension reads from a module declaration (its sections).</summary>
    public interface IExtensionDecl
    {
    }
}
