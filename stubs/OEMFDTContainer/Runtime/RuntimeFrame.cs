// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the container runtime of the frame. The
// DTMs "installed" on this machine are one plain stand-in DTM (StandInDtm: a device with parameters and an online
// state); the catalogue lists the installed DTMs that a scan took in (kept through the frame's catalogue record).
using System.Collections.Generic;
using System.Xml;
using OEMFDTContainer.Runtime.DTMCatalogData;
using OEMFDTContainer.Runtime.Interface;

namespace OEMFDTContainer.Runtime
{
    public class RuntimeFrame
    {
        private readonly List<FrameProject> _projects = new List<FrameProject>();

        /// <summary>The DTMs installed on this machine.</summary>
        public static DTMInfo[] InstalledDTMs
        {
            get { return new DTMInfo[] { StandInDtm.Info }; }
        }

        public IDTMCatalog GetDTMCatalog(DataAccessModeEnum mode, IFrameDatabase database)
        {
            return new DTMCatalog(database == null ? null : database.DTMCatalogRecord);
        }

        /// <summary>The FDT project of the id; made where it is not open yet.</summary>
        public IFrameProject OpenProject(string stProjectId)
        {
            foreach (FrameProject project in _projects)
            {
                if (project.ProjectID == stProjectId)
                    return project;
            }
            FrameProject newProject = new FrameProject(stProjectId);
            _projects.Add(newProject);
            return newProject;
        }

        public void CloseProject(IFrameProject project)
        {
            FrameProject frameProject = project as FrameProject;
            if (frameProject == null)
                return;
            frameProject.DisposeAll();
            _projects.Remove(frameProject);
        }

        /// <summary>Starts the DTM of the ProgID in the project with its stored data set (null: new); null where the
        /// DTM is not installed.</summary>
        public IDTMProxy CreateDTM(IFrameProject project, string stProgId, string stDtmId, string stData)
        {
            FrameProject frameProject = project as FrameProject;
            if (frameProject == null || stProgId != StandInDtm.Info.ProgID)
                return null;
            StandInDtm dtm = new StandInDtm(stDtmId, stData, frameProject);
            frameProject.Add(dtm);
            return dtm;
        }

        private class DTMCatalog : IDTMCatalog
        {
            private readonly IDTMCatalogRecord _record;
            private readonly DTMCatalogEvents _events = new DTMCatalogEvents();
            private readonly List<DTMInfo> _infos = new List<DTMInfo>();

            internal DTMCatalog(IDTMCatalogRecord record)
            {
                _record = record;
                string stXml = record == null ? null : record.Load();
                if (string.IsNullOrEmpty(stXml))
                {
                    // Nothing saved yet: the catalogue is what a first scan takes in, every installed DTM.
                    _infos.AddRange(InstalledDTMs);
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(stXml);
                foreach (XmlElement dtm in doc.SelectNodes("/DTMCatalog/DTM"))
                {
                    foreach (DTMInfo info in InstalledDTMs)
                    {
                        if (info.ProgID == dtm.GetAttribute("progId"))
                            _infos.Add(info);
                    }
                }
            }

            public DTMCatalogEvents Events
            {
                get { return _events; }
            }

            public DTMInfo[] DTMInfoQuery(string stProgId, string stName)
            {
                List<DTMInfo> result = new List<DTMInfo>();
                foreach (DTMInfo info in _infos)
                {
                    if ((string.IsNullOrEmpty(stProgId) || info.ProgID.Contains(stProgId)) && (string.IsNullOrEmpty(stName) || info.Name.Contains(stName)))
                        result.Add(info);
                }
                return result.ToArray();
            }

            public void Update()
            {
                _infos.Clear();
                DTMInfo[] installed = InstalledDTMs;
                for (int i = 0; i < installed.Length; i++)
                {
                    FoundDtmEventArgs e = new FoundDtmEventArgs(installed[i].ProgID);
                    _events.OnFoundDtm(this, e);
                    if (e.UseForDtmCatalogue)
                        _infos.Add(installed[i]);
                    _events.OnProgress(this, new ProgressEventArgs((i + 1) * 100 / installed.Length, installed[i].Name, true, ProgressEventArgs.ProgressType.fake_progress));
                }
                _events.OnUpdated(this, string.Empty);
            }

            public void Save()
            {
                if (_record == null)
                    return;
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("DTMCatalog");
                doc.AppendChild(root);
                foreach (DTMInfo info in _infos)
                {
                    XmlElement dtm = doc.CreateElement("DTM");
                    dtm.SetAttribute("progId", info.ProgID);
                    root.AppendChild(dtm);
                }
                _record.Save(doc.OuterXml);
            }

            public void Dispose()
            {
            }
        }
    }
}
