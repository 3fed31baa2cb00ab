// Part of the stand-in for the platform: the relocation list that the back ends fill and store with their compiled code.
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    /// <summary>
    /// The relocations of one piece of code: for each, the data area whose address the code holds
    /// (-1 for a direct call) and the offset of that address in the code.
    /// </summary>
    [TypeGuid("{6E0D5C1A-3B7F-4C2E-9A41-8D2F5B6C7E10}")]
    public class RelocationList : GenericObject2, IRelocationList, IRiscRelocationList2
    {
        /// <summary>The area of a direct call relocation.</summary>
        public const int CALL_AREA = -1;

        private class Relocation : IRelocation
        {
            public int Offset { get; set; }
        }

        private class CallRelocation : Relocation, IDirectCallRelocation
        {
            public int SignatureToCallId { get; set; }
        }

        [DefaultSerialization("Areas")]
        private List<int> m_areas = new List<int>();
        [DefaultSerialization("Offsets")]
        private List<int> m_offsets = new List<int>();
        /// <summary>The called signature of each relocation, -1 where it is no call.</summary>
        [DefaultSerialization("SignatureIds")]
        private List<int> m_signatureIds = new List<int>();

        public void AddRelocation(int iArea, int nOffset)
        {
            Add(iArea, nOffset, -1);
        }

        public void AddCallRelocation(int iArea, int nOffset, int nSignatureId)
        {
            Add(iArea, nOffset, nSignatureId);
        }

        public void AddCallRelocation(int nOffset, int nSignatureId)
        {
            Add(CALL_AREA, nOffset, nSignatureId);
        }

        private void Add(int iArea, int nOffset, int nSignatureId)
        {
            m_areas.Add(iArea);
            m_offsets.Add(nOffset);
            m_signatureIds.Add(nSignatureId);
        }

        public IRelocationList Duplicate()
        {
            RelocationList rl = new RelocationList();
            rl.m_areas.AddRange(m_areas);
            rl.m_offsets.AddRange(m_offsets);
            rl.m_signatureIds.AddRange(m_signatureIds);
            return rl;
        }

        public void AddOffset(int nOffset)
        {
            for (int i = 0; i < m_offsets.Count; i++)
                m_offsets[i] += nOffset;
        }

        public void Merge(IRelocationList rl)
        {
            RelocationList other = (RelocationList)rl;
            for (int i = 0; i < other.m_offsets.Count; i++)
                Add(other.m_areas[i], other.m_offsets[i], other.m_signatureIds[i]);
        }

        public int[] Areas
        {
            get { return m_areas.Distinct().OrderBy(a => a).ToArray(); }
        }

        public IRelocation[] GetRelocations(int iArea)
        {
            List<IRelocation> relocations = new List<IRelocation>();
            for (int i = 0; i < m_offsets.Count; i++)
            {
                if (m_areas[i] != iArea)
                    continue;
                if (m_signatureIds[i] >= 0)
                    relocations.Add(new CallRelocation { Offset = m_offsets[i], SignatureToCallId = m_signatureIds[i] });
                else
                    relocations.Add(new Relocation { Offset = m_offsets[i] });
            }
            return relocations.OrderBy(r => r.Offset).ToArray();
        }
    }
}
