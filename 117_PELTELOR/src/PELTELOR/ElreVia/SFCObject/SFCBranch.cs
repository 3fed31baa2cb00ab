/*
 * A branch container whose children are segments, with a Parallel flag held in a mandatory BOOL
 * attribute. The segment accessors are thin typed wrappers over the element list inherited from
 * SFCContainer, so segment order and count are that list's order and count.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.CommonUtility.GenericValue;

namespace PELTELOR.ElreVia.SFCObject
{
    [TypeGuid("{E221B778-BB8F-44ba-8A6A-F796287D4E62}")]
    [StorageVersion("3.3.0.0")]
    public class SFCBranch : SFCContainer, ISFCBranch
    {
        public bool Parallel
        {
            get
            {
                // Throws InvalidOperationException both when the attribute is missing and when its
                // value is not a BOOL. The setter writes into the same value object rather than
                // replacing it.
                ISFCAttribute instance = GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_PARALLEL);
                IBoolValue value = instance.Value as IBoolValue;
                if (value == null)
                    throw new System.InvalidOperationException("Attribute Parallel is not of type BOOL");

                return value.TypedValue;
            }
            set
            {
                ISFCAttribute instance = GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_PARALLEL);
                IBoolValue org = instance.Value as IBoolValue;
                if (org == null)
                    throw new System.InvalidOperationException("Attribute Parallel is not of type BOOL");

                org.TypedValue = value;
            }
        }

		public ISFCSegment GetSegment(int idx)
		{
			// Returns null rather than throwing when the child at idx is not a segment.
			return (Get(idx) as ISFCSegment);
		}

		public void InsertSegment(int idx, ISFCSegment segment)
		{
			Insert(idx, segment);
		}

		public void AppendSegment(ISFCSegment segment)
		{
			Append(segment);
		}

		public void RemoveSegment(int idx)
		{
			Remove(idx);
		}

		public int SegmentCount
		{
			get
			{
				return Count;
			}
		}

		public override void Accept(ISFCElementVisitor sfcvisitor)
		{
			sfcvisitor.VisitBranch(this);
		}
    }
}
