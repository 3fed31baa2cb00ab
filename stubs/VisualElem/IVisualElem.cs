// Part of the stand-in for the platform: the visual elements of a visualization (part 064, not
// built), as far as the text lists (part 034) check and update the texts of the elements.
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElemMember
    {
        object Value { get; set; }

        /// <summary>The id of the member's type node in the element's description tree.</summary>
        long Id { get; }
    }

    public interface IVisualElem
    {
        bool Selected { get; set; }

        System.Guid OwningObjectGuid { get; set; }

        System.Guid Identification { get; set; }

        string ElementName { get; }

        bool IsClicked(int x, int y);

        bool IsClickedToModify(int x, int y);

        bool IsClickedToEdit(int x, int y, ref System.Drawing.Rectangle rect);

        bool IsToUpdate(VisualUpdateFlags updateFlags);

        void GetRect(ref System.Drawing.Rectangle rect, bool bOriginal, bool bNormalize);

        void PaintSelection(System.Drawing.Graphics g);

        void Offset(int xOffset, int yOffset);

        IInputConfiguration InputConfiguration { get; }

        System.Windows.Forms.Cursor GetCursor(int x, int y, ref CursorState csState);

        string InstanceName { get; set; }

        /// <summary>The name of the element's type (e.g. "VisuFbElemAlarmTable").</summary>
        string TypeName { get; }

        bool Repaint { get; set; }

        /// <summary>The member of the element at a path (e.g. "m_StaticTexts.pstText"), null if it has none.</summary>
        IVisualElemMember GetVisualElemMember(string stPath);

        // The parts that the data server (part 005) reads of frame elements.
        bool IsFrame { get; }

        /// <summary>The visualizations that a frame element shows, null for another element.</summary>
        IVisualFrameInfo FrameInformation { get; }

        /// <summary>The tree of type nodes behind the element's properties.</summary>
        ITypeNodeTree DescriptionTree { get; }

        void Update(VisualUpdateFlags updateFlags);
        IInputConfiguration GetInputConfiguration(ITypeNodeTree tntAccording);
        string Text { get; }

        /// <summary>Sets the element up as an instance of the signature's element type.</summary>
        void Init(PELTELOR.ElreVia.Core.LanguageModel.ISignature signature, string stIdentifier, System.Guid owningObjectGuid);
    }

    public interface IVisualElem8 : IVisualElem
    {
        IVisualElemList GetSubElements();

        /// <summary>The member at the path; bCreate adds it with initValue where the element has none.</summary>
        IVisualElemMember GetVisualElemMember(string stPathForCRCCalculation, bool bCreate, object initValue);
        int Id { get; }
        IInputEvent[] InputEvents { get; }
        IVisualElem[] NestedElements { get; }
    }

    /// <summary>The paths of a localizable text member and of its text id member.</summary>
    public interface ILocalizableTextPaths
    {
        string TextPath { get; }
        string TextIDPath { get; }
    }

    public interface IVisualElem13 : IVisualElem8
    {
        ICollection<ILocalizableTextPaths> AdditionalLocalizableTexts { get; }

        /// <summary>The group element the element is nested in (null outside a group).</summary>
        IVisualElem NestedElementParent { get; set; }
    }

    public interface IVisualElemList : IEnumerable
    {
        int Count { get; }

        IVisualElem this[int nIndex] { get; }

        /// <summary>Appends the element; its index in the list.</summary>
        int Add(IVisualElem visualElem);
        IVisualElem GetVisualElem(int nIndex);
        void Insert(int nIndex, IVisualElem visualElem);
        void Remove(IVisualElem visualElem);
        void Update(VisualUpdateFlags updateFlags);
    }

    /// <summary>What an update of the elements of a list renews.</summary>
    public enum VisualUpdateFlags
    {
        Elements,
        /// <summary>The structure of the element (the data server, part 005, after reading a frame's description).</summary>
        VisualElemStructureUpdate,
        // Further members the visualization elements (part 064) use.
        VisualElemMembers = 200,
        TextAndTooltips = 201,
        Paint = 202,
        None = 203,
        FontDescription = 204,
        VUF_ELEMENTLAYOUT = 205,
        EmptyTextIds = 206,
        // Further members part 073 uses.
        RecalculateSize = 207,
        UpdateTextIds = 208,
        VU_IGNOREATTRIBUTES = 209,
        ResetAllCodegenFlags = 210,
        // Further members part 122 uses.
        RootTypeChanged = 211,
    }

    public interface IVisualElemList2 : IVisualElemList
    {
        void UpdateGlobalTextList(object globalTextListIn);

        void Update(VisualUpdateFlags updateFlags);
    }

    /// <summary>The elements of a list and of their sub-elements in one sequence.</summary>
    public interface IFlatVisualElementList : IEnumerable<IVisualElem>
    {
        void Initialize(IVisualElemList list);

        int Count { get; }

        IVisualElem this[int nIndex] { get; }
    }
}
