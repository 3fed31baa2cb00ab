/*
 * Persisted state object for one application's drawings. It stores a paint buffer size, the
 * application's name and GUID, a table of registered types, and a DynamicArrayMap. The class has
 * fields only and no behaviour, so loading, saving and copying all go through the attributes.
 * Every field except _MetaObject has a serialization key and deep duplication, so a copy does not
 * share the table or the map with its source.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.POUImage;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region DrawingProjectCode Class Declaration (C#)

    [StorageVersion("3.3.0.0")]
    [TypeGuid("{46A21AF3-1612-4DF5-94CD-ADC195168BAF}")]
    public class DrawingProjectCode : GenericObject2
    {
        /// <summary>
        /// Unlike every other field here, this one has no serialization or duplication attribute.
        /// </summary>
        private IMetaObject _MetaObject = null;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("PaintBufferSize")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private uint _uiPaintBufferSize;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("AppName")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stAppName;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("AppGuid")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private Guid _gdApp;

        /// <summary>
        /// Starts as an empty table, so a freshly created object never holds null here.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("RegElems")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private Hashtable _htOfflineRegisteredTypes = new Hashtable();

        /// <summary>
        /// Starts as an empty map. Deep duplication gives each copy its own map.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("DynArrMap")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private DynamicArrayMap _damDynamicArrays = new DynamicArrayMap();
    }

    #endregion
}
