using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Meta object property of a DTM device: its FDT project (the top-level device's GUID), the id of its DTM
    /// instance and the DTM's data set, saved with the project.
    /// </summary>
    [TypeGuid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000001}")]
    [StorageVersion("3.3.0.0")]
    public class DTMObjectProperty : GenericObject2, IObjectProperty
    {
        [DefaultSerialization("ProjectID")]
        [StorageVersion("3.3.0.0")]
        private string _stProjectId = string.Empty;

        [DefaultSerialization("DtmID")]
        [StorageVersion("3.3.0.0")]
        private string _stDtmId = string.Empty;

        [DefaultSerialization("Data")]
        [StorageVersion("3.3.0.0")]
        private string _stData = string.Empty;

        public DTMObjectProperty()
        {
        }

        public DTMObjectProperty(string stProjectId, string stDtmId, string stData)
        {
            _stProjectId = stProjectId;
            _stDtmId = stDtmId;
            _stData = stData;
        }

        public string ProjectID
        {
            get { return _stProjectId; }
        }

        public string DtmID
        {
            get { return _stDtmId; }
        }

        public string Data
        {
            get { return _stData; }
        }
    }
}
