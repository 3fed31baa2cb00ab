/*
 * Records that a meta object has been initialized by attaching a marker property. It tests for
 * that state by looking the property up by its type guid.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    class DeviceInitStatus
    {

        internal static void MarkInitialized(IMetaObject meta)
        {
            meta.AddProperty(new ProfibusMarkInitializedProperty());
        }

        internal static bool CheckInitialized(IMetaObject meta)
        {
            IObjectProperty prop = meta.GetProperty(ProfibusMarkInitializedProperty.TypeGuid);
            return prop != null;
        }
    }

    [TypeGuid("{AF7C631B-720A-4fd2-9F94-FF20153B8D98}")]
    [StorageVersion("3.3.2.0")]
    class ProfibusMarkInitializedProperty : GenericObject2, IObjectProperty
    {
        /// <summary>
        /// Must equal the TypeGuid attribute above, because CheckInitialized finds the marker by
        /// this value.
        /// </summary>
        public static readonly Guid TypeGuid = new Guid("{AF7C631B-720A-4fd2-9F94-FF20153B8D98}");

        [StorageVersion("3.3.2.0")]
        [DefaultSerialization("ID")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private int _ID;

        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
    }

}
