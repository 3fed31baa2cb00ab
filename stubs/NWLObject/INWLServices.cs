// Part of the stand-in for the platform: the services of the network languages that part 111 offers
// to the editors and importers (element explorer, type provider, snippets, checker, diff comparer).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
    public enum NWLDisplayMode
    {
        FBD,
        LADDER,
        IL,
        Ld = LADDER,
        IEC61131_3 = LADDER
    }

    public enum TypeHandlingMode
    {
        Declaration,
        DeclarationFirst,
        Embedded,
        EmbeddedFirst,
        TypeFromBlockOrIOItm
    }

    [Flags]
    public enum SnippetParams
    {
        Default = 0
    }

    [Flags]
    public enum CheckingOptions
    {
        None = 0,
        AllowNoIds = 1
    }

    [Flags]
    public enum DiffComparerParams
    {
        None = 0,
        IgnoreDependencies = 1
    }

    public interface INWLElementExplorer
    {
        bool Find(long idToFind, INetwork inw);

        bool Find(long idToFind, INWLImplementationObject2 implObj);

        bool Find(INWLItem itemToFind, INetwork inw);

        bool Find(INWLItem itemToFind, INWLImplementationObject2 implObj);

        INWLItem Parent { get; }

        INWLItem ParentParent { get; }

        int IndexInParent { get; }

        int IndexInParentParent { get; }

        INetwork Network { get; }

        int NetworkItemIndex { get; }

        INWLItem Element { get; }
    }

    public interface INWLTypeProvider
    {
        void Initialize(int nProjectHandle, Guid obj);

        IIdentifierInfo[] GetOperandDeclarationInfo(IOperand iop);

        bool IsBoolean(IOperand iop, TypeHandlingMode mode);

        bool IsPureLadder(IBoxTree ibt, NWLDisplayMode dm, TypeHandlingMode mode, bool bFirst, string[] stLegacyBranches);

        bool Wired(IBoxTreeBox ibtb, NWLDisplayMode dm, TypeHandlingMode mode, bool bFirst, string[] legacyBranches);
    }

    public interface ISnippet
    {
        bool IgnoreErrors { get; set; }

        string GetSnippet(IBoxTree ibt);

        string GetSnippet(IBoxTree ibt, bool bErrors, bool bPositionPragmas, bool bImplicitVars, bool bIgnoreEnEno, bool bStopOnInstance);

        string GetSnippetIL(INetworkWithIL inwil, bool bErrors, bool bPositionPragmas);

        string GetSnippetIL(INetworkWithIL inwil, bool bErrors, bool bPositionPragmas, bool bImplicitVars);

        string GetSnippetIL(INetworkWithIL inwil, int iLineNum, bool bErrors, bool bPositionPragmas, bool bImplicitVars);
    }

    public interface ISnippet3 : ISnippet
    {
        void SetImplObject(INWLImplementationObject implObj);
    }

    public interface ISnippet6 : ISnippet3
    {
        ISequenceStatement GetStructuredSnippet(IBoxTree ibt, SnippetParams snippetParams);
    }

    public interface INWLChecker : INWLItemVisitor2
    {
        void Initialize(CheckingOptions options);

        bool Check(IBoxTree ibt);

        bool Check(INetwork inw);

        bool Check(INWLImplementationObject2 implObj);
    }

    public interface INWLDiffComparer
    {
        void Initialize(DiffComparerParams diffComparerParams);

        bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);

        int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
    }

    public interface IAttribute
    {
        string Name { get; }

        string Value { get; }
    }

    public interface IImplicitVariable
    {
        long Position { get; }

        string Name { get; }

        string Type { get; }

        IAttribute[] Attributes { get; }
    }
}
