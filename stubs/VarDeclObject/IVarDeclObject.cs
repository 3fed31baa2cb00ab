// Part of the stand-in for the platform: the declaration part of a POU or data type (part 077
// VarDeclObject implements it), and the variable declarations that are added to it.
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.VarDeclObject
{
    /// <summary>The VAR block of a declaration (one name a scope: Auto Declare lists the names).</summary>
    public enum VarDeclarationScope
    {
        Unknown,
        Local,
        Input,
        Output,
        InOut,
        Global,
        External,
        Temp,
        GlobalConfig,
        GlobalAccess
    }

    [System.Flags]
    public enum VarDeclarationFlags
    {
        Constant = 1,
        Retain = 2,
        Persistent = 4,

        Const = Constant
    }

    /// <summary>A variable to declare: the text of each part (null or blank where it has none).</summary>
    public interface IVarDeclaration
    {
        VarDeclarationScope Scope { get; }
        string Name { get; }
        string Type { get; }
        string InitValue { get; }
        string Address { get; }
        string Comment { get; }
        VarDeclarationFlags Flags { get; }
    }

    public interface IVarDeclaration2 : IVarDeclaration
    {
        /// <summary>The pragmas written before the declaration, each one line.</summary>
        string[] Pragmas { get; }
    }

    public interface IVarDeclaration3 : IVarDeclaration2
    {
        /// <summary>An implicit variable (its name may hold several underlines in a row).</summary>
        bool Implicit { get; }

        /// <summary>The name is an instance path (a.b.c), not a plain identifier.</summary>
        bool InstancePath { get; }
    }

    public interface IVarDeclObject : ILanguageModelSnippetProvider, PELTELOR.ElreVia.Core.Objects.IEmbeddedObject
    {
        /// <summary>Adds the declaration to its VAR block (a new block where none fits); throws
        /// where a check of it fails.</summary>
        void Declare(IVarDeclaration declaration);

        /// <summary>The error of the property ("Scope", "Name", "Type", ...) of the declaration,
        /// null where it is right.</summary>
        string CheckVarDeclaration(IVarDeclaration declaration, string stProperty);

        /// <summary>The header follows the owner's new name.</summary>
        void HandleRenamed();
    }

    public interface IVarDeclObject2 : IVarDeclObject
    {
        /// <summary>Removes the identifier's declaration; false where it isn't declared.</summary>
        bool RemoveDeclaration(string stIdentifier);

        /// <summary>Puts the declaration in the place of the identifier's; false where it isn't declared.</summary>
        bool ReplaceDeclaration(string stIdentifier, IVarDeclaration declaration);
    }

    /// <summary>A declaration held as text.</summary>
    public interface ITextVarDeclObject : IVarDeclObject
    {
        ITextDocument TextDocument { get; }
    }
}
