// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: an FDT project of the container runtime,
// holding the DTM instances started in it and raising their events.
using System.Collections.Generic;

namespace OEMFDTContainer.Runtime
{
    public class FrameProject : IFrameProject, IDTMList
    {
        private readonly Dictionary<string, IDTMProxy> _dtms = new Dictionary<string, IDTMProxy>();
        private readonly DTMListEvents _events = new DTMListEvents();

        public FrameProject(string stProjectId)
        {
            ProjectID = stProjectId;
        }

        public string ProjectID { get; private set; }

        public IDTMList DTMs
        {
            get { return this; }
        }

        public DTMListEvents Events
        {
            get { return _events; }
        }

        public int Count
        {
            get { return _dtms.Count; }
        }

        public IDTMProxy this[string dtmID]
        {
            get
            {
                IDTMProxy dtm;
                return dtmID != null && _dtms.TryGetValue(dtmID, out dtm) ? dtm : null;
            }
        }

        internal void Add(IDTMProxy dtm)
        {
            _dtms[dtm.DTMID] = dtm;
        }

        internal void Remove(string dtmID)
        {
            _dtms.Remove(dtmID);
        }

        internal void DisposeAll()
        {
            foreach (IDTMProxy dtm in new List<IDTMProxy>(_dtms.Values))
                dtm.Dispose();
        }
    }
}
