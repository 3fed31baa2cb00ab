// Part of the stand-in for the platform: the reporter and handler types that scripts implement (or
// read) for the import and export calls of the projects script driver (part 039).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.PLCopenXML;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    /// <summary>Implemented by scripts to follow a PLCopenXML export.</summary>
    public interface IExportReporter
    {
        void error(IExtendedObject<IScriptObject> obj, string message);
        void warning(IExtendedObject<IScriptObject> obj, string message);
        void nonexportable(IExtendedObject<IScriptObject> obj);
        bool aborting { get; }
    }

    /// <summary>Implemented by scripts to follow a PLCopenXML import.</summary>
    public interface IImportReporter
    {
        void error(string message);
        void warning(string message);
        ConflictResolve resolve_conflict(IExtendedObject<IScriptObject> obj);
        void added(IExtendedObject<IScriptObject> obj);
        void replaced(IExtendedObject<IScriptObject> obj);
        void skipped(string objectname);
        bool aborting { get; }
    }

    /// <summary>Implemented by scripts to follow a native export.</summary>
    public interface INativeExportReporter
    {
        void skipped(string typeName, string serializableValueName);
        void warn(string message);
        void cancel(string message);
    }

    public enum NativeImportResolve
    {
        Skip,
        Overwrite,
        Cancel
    }

    /// <summary>The result of a native import.</summary>
    public enum NativeImportResult
    {
        Complete,
        CompleteWithErrors,
        CompleteButSomeObjectsWereSkipped,
        CompleteWithRemainingAffectingProjectChanges,
        Cancel
    }

    /// <summary>Decides whether an entry of a native import file is imported.</summary>
    public delegate bool NativeImportFilter(string name, Guid guid, string type, IList<object> path);

    /// <summary>Implemented by scripts to follow a native import.</summary>
    public interface INativeImportHandler
    {
        NativeImportResolve conflict(string name, IExtendedObject<IScriptObject> existingObject, Guid newGuid);
        void progress(string name, IExtendedObject<IScriptObject> obj, Exception exception);
        void skipped(IList<object> objectNames);
    }
}
