using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>Meta object property of a top-level device: the engineering data of its FDT project (kept as Base64).</summary>
    [TypeGuid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000002}")]
    [StorageVersion("3.3.0.0")]
    public class DTMProjectDataProperty : GenericObject2, IObjectProperty
    {
        [DefaultSerialization("ProjectData")]
        [StorageVersion("3.3.0.0")]
        private string _stProjectData = string.Empty;

        public DTMProjectDataProperty()
        {
        }

        public DTMProjectDataProperty(byte[] projectData)
        {
            _stProjectData = Convert.ToBase64String(projectData);
        }

        public byte[] ProjectData
        {
            get { return Convert.FromBase64String(_stProjectData); }
        }
    }
}
