// Part of the stand-in for the platform: project converters (import of foreign projects), their
// factories and the registry of part 132, and project sources (objects handed to a new project).
using System;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.Core.Objects
{
    public enum ProjectConversionResult
    {
        Succeeded,
        Failed,
        Canceled
    }

    public interface IProjectConverter
    {
        ProjectConversionResult Import(int nProjectHandle, Stream stream, string stStreamName);
    }

    /// <summary>An object told after its project was converted (no converter runs in the stand-in).</summary>
    public interface IProjectConverterListener
    {
        void NotifyConverted(IProjectConverter converter, int nProjectHandle);
    }

    /// <summary>The kind of project that a converter makes.</summary>
    public enum ProjectType
    {
        Standard,
        Library,
        Other
    }

    public interface IProjectConverterFactory
    {
        Guid FactoryGuid { get; }
        string Name { get; }
        /// <summary>The files it converts, as "Description|patterns|Description|patterns".</summary>
        string FileFilter { get; }
        ProjectType ProjectType { get; }
        IProjectConverter Create();
    }

    public class ProjectBeforeImportEventArgs : EventArgs
    {
        public ProjectBeforeImportEventArgs(IProjectConverter converter, int nProjectHandle) { Converter = converter; ProjectHandle = nProjectHandle; }
        public IProjectConverter Converter { get; private set; }
        public int ProjectHandle { get; private set; }
    }

    public class ProjectAfterImportEventArgs : ProjectBeforeImportEventArgs
    {
        public ProjectAfterImportEventArgs(IProjectConverter converter, int nProjectHandle, Exception exProblem) : base(converter, nProjectHandle) { Problem = exProblem; }
        public Exception Problem { get; private set; }
    }

    public delegate void ProjectBeforeImportEventHandler(object sender, ProjectBeforeImportEventArgs e);
    public delegate void ProjectAfterImportEventHandler(object sender, ProjectAfterImportEventArgs e);

    public interface IProjectConverterFactoryManager
    {
        IProjectConverterFactory[] Factories { get; }
        IProjectConverterFactory GetFactory(Guid factoryGuid);
    }

    public interface IProjectConverterFactoryManager2 : IProjectConverterFactoryManager
    {
        void RaiseBeginProjectConversion(IProjectConverter converter, int nProjectHandle);
        void RaiseEndProjectConversion(IProjectConverter converter, int nProjectHandle, Exception exProblem);
        event ProjectBeforeImportEventHandler BeforeProjectConversion;
        event ProjectAfterImportEventHandler AfterProjectConversion;
    }

    [Flags]
    public enum ProjectSourceFlags
    {
        None = 0,
        LazyLoad = 1,
        Temporary = 2,
        Writeable = 4,
        DeferProjectLoadedEvent = 8
    }

    /// <summary>One object that a project source offers, with its children.</summary>
    public interface IProjectSourceNode
    {
        Guid ObjectGuid { get; }
        string Name { get; }
        Type ObjectType { get; }
        Type[] EmbeddedObjectTypes { get; }
        IProjectSourceNode Parent { get; }
        IEnumerable<IProjectSourceNode> ChildNodes { get; }
        bool Accessed { get; }
        IObject GetObject();
        IObjectProperty[] GetProperties();
        void MarkAsTaken();
    }

    public class ObjectTakeOverRequiredEventArgs : EventArgs
    {
        public ObjectTakeOverRequiredEventArgs(IProjectSourceNode node) { Node = node; }
        public IProjectSourceNode Node { get; private set; }
    }

    /// <summary>The objects that a new project is filled from.</summary>
    public interface IProjectSource : IDisposable
    {
        ProjectSourceFlags Flags { get; }
        IEnumerable<IProjectSourceNode> RootObjects { get; }
        IProjectSourceNode this[Guid objectGuid] { get; }
        bool HasUntakenObjects { get; }
        bool PushOneUntakenObject();
        event EventHandler<ObjectTakeOverRequiredEventArgs> ObjectTakeOverRequired;
    }
}
