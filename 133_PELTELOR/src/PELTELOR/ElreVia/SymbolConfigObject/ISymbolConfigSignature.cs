using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// A POU or data type of a symbol configuration with the variables chosen from it.
    /// </summary>
    public interface ISymbolConfigSignature
    {
        string Name { get; }
        string SignatureName { get; }
        string LibraryId { get; }
        Guid SignatureGuid { get; }
        IList<ISymbolConfigVariable> Variables { get; }
        ISymbolConfigVariable CreateVariable(string stName, string stType, SymbolAccess access, SymbolAccess maxAccess, PELTELOR.ElreVia.Core.LanguageModel.Operator varType);
    }

    /// <summary>
    /// A variable of a symbol configuration and the access that its symbol gives.
    /// </summary>
    public interface ISymbolConfigVariable
    {
        string Name { get; }
        string Type { get; }
        SymbolAccess Access { get; }
        SymbolAccess MaximalAccess { get; }
        PELTELOR.ElreVia.Core.LanguageModel.Operator VariableType { get; }
    }

    public interface ISymbolConfigVariable2 : ISymbolConfigVariable
    {
        string Comment { get; }
        bool ExportedViaAttribute { get; }
        SymbolAccess AttributeAccess { get; }
        string TypeLibraryId { get; }
        string FullQualifiedBaseType { get; }
    }

    /// <summary>
    /// The access of a symbol. The values below Indeterminate are ordered from the least to the
    /// most access (the smaller one wins where the attributes and the editor both give one); Read
    /// and Write combine to ReadWrite.
    /// </summary>
    public enum SymbolAccess
    {
        None = 0,
        Read = 1,
        ReadAccessOnly = Read,
        Write = 2,
        WriteAccessOnly = Write,
        ReadWrite = 3,
        Indeterminate = 4,
        Hide,
        Error,
        Disabled,
        Void,
        ReadOnConfiguration
    }

    /// <summary>
    /// Gives the namespace of a library's symbols.
    /// </summary>
    public interface INamespaceDerivation
    {
        string[] GetNamespace(string stLibId);
    }

    public interface INamespaceDerivation2 : INamespaceDerivation
    {
        string[] GetNamespace(string stLibId, bool bCheckVersion);
    }

    public interface ISymbolConfigObject2 : ISymbolConfigObject
    {
        bool AddAlternateXMLDirectory(string stPath);
        bool RemoveAlternateXMLDirectory(string stPath);
        bool GetAlternateXMLDirectories(out string[] stPaths);
    }

    public interface ISymbolConfigObject3 : ISymbolConfigObject2
    {
        /// <summary>False where the configuration is generated as an application of its own.</summary>
        bool SymbolConfigWithinApplication { get; }
    }

    public interface ISymbolConfigObject4 : ISymbolConfigObject3
    {
        INamespaceDerivation CreateNamespaceDerivation();
    }

    public interface ISymbolConfigObject5 : ISymbolConfigObject4
    {
    }
}
