using System;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region ApplicationPersistentInfo Class Declaration (C#)
    
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{1047107C-67CE-4A71-87FA-3438CC8A6062}")]
    // Store a link between the persistent visu element project parent object and the
    // corresponding application.
    internal class ApplicationPersistentInfo : GenericObject2
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("AppGuid")]
        private Guid _gdApp;
        /// <summary>
        /// Reads and writes _gdApp directly, with no check, so Guid.Empty or any other value is
        /// accepted.
        /// </summary>
        public Guid Guid
        {
            get { return _gdApp; }
            set { _gdApp = value; }
        }
    }

    #endregion
}
