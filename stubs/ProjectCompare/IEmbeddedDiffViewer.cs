// Part of the stand-in for the platform: the embedded diff viewers of the project compare (PELTELOR.ElreVia.ProjectCompare),
// the states of their differences and acceptions, and their factories.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>What differs between the two sides of a compared item.</summary>
    [Flags]
    public enum DiffState
    {
        Nothing = 0,
        None = Nothing,
        Added = 1,
        Deleted = 2,
        Changed = 4,
        Name = 8,
        Object = 16,
        Properties = 32,
        Folder = 64,
        AccessRights = 128,
        DifferentContent = 256,
        MoveChange = 512,
        Addition = Added,
        Deletion = Deleted,
        Change = Changed,
        Same = Nothing,
        Inserted = Nothing,
        Removed = Deleted,
        AddedRight = Added,
        DeletedRight = Deleted,
        /// <summary>The library manager compare's (part 083) name of Nothing.</summary>
        Equal = Nothing
    }

    /// <summary>Whether a difference is taken over (in a project: its content, folder, access rights, properties).</summary>
    [Flags]
    public enum AcceptState
    {
        Neutral = 0,
        NotNeeded = Neutral,
        Content = 1,
        Folder = 2,
        AccessRights = 4,
        Properties = 8,
        Accepted = Content | Folder | AccessRights | Properties,
        Rejected = 16,
        Nothing = 32,
        AcceptLeft = Neutral,
        Left = Neutral,
        Unselected = Neutral,
        AcceptRight = Accepted,
        Right = Accepted,
        Selected = Accepted,
        /// <summary>The library manager compare's (part 083) name of a row not taken over.</summary>
        Pending = Neutral
    }

    /// <summary>How a viewer shows the differences.</summary>
    [Flags]
    public enum DiffDisplayMode
    {
        Text = 1,
        Graphical = 2,
        SingleColumn = 4,
        DoubleColumn = 8,
        All = Text | Graphical | SingleColumn | DoubleColumn
    }

    public interface IEmbeddedDiffViewer
    {
        void UpdateContents(bool bOpposeChanges);

        void Finish(bool bCommit);

        Control EmbeddedControl { get; }

        Control[] Panes { get; }

        bool CanNextDiff { get; }

        void NextDiff();

        bool CanPreviousDiff { get; }

        void PreviousDiff();

        bool CanAcceptBlock { get; }

        void AcceptBlock();

        bool CanAcceptSingle { get; }

        void AcceptSingle();

        bool CanAcceptProperties { get; }

        void AcceptProperties();

        bool CanOpposeChanges { get; }

        string LeftLabel { get; }

        string RightLabel { get; }

        bool CanHandleIgnoreWhitespace { get; }

        bool CanHandleIgnoreComments { get; }

        bool CanHandleIgnoreProperties { get; }

        int AdditionsCount { get; }

        int DeletionsCount { get; }

        int ChangesCount { get; }

        bool IsDirty();
    }

    public interface IEmbeddedDiffViewer2 : IEmbeddedDiffViewer
    {
        void SetAllAcceptStates(AcceptState acceptState);

        AcceptState? CurrentAcceptState { get; }

        DiffState? CurrentDiffState { get; }

        bool IsEverythingAccepted();

        void SetBlockAcceptState(AcceptState state);

        void SetSingleAcceptState(AcceptState state);

        DiffDisplayMode CurrentDisplayMode { get; }

        DiffDisplayMode SupportedDisplayModes { get; }

        void SetDisplayMode(DiffDisplayMode mode);

        int? GetAcceptionCount(DiffState state);
    }

    public interface IEmbeddedDiffViewerFactory
    {
        bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);

        IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel);
    }

    /// <summary>Reorders or edits the list of diff viewer factories offered for an object type.</summary>
    public interface ICustomizedEmbeddedDiffViewerFactorySelector
    {
        void EditEmbeddedDiffViewerFactoryList(LList<Guid> factoryGuids, Type objectType, Type[] embeddedObjectTypes);
    }
}
