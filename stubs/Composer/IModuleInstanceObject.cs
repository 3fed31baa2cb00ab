// Part of the stand-in for the platform: the module instance object of the application composer
// (objects under the module view of a project).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    /// <summary>An instance of a module: its declaration, its values and its place in the tree.</summary>
    public interface IModuleInstance
    {
        Guid InstanceGuid { get; }
        string InstanceName { get; }
        /// <summary>The module declaration the instance is made of (null when the repository has no such module).</summary>
        IModule MetaData { get; }
        /// <summary>Set for top-level instances only.</summary>
        IModuleInstanceToplevelInfo ToplevelInfo { get; }
        /// <summary>The instance that owns this one's slot, or null for a top-level instance.</summary>
        IModuleInstance Parent { get; }
        IModuleSlotObject ParentSlotObject { get; }
        IList<ISlotInstance> Slots { get; }
        IList<IParamValue> ParameterValues { get; }
        IList<IIoMapping> IoMapping { get; }
        IList<IModuleInstRef> InstReferences { get; }
        /// <summary>The qualified name of the instance's module ('.' separated).</summary>
        string ModulePath { get; }
    }

    /// <summary>How a module is connected to the slot that holds it.</summary>
    public interface IModuleConnection
    {
        ESlotOwnership Ownership { get; }
        /// <summary>The connected module instance.</summary>
        IModuleInstance Target { get; }
    }

    /// <summary>The ownership kinds of a connection.</summary>
    public static class ModuleConnectionType
    {
        public const ESlotOwnership Submodule = ESlotOwnership.eSO_SubModule;
        public const ESlotOwnership Reference = ESlotOwnership.eSO_Reference;
    }

    public interface IModuleInstanceObject : IObject, PELTELOR.ElreVia.DeviceObject.IModuleInstanceObject, IModuleInstance, IModuleConnection
    {
        IModuleInstanceToplevelInfoW ToplevelInfoW { get; }
        void SetParamValue(IParamValue value);
        void RemoveParamValue(string stDeclId);
        void SetIoMapping(IIoMapping mapping);
        void RemoveIoMapping(string stDeclId);
        /// <summary>Replaces the instances referenced under the reference's declaration id.</summary>
        void SetReferencedInstances(IModuleInstRef instRef);
        /// <summary>The data an extension (by its prefix) keeps with the instance under the data id, or null.</summary>
        IInstanceData GetInstanceData(string stPrefix, string stDataId);
    }

    public interface IModuleInstanceToplevelInfo
    {
        /// <summary>The home set for the instance, or null where the declared default applies.</summary>
        string HomeLocation { get; }
        string GetTaskName(EStandardTask task);
    }

    public interface IModuleInstanceToplevelInfoW : IModuleInstanceToplevelInfo
    {
        void SetHomeLocation(string stHome);
        void SetTaskName(EStandardTask task, string stTaskName);
    }

    /// <summary>A slot of an instance, with the modules connected to it.</summary>
    public interface ISlotInstance
    {
        string SlotId { get; }
        IList<IModuleConnection> Modules { get; }
    }

    public interface ISlotInstance2 : ISlotInstance
    {
        /// <summary>The slot object in the project.</summary>
        Guid InstanceGuid { get; }
    }

    /// <summary>The project object of a slot below its instance.</summary>
    public interface IModuleSlotObject : IObject, PELTELOR.ElreVia.DeviceObject.IModuleSlotObject, ISlotInstance2
    {
        string SlotId { get; }
        IModuleSlotDecl Declaration { get; }
        /// <summary>The sub-modules and references below the slot, in order.</summary>
        IList<IModuleConnection> Modules { get; }
        int NumConnections { get; }
        /// <summary>The place of the object among the slot's children, or -1.</summary>
        int GetChildIndex(Guid objectGuid);
    }

    public interface IModuleSlotObject2 : IModuleSlotObject
    {
    }

    /// <summary>A reference below a slot to an instance elsewhere.</summary>
    public interface IModuleReferenceObject : IObject, PELTELOR.ElreVia.DeviceObject.IModuleReferenceObject, IModuleConnection
    {
        string TargetPath { get; }
    }

    public interface IParamValue
    {
        string DeclId { get; }
        string Value { get; }
    }

    public interface IModuleInstRef
    {
        string DeclId { get; }
        IList<string> Instances { get; }
    }
}
