/*
 * Generates the ST language model for an alarm class. Three provider entry points feed
 * DoGetLanguageModel, which builds a new AlarmClassSTCodeGenerator on each call. Each instance
 * listens to the system language model manager: the constructor subscribes and the finalizer
 * unsubscribes. When a function block signature changes and one of this class's CallNotifiable
 * actions uses it as an additional parameter structure, the handler opens the object for
 * modification, updates every matching action and writes the object back. The ObjectAdded handler
 * gives a newly added alarm class whose InternalID is still 0 the next ID from its parent alarm
 * configuration's child ID generator.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using CDS = PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [Core.Components.TypeGuid("{B8B46F61-C7C1-4259-87E4-26FE674798F9}")]
    [StorageVersion("3.4.3.0")]
    internal class AlarmClassObject : AbstractAlarmClassObject, CDS.LanguageModel.ILanguageModelProvider3, DataSourceObject.ITextualDataSourceLanguageModelProvider
    {
        /// <summary>
        /// Marked for duplication by reference, so copies share this data object until UpdateGuids
        /// replaces it.
        /// </summary>
        [DefaultSerialization("LanguageModelData"), DefaultDuplication(DuplicationMethod.Reference), 
        StorageVersion("3.4.3.0")]
        private CodeGeneration.AlarmClassLanguageModelData _alarmClassLanguageModelData = new AlarmConfigurationObjects.CodeGeneration.AlarmClassLanguageModelData();

 
        /// <summary>
        /// The handler is attached to the system-wide manager, so every live instance hears every
        /// signature change, not only changes to objects it refers to.
        /// </summary>
        public AlarmClassObject()
        {
            ((CDS.LanguageModel.ILanguageModelManager6)CDS.SystemInstances.LanguageModelMgr).SignatureChanged += OnSignatureChanged;
        }

        ~AlarmClassObject()
        {
            ((CDS.LanguageModel.ILanguageModelManager6)CDS.SystemInstances.LanguageModelMgr).SignatureChanged -= OnSignatureChanged;
        }

        /// <summary>
        /// Only function block signatures are handled. The first loop only decides whether anything
        /// needs updating, and it stops at the first CallNotifiable that uses the old signature.
        /// </summary>
        private void OnSignatureChanged(object sender, CDS.LanguageModel.SignatureChangedEventArgs e)
        {
            if (CDS.LanguageModel.Operator.FUNCTION_BLOCK == e.OldSignature.POUType)
            {
                bool bSignatureChanged = false;
                IAlarmNotificationAction[] notificationActions = NotificationActions;
                for (int i = 0; i < notificationActions.Length && !bSignatureChanged; i++)
                {
                    CallNotifiable cn = notificationActions[i].Executable as CallNotifiable;
                    if (cn != null)
                    {
                        bSignatureChanged = cn.UsesAdditionalParameterStructure(e.OldSignature);
                    }
                }
                // The update is applied to the modifiable object, not to this instance. If this
                // meta object is already open for modification it is used as is; otherwise a
                // modifiable one is requested. Any exception from that request is swallowed, which
                // leaves thisMeta null and skips the update.
                if (bSignatureChanged && _metaObject != null)
                {
                    CDS.Objects.IMetaObject thisMeta = null;

                    try
                    {
                        if (_metaObject != null && _metaObject.IsToModify)
                        {
                            thisMeta = _metaObject;
                        }
                        else
                        {
                            thisMeta = CDS.SystemInstances.ObjectMgr.GetObjectToModify(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                    if (thisMeta != null)
                    {
                        // The actions are scanned again on the modifiable object, because it can
                        // be a different instance from this one. Every matching CallNotifiable is
                        // updated here, not only the first one.
                        IAlarmClassObject alarmClass = (IAlarmClassObject)thisMeta.Object;
                        foreach (IAlarmNotificationAction an in alarmClass.NotificationActions)
                        {
                            CallNotifiable cn = an.Executable as CallNotifiable;
                            if (cn != null && cn.UsesAdditionalParameterStructure(e.OldSignature))
                            {
                                cn.UpdateAdditionalParameterStructure(e.OldSignature, e.NewSignature);
                            }
                        }
                        // Writes the modified alarm class back to the object manager after all
                        // matching actions have been updated.
                        CDS.SystemInstances.ObjectMgr.SetObject(thisMeta, true, null);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the ObjectMgr's ObjectAdded event.
        /// </summary>
        /// <param name="iProjectHandle">Project handle of added object.</param>
        /// <param name="objectGuid">Guid of added object.</param>
        protected override void OnObjectMgr_ObjectAdded(int iProjectHandle, Guid objectGuid)
        {
            // This runs for every object added to the project. The stub's type is checked first,
            // so only alarm class objects are opened for modification.
            CDS.Objects.IMetaObjectStub stub = CDS.SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, objectGuid);
            if (typeof(IAlarmClassObject).IsAssignableFrom(stub.ObjectType))
            {
                CDS.Objects.IMetaObject meta = null;

                try
                {
                    meta = CDS.SystemInstances.ObjectMgr.GetObjectToModify(stub.ProjectHandle, stub.ObjectGuid);
                }
                catch (System.Exception)
                {
                    //could not be opened to modify; it seems that is uneditable; nevermind; we just ignore that reference
                }

                if (meta != null)
                {
                    AlarmClassObject alarmClassObject = meta.Object as AlarmClassObject;
                    // Only objects that still have InternalID 0 get a new ID, so an ID that was
                    // assigned earlier is never replaced.
                    if (alarmClassObject != null && alarmClassObject.InternalID == 0)
                    {
                        CDS.Objects.IMetaObject metaAlarmConfigurationObject;
                        AlarmConfigurationObject alarmConfiguration;
                        CDS.Objects.IUniqueIdGenerator gen;

                        // An alarm class without a parent keeps InternalID 0, but it is still
                        // written back below.
                        if (Guid.Empty.Equals(stub.ParentObjectGuid) == false)
                        {
                            metaAlarmConfigurationObject = CDS.SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ParentObjectGuid);

                            alarmConfiguration = metaAlarmConfigurationObject.Object as AlarmConfigurationObject;
                            System.Diagnostics.Debug.Assert(null != alarmConfiguration, "Class AlarmClassObject needs an instance of AlarmConfigurationObject as parent object");

                            // The ID comes from the parent configuration's generator, which keeps
                            // IDs counted per configuration. The result of GetNext is cast to uint
                            // before it is stored.
                            gen = alarmConfiguration.GetChildElementUniqueIdGenerator();

                            alarmClassObject._uiID = (uint)gen.GetNext(true);
                        }
                    }
                    // SetObject is called whenever the object was opened for modification, even if
                    // no ID was assigned.
                    CDS.SystemInstances.ObjectMgr.SetObject(meta, true, null);
                }
            }
        }

        #region AbstractAlarmClassObject Members

        public override Guid Namespace
        {
            get
            {
                return Guids.ALARM_CLASS_NAMESPACE;
            }
        }

        #endregion

        #region ElreVia.LanguageModel.ILanguageModelProvider3 Members

        /// <summary>
        /// Gives the generator a new empty list of code tables to fill, empty strings for the
        /// prefix and application path, and no DUT members.
        /// </summary>
        public virtual string GetLanguageModel2(out System.Collections.Generic.List<System.Collections.Generic.List<string>> codeTables)
        {
            codeTables = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
            return DoGetLanguageModel(codeTables, string.Empty, string.Empty, null);
        }

        public virtual bool NeedsContextForLanguageModelProvision
        {
            get { return false; }
        }

        #endregion

        #region PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider2 Members

        /// <summary>
        /// Passes null for all four arguments, where GetLanguageModel2 passes empty strings and a
        /// code table list.
        /// </summary>
        public virtual string GetLanguageModel()
        {
            return DoGetLanguageModel(null, null, null, null);
        }

        #endregion
        #region DataSourceObject.ITextualDataSourceLanguageModelProvider Members

        /// <summary>
        /// Passes the caller's prefix, application path and DUT members, without a code table list.
        /// </summary>
        public virtual string GetLanguageModel(string stPrefix, string stAppPath, System.Collections.Generic.ICollection<DataSourceObject.IDutEntryMember> dutMembers)
        {
            return DoGetLanguageModel(null, stPrefix, stAppPath, dutMembers);
        }

        /// <summary>
        /// Each call first reports the object to EventListener, passing the object guid twice, and
        /// so needs _metaObject to be set. A new generator is then built for each call.
        /// </summary>
        private string DoGetLanguageModel(System.Collections.Generic.List<System.Collections.Generic.List<string>> codeTables, string stPrefix, string stAppPath, System.Collections.Generic.ICollection<DataSourceObject.IDutEntryMember> dutMembers)
        {
            EventListener.CheckVisuRelevantAlarmObjectChanged(GetType(), _metaObject.ProjectHandle, _metaObject.ObjectGuid, _metaObject.ObjectGuid);
            CodeGeneration.AlarmClassSTCodeGenerator generator = new CodeGeneration.AlarmClassSTCodeGenerator(this, stPrefix, stAppPath, dutMembers);
            return generator.GetLanguageModel(codeTables);
        }

        #endregion

        #region Internal

        internal CodeGeneration.AlarmClassLanguageModelData LanguageModelData
        {
            get { return _alarmClassLanguageModelData; }
        }

        internal string MessageGuidPragma
        {
            get
            {
                System.Guid guid = System.Guid.Empty;
                if (null != _metaObject)
                    guid = _metaObject.ObjectGuid;
                return string.Format("{{nobp}}{{messageguid '{0}'}}\n", guid);
            }
        }
        #endregion

        #region IGuidContainer Members

        /// <summary>
        /// Replaces the alarm class data first, then lets the base class update its own guids.
        /// </summary>
        public override void UpdateGuids()
        {
            _alarmClassLanguageModelData = new CodeGeneration.AlarmClassLanguageModelData();
            base.UpdateGuids();
        }

        #endregion
    }
}
