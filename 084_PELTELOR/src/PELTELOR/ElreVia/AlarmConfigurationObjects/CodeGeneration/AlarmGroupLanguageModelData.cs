/*
 * Stores the GUIDs that identify the language-model nodes generated for one object, such as
 * methods, the value provider instance and an enum. Each private field starts as a new random GUID
 * from its initializer and is exposed through a read-only internal property, so nothing in this
 * class changes it afterwards. Every field carries DefaultSerialization, DefaultDuplication with
 * Clone and a StorageVersion attribute. The fields are not listed in the same order as the
 * properties, and several property names differ from their field names, so match them by the
 * getter bodies.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    /// <summary>
    /// Struktur zur Aufnahme der Ids von eigens fuer das Object zu erzeugenden Language-Model-Nodes
    /// </summary>
    [StorageVersion("3.4.3.0")]
    [TypeGuid("{FEEE3291-FC4A-4055-B9B9-C248CC08B59C}")]
    internal sealed class AlarmGroupLanguageModelData : GenericObject2
    {
        /// <summary>
        /// Guid.NewGuid() gives each newly created instance its own random value here, and the same
        /// holds for every field below.
        /// </summary>
        [DefaultSerialization("FbInstanceGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _fbInstanceGuid = Guid.NewGuid();
        /// <summary>
        /// Returns _fbInstanceGuid; no property in this class has a setter.
        /// </summary>
        internal Guid FbInstanceGuid
        {
            get { return _fbInstanceGuid; }
        }

        /// <summary>
        /// <para>Id des Language-Model-Nodes zu dem wir in der LanguageModel-Datei boolesche Eigenschaft (Methode) IsDeactivated implementieren.
        /// Diese Eigenschaft wird von benutzerdefinierten Filterfunktionen verwendet.</para>
        /// <para>Das Problem hier ist, dass MetaObjects innerhalb der gleichen Projekt aber in unterschiedlichen Bibliotheken mit gleichen Guid vorhanden sein koennen,
        /// d.h. wenn mehrere Bibliotheken geladen sind und beide Alarmobjekte und/oder Bibliotheken in ein Projekt kopieren, dann haben wir GUID-Konflikte.
        /// Siehe ValueProviderGuid</para>
        /// </summary>
        [Obsolete("Do not use! Replaced by MethodIsDeactivatedGuid_GE_3_5_1_0")]
        internal Guid MethodIsDeactivatedGuid_LT_3_5_1_0
        {
            get { return _methodIsDeactivatedGuid; }
        }

        internal Guid MethodIsDeactivatedGuid_GE_3_5_1_0
        {
            // Reads _methodIsDeactivatedGuid_GE_3_5_1_0, which has its own serialization name,
            // AlarmgroupIsDeactivatedGuid.
            get { return _methodIsDeactivatedGuid_GE_3_5_1_0; }
        }

        internal Guid MethodGetAlarmsGuid
        {
            get { return _methodGetAlarmsGuid; }
        }

        internal Guid MethodGetEventsGuid
        {
            get { return _methodGetEventsGuid; }
        }

        internal Guid ExpressionEvaluatorGuid
        {
            // Returns _fbExprEvaluatorGuid, although the property name differs from the field
            // name.
            get { return _fbExprEvaluatorGuid; }
        }

        internal Guid MethodIsTrueGuid
        {
            get { return _methodIsTrueGuid; }
        }

        internal Guid ChangeEvaluatorGuid
        {
            // Returns _fbChangeEvaluatorGuid.
            get { return _fbChangeEvaluatorGuid; }
        }

        internal Guid MethodHasChangedGuid
        {
            get { return _methodHasChangedGuid; }
        }

        internal Guid DeactivatorGuid
        {
            // Returns _fbDeactivatorGuid.
            get { return _fbDeactivatorGuid; }
        }

        /// <summary>
        /// Do not use! Replaced by DeactivatorMethodIsDeactivatedGuid_GE_3_5_1_0 
        /// </summary>
        [Obsolete("Do not use! Replaced by DeactivatorMethodIsDeactivatedGuid_GE_3_5_1_0")]
        internal Guid DeactivatorMethodIsDeactivatedGuid_LT_3_5_1_0
        {
            get { return _methodDeactivatorIsDeactivatedGuid; }
        }

        internal Guid DeactivatorMethodIsDeactivatedGuid_GE_3_5_1_0
        {
            get { return _methodDeactivatorIsDeactivatedGuid_GE_3_5_1_0; }
        }

        internal Guid MethodSetActiveAlarmGuid
        {
            get { return _methodSetActiveAlarmGuid; }
        }

        internal Guid MethodSetActiveAlarmCountGuid
        {
            get { return _methodSetActiveAlarmCountGuid; }
        }

        /// <summary>
        /// GUID der Methode in der LM-Table-Datei für ValueProvider.GetValue
        /// </summary>
        internal Guid MethodGetValueProviderGuid
        {
            // Has its own field and is separate from MethodGetValueGuid below.
            get { return _methodGetValueProviderGuid; }
        }

        /// <summary>
        /// GUID der Methode in der LM-Table-Datei für TextList.GetName
        /// </summary>
        internal Guid MethodGetTextListNameGuid
        {
            // Has its own field and is separate from MethodGetNameGuid below.
            get { return _methodGetTextListNameGuid; }
        }

        /// <summary>
        /// GUID der Instanz ValueProvider in der LM-Table-Datei
        /// </summary>
        internal Guid ValueProviderGuid
        {
            // Returns _fbValueProviderGuid.
            get { return _fbValueProviderGuid; }
        }

        internal Guid MethodGetValueGuid
        {
            // Reads _methodGetValueGuid, which is separate from _methodGetValueProviderGuid.
            get { return _methodGetValueGuid; }
        }

        internal Guid MethodRaiseEventGuid
        {
            get { return _methodRaiseEventGuid; }
        }

        internal Guid MethodGetNameGuid
        {
            // Reads _methodGetNameGuid, which is separate from _methodGetTextListNameGuid.
            get { return _methodGetNameGuid; }
        }

        internal Guid MethodGetInternalIDGuid
        {
            get { return _methodGetInternalIDGuid; }
        }

        internal Guid MethodGetStringIDGuid
        {
            get { return _methodGetStringIDGuid; }
        }

        internal Guid AlarmIDEnumGuid
        {
            get { return _alarmIDEnumGuid; }
        }

        /// <summary>
        /// Backs the obsolete MethodIsDeactivatedGuid_LT_3_5_1_0; the field that replaces it comes
        /// next.
        /// </summary>
        [DefaultSerialization("IsDeactivatedGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodIsDeactivatedGuid = Guid.NewGuid();

        /// <summary>
        /// StorageIgnorable is set only on this field and on
        /// _methodDeactivatorIsDeactivatedGuid_GE_3_5_1_0, the two fields of storage version
        /// 3.5.1.0.
        /// </summary>
        [DefaultSerialization("AlarmgroupIsDeactivatedGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.5.1.0")]
        [StorageIgnorable()] // issue #15463
        private Guid _methodIsDeactivatedGuid_GE_3_5_1_0 = Guid.NewGuid();

        [DefaultSerialization("GetAlarms")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodGetAlarmsGuid = Guid.NewGuid();

        [DefaultSerialization("GetEvents")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodGetEventsGuid = Guid.NewGuid();

        [DefaultSerialization("ExprEvaluatorGuid ")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _fbExprEvaluatorGuid = Guid.NewGuid();

        [DefaultSerialization("ChangeEvaluatorGuid ")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _fbChangeEvaluatorGuid = Guid.NewGuid();

        [DefaultSerialization("IsTrueGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodIsTrueGuid = Guid.NewGuid();

        [DefaultSerialization("DeactivatorGuid ")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _fbDeactivatorGuid = Guid.NewGuid();

        [DefaultSerialization("HasChangedGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodHasChangedGuid = Guid.NewGuid();

        [DefaultSerialization("IsDeactivatedGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodDeactivatorIsDeactivatedGuid = Guid.NewGuid();

        [DefaultSerialization("DeactivatorIsDeactivatedGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.5.1.0")]
        [StorageIgnorable()] // issue #15463
        private Guid _methodDeactivatorIsDeactivatedGuid_GE_3_5_1_0 = Guid.NewGuid();

        /// <summary>
        /// SetActiveAlarm and SetActiveAlarmCount each have their own field and their own
        /// serialization name.
        /// </summary>
        [DefaultSerialization("SetActiveAlarmGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodSetActiveAlarmGuid = Guid.NewGuid();

        [DefaultSerialization("SetActiveAlarmCountGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodSetActiveAlarmCountGuid = Guid.NewGuid();

        [DefaultSerialization("GetValueProviderGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodGetValueProviderGuid = Guid.NewGuid();

        [DefaultSerialization("GetTextListNameGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodGetTextListNameGuid = Guid.NewGuid();

        [DefaultSerialization("ValueProviderGuid ")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _fbValueProviderGuid = Guid.NewGuid();

        [DefaultSerialization("GetValueGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodGetValueGuid = Guid.NewGuid();

        [DefaultSerialization("RaiseEventGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodRaiseEventGuid = Guid.NewGuid();

        [DefaultSerialization("GetNameGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        private Guid _methodGetNameGuid = Guid.NewGuid();

        [DefaultSerialization("GetInternalIDGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.4.0")]
        private Guid _methodGetInternalIDGuid = Guid.NewGuid();

        /// <summary>
        /// Read by MethodGetStringIDGuid.
        /// </summary>
        [DefaultSerialization("GetStringIDGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.5.0.0")]
        private Guid _methodGetStringIDGuid = Guid.NewGuid();

        /// <summary>
        /// Read by AlarmIDEnumGuid.
        /// </summary>
        [DefaultSerialization("AlarmIDEnumGuid")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.5.0.0")]
        private Guid _alarmIDEnumGuid = Guid.NewGuid();
    }
}
