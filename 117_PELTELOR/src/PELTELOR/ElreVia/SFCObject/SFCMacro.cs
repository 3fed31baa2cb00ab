/*
 * A macro element that owns one segment, created with the macro and not replaced here. Setting the
 * macro's Id also makes it the segment's IdParent, and GetSegment returns that same segment
 * object.
 */
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
    [TypeGuid("{AB40CF8E-1FE8-43b9-AAC3-2242E32C7F9E}")]
    [StorageVersion("3.3.0.0")]
    public class SFCMacro : SFCElement, ISFCMacro
    {
        [DefaultDuplication(DuplicationMethod.AlwaysUseDefault)]
        [DefaultSerialization("Segment")]
        [StorageVersion("3.3.0.0")]
        protected SFCSegment _segment = new SFCSegment();


        public override long Id
        {
            set
            {
                base.Id = value;
                // The segment gets the Id as read back through the getter, not the raw value.
                _segment.IdParent = this.Id;
            }
            get
            {
                return base.Id;
            }
        }

        #region ISFCMacro methods

        public ISFCSegment GetSegment()
		{
			return _segment;
		}

        #endregion

        public override void Accept(ISFCElementVisitor sfcvisitor)
        {
            sfcvisitor.VisitMacro(this);
        }
    }
}
