/*
 * Holds four GUIDs that the alarm class code generator uses as element ids in its XML output: one
 * for the generated function block and one for each of its three generated methods. Each GUID is
 * created when the object is built and is exposed read-only. The serialization attributes store
 * each GUID under its own name. FbInstanceGuid also serves as the parent reference that every
 * generated method element points back to.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    [TypeGuid("{88C58489-27F3-4716-8D69-2E873ECB2A7C}")]
    [StorageVersion(Constants.ALARMCONFIGURATION_OBJECTS_V_3_4_3_0)]
    internal sealed class AlarmClassLanguageModelData : GenericObject2
    {
        /// <summary>
        /// Used by the generator both as the id of the pou element and as the pou-id of every
        /// method element, so all methods link to the FB through this one value.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.GlobalUniqueIdReplacement)]
        [DefaultSerializationAttribute("FbInstanceGuid")]
        [StorageVersion(Constants.ALARMCONFIGURATION_OBJECTS_V_3_4_3_0)]
        private Guid _fbInstanceGuid = Guid.NewGuid();
        /// <summary>
        /// Id of the SetAlarmNotifiables method element. The generator writes that element only for
        /// non-datasource generation or compilers below 3.5.1, but the GUID is created in every
        /// case.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.GlobalUniqueIdReplacement)]
        [DefaultSerializationAttribute("SetAlarmNotifiablesGuid")]
        [StorageVersion(Constants.ALARMCONFIGURATION_OBJECTS_V_3_4_3_0)]
        private Guid _methodSetAlarmNotifiablesGuid = Guid.NewGuid();
        [DefaultDuplication(DuplicationMethod.GlobalUniqueIdReplacement)]
        [DefaultSerializationAttribute("SetDisplayOptionsGuid")]
        [StorageVersion(Constants.ALARMCONFIGURATION_OBJECTS_V_3_4_3_0)]
        private Guid _methodSetDisplayOptionsGuid = Guid.NewGuid();
        /// <summary>
        /// Id of the FB_Init method element, which is always written first among the methods.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.GlobalUniqueIdReplacement)]
        [DefaultSerializationAttribute("FB_InitGuid")]
        [StorageVersion(Constants.ALARMCONFIGURATION_OBJECTS_V_3_4_3_0)]
        private Guid _methodFB_InitGuid = Guid.NewGuid();

        /// <summary>
        /// FB instance guid.
        /// </summary>
        internal Guid FbInstanceGuid
        {
            get
            {
                return _fbInstanceGuid;
            }
        }

        /// <summary>
        /// Method SetAlarmNotifiables guid.
        /// </summary>
        internal Guid MethodSetAlarmNotifiablesGuid
        {
            get
            {
                return _methodSetAlarmNotifiablesGuid;
            }
        }

        /// <summary>
        /// Method SetDisplayOptions guid.
        /// </summary>
        internal Guid MethodSetDisplayOptionsGuid
        {
            get
            {
                return _methodSetDisplayOptionsGuid;
            }
        }

        /// <summary>
        /// Method FB_Init guid.
        /// </summary>
        internal Guid MethodFB_InitGuid
        {
            get
            {
                return _methodFB_InitGuid;
            }
        }
    }
}
