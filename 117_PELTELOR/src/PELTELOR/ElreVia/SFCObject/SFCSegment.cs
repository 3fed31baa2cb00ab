/*
 * A segment container that holds segment elements in order, through typed wrappers over
 * SFCContainer's list. After deserialization and after cloning, it checks each child's IdParent
 * against its own Id and repairs mismatches. When a debugger is attached, it also breaks and
 * reports each mismatch.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
    [TypeGuid("{F1DB7F6F-4774-46a6-AD9B-A94414F875FC}")]
    [StorageVersion("3.3.0.0")]
    public class SFCSegment : SFCContainer, ISFCSegment
    {
        #region ISFCSegment methods

        public ISFCSegmentElement GetElement(int idx)
		{
			// Returns null when the child at idx is not an ISFCSegmentElement.
			return (Get(idx) as ISFCSegmentElement);
		}

		public void InsertElement(int idx, ISFCSegmentElement elem)
		{
			Insert(idx, elem);
		}

		public void AppendElement(ISFCSegmentElement elem)
		{
			Append(elem);
		}

		public void RemoveElement(int idx)
		{
			Remove(idx);
        }

		public int ElementCount
		{
			get
			{
				return Count;
			}
		}

        #endregion

		public override void Accept(ISFCElementVisitor sfcvisitor)
		{
			sfcvisitor.VisitSegment(this);
		}
        
        private void CheckConsistency()
        {
            for (int i = 0; i < ElementCount; i++)
            {
                ISFCSegmentElement elem = GetElement(i);
                if (elem.IdParent != Id)
                {
                    // The break and the error message happen only under a debugger. The repair
                    // below runs either way.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                        string s = string.Format("Inconsistency detected!\r\n\r\nThe SFC segment element with Id {0} has wrong IdParent value of {1}.\r\nExpect value is {2}", elem.Id, elem.IdParent, this.Id);
                        PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(s);
                    }
                    // Only SFCItem children are repaired, by setting IdParent to this segment's
                    // Id, and any other element stays mismatched.
                    if(elem is SFCItem) 
                        (elem as SFCItem).IdParent = Id;
                }
            }
        }

        public override void AfterDeserialize()
        {
            // Base processing runs first, so the check sees the list and ids as the base restored
            // them.
            base.AfterDeserialize();
            CheckConsistency();
        }

        public override void AfterClone()
        {
            base.AfterClone();
            CheckConsistency();
        }
    }
}
