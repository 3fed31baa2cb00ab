using System;

using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// A marker row of the SFC comparison: the start or end of a macro, a branch or a branch segment. It
    /// stands for its element (null where that side has none) and pairs start and end by its guid.
    /// </summary>
    public class SFCTag : SFCElement
    {
        private SFCTagType _tagType;
        private Guid _guid;
        private ISFCElement _element;

        public SFCTag(SFCTagType tagType, Guid guid, ISFCElement element)
        {
            _tagType = tagType;
            _guid = guid;
            _element = element;
        }

        public SFCTagType TagType
        {
            get { return _tagType; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>The tagged macro, branch or segment.</summary>
        public new ISFCElement Element
        {
            get { return _element; }
        }

        /// <summary>The position of a tagged segment in its branch.</summary>
        public int Index { get; set; }

        public override void Accept(ISFCElementVisitor sfcvisitor)
        {
        }
    }

    /// <summary>One row of the SFC comparison.</summary>
    internal class SFCDiffItem : PELTELOR.ElreVia.ProjectCompare.IDiffItem
    {
        private object _leftItem;
        private object _rightItem;
        private PELTELOR.ElreVia.ProjectCompare.DiffState _diffState;

        internal SFCDiffItem(object leftItem, object rightItem, PELTELOR.ElreVia.ProjectCompare.DiffState diffState)
        {
            _leftItem = leftItem;
            _rightItem = rightItem;
            _diffState = diffState;
        }

        public object LeftItem
        {
            get { return _leftItem; }
        }

        public object RightItem
        {
            get { return _rightItem; }
        }

        public PELTELOR.ElreVia.ProjectCompare.DiffState DiffState
        {
            get { return _diffState; }
        }
    }
}
