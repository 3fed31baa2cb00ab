using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Meta object property of a top-level device: the topology of its FDT project, keyed by
    /// "project id.parent id.device id" (the value is the device's DTM id).
    /// </summary>
    [TypeGuid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000003}")]
    [StorageVersion("3.3.0.0")]
    public class ProjectTopologyProperty : GenericObject2, IObjectProperty
    {
        [DefaultSerialization("ProjectTopology")]
        [StorageVersion("3.3.0.0")]
        private Hashtable _projectTopology = new Hashtable();

        public Hashtable ProjectTopologyDictionary
        {
            get { return _projectTopology; }
        }
    }
}
