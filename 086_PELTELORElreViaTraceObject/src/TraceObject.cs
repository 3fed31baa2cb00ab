using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.IO;
using System.Xml;
using System.Text;
using PELTELOR.ElreVia.ApplicationObject;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.TraceObject
{
	//Represents Trace-Object and provides functionality like declarations of
	//methods callable from libraries.
	[TypeGuid("{F7AA3620-8073-4c91-B6EC-86ED9EB60303}")]
	[StorageVersion("3.3.0.0")]
	public class TraceObject : GenericObject2, 
		ITraceObject7
		, ITraceObject6
		, ITraceObject5
		, ITraceObject4
		, ITraceObject3
		, ITraceObject2
		,ITraceObjectFactory
        , IMemorySettingsProvider
        , IOnlineApplicationObject4
		, ILanguageModelProviderBuildPropertiesControl
	{
        /// <summary>
        /// Created once in the static constructor, so a single watcher instance exists for the type
        /// before any TraceObject is constructed; no instance member in this class reads it.
        /// </summary>
        private static TraceObjectEventWatcher s_oeHook = null;

		/// <summary>
		/// Returned unchanged by the Namespace property; it is the same value for every instance.
		/// </summary>
		private static readonly Guid GUID_NAMESPACE = new Guid("{CB50B5A1-F9F6-4743-ACD6-E9918DFCD607}");

        /// <summary>
        /// Backs TraceDataConfig; the setter replaces the reference, so the object keeps whatever
        /// Hashtable instance the caller assigns.
        /// </summary>
        protected Hashtable m_hashTraceDataConfig = new Hashtable();

        /// <summary>
        /// Backs TraceOutputConfig in the same way as the data configuration table above.
        /// </summary>
        protected Hashtable m_hashTraceOutputConfig = new Hashtable();


        /// <summary>
        /// ID of the helper function block written by CreateXmlForFb or CreateXmlForFb_v3410, and
        /// the pou-id that the standard FB_Exit method attaches to. Duplication gives a copy a
        /// fresh value, and UpdateGuids replaces it when not restricted to visu IDs.
        /// </summary>
        [DefaultSerialization("AppGuid")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageVersion("3.3.0.0")]
        protected Guid m_guidTraceFB = Guid.NewGuid();

        /// <summary>
        /// ID of the standard download POU; a visu download POU instead takes its ID from
        /// m_htVisuGuids by name.
        /// </summary>
        [DefaultSerialization("DownloadGuid")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageVersion("3.3.0.0")]
        protected Guid m_guidDownloadPOU = Guid.NewGuid();

        /// <summary>
        /// ID of the FB_Exit method that GenerateCode emits for the standard trace only.
        /// </summary>
        [DefaultSerialization("ExitGuid")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageVersion("3.3.0.0")]
        protected Guid m_guidExitMethod = Guid.NewGuid();

        /// <summary>
        /// Maps generated POU and method names to GUIDs through GetVisuGuid. Because it is
        /// serialized, the same names yield the same IDs in later builds. Entries are only added,
        /// never removed, by the code here.
        /// </summary>
        [DefaultSerialization("VisuCodeGuids")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageVersion("3.3.0.0")]
        protected Hashtable m_htVisuGuids = new Hashtable();

        /// <summary>
        /// Assigned in the constructor, so TraceSettings is non-null on a newly built object unless
        /// a caller sets it to null.
        /// </summary>
        [DefaultSerialization("TraceSettings")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageVersion("3.3.0.0")]
        private ITraceSettings _tsSettings;

        [DefaultSerialization("RecordList")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageVersion("3.3.0.0")]
        [Obsolete("DO NOT USE")]
        private ITraceRecordList _trlRecords;

        /// <summary>
        /// The single record whose task, trigger, condition, buffer and variable settings drive all
        /// code generation in this class; it is also exposed as Record.
        /// </summary>
        [DefaultSerialization("Record")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageVersion("3.3.2.0")]
        private ITraceRecord _trRecord;

		/// <summary>
		/// True only for the duration of PutApplicationModel. GetLanguageModelLanguageModel checks
		/// it to decide whether to write the standard application part.
		/// </summary>
		private bool _bPutApplicationModel;

		protected ArrayList m_alTracePOUsAnsFBs = null;

		/// <summary>
		/// Set through MetaObject. ApplicationGuid, ParentApplicationGuid, SimpleName, DeviceGuid
		/// and UpdateMemorySettings read it directly, so it must be set before they are used;
		/// MessageGuidPragma alone falls back to Guid.Empty.
		/// </summary>
		private IMetaObject _metaObject;

		static TraceObject()
		{
			s_oeHook = new TraceObjectEventWatcher();
		}

		/// <summary>
		/// A new object starts with TraceSettings built with false and a record named "Trace";
		/// HandleRenamed later sets the record name to the object's name.
		/// </summary>
		public TraceObject()
		{
            _tsSettings = new TraceSettings(false);
            _trRecord = new TraceRecord("Trace");
		}
        /// <summary>
        /// Serialized as TraceDataConfig; duplication creates a new table for the copy instead of
        /// sharing this one.
        /// </summary>
        [StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.New),DefaultSerialization("TraceDataConfig")]
		public Hashtable TraceDataConfig
		{
			set
			{
				m_hashTraceDataConfig = value;
			}
			get
			{
				return m_hashTraceDataConfig;
			}
		}
		[DefaultDuplication(DuplicationMethod.New),DefaultSerialization("TraceOutputConfig"),StorageVersion("3.3.0.0")]
		public Hashtable TraceOutputConfig
		{
			set
			{
				m_hashTraceOutputConfig = value;
			}
			get
			{
				return m_hashTraceOutputConfig;
			}
		}
		#region ITraceObject-Member

        /// <summary>
        /// Plain accessor over _tsSettings with no validation, so it returns whatever was last
        /// assigned.
        /// </summary>
        public ITraceSettings TraceSettings
        {
            set
            {
                _tsSettings = value;
            }
            get
            {
                return _tsSettings;
            }
        }

        /// <summary>
        /// Kept for the interface only: the getter always returns null and the setter discards the
        /// value, leaving _trRecordList untouched.
        /// </summary>
        [Obsolete("DO NOT USE")]
        public ITraceRecordList RecordList
        {
            set
            {
            }
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The code generators read this property, so assigning a different record changes the next
        /// generated language model.
        /// </summary>
        public ITraceRecord Record
        {
            get
            {
                return _trRecord;
            }
            set
            {
                _trRecord = value;
            }
        }

        #endregion
		#region ITraceObject3 members
        /// <summary>
        /// Returns a new, unattached record each call; it is not stored in _trRecord.
        /// </summary>
        public ITraceRecord CreateTraceRecord()
        {
            return new TraceRecord();
        }
        /// <summary>
        /// Each call creates a variable with a freshly generated GUID, so two calls never share an
        /// ID.
        /// </summary>
        public ITraceVariable CreateTraceVariable()
        {
            return new TraceVariable(Guid.NewGuid());
        }
        #endregion
        #region ITraceObjectEditor2 members
        /// <summary>
        /// Reuses CreateTraceVariable, so the returned object also carries a new GUID.
        /// </summary>
        public ITraceMgrVariable CreateTraceMgrVariable()
        {
            return CreateTraceVariable();// (as is - we have identical interfaces)
        }
        /// <summary>
        /// Unlike CreateTraceRecord, the packet comes with trigger and condition info objects
        /// already created, so callers can fill them without null checks.
        /// </summary>
        public ITraceMgrPacket CreateTraceMgrPacket()
        {
            TraceRecord tr = new TraceRecord();
            tr.tmiTrigger = new TraceMgrInfo();
            tr.tmiCondition = new TraceMgrInfo();
            return tr;
        }
        public ITraceMgrInfo CreateTraceMgrVariableInfo()
        {
            return new TraceMgrInfo();
        }
        public ITraceTypeHelper GetTypeHelper()
        {
            return new TraceTypeHelper();
        }
        /// <summary>
        /// Reads bGenerateVisuCode from the current record. It decides whether
        /// GetLanguageModelLanguageModel writes the visu part and whether UpdateGuids pre-creates
        /// visu IDs.
        /// </summary>
        public bool HasVisuRecords
        {
            get
            {
                return Record.bGenerateVisuCode;
            }
        }
        /// <summary>
        /// The flag is set only inside the try and cleared in finally. Any GetLanguageModel call
        /// made while PutLanguageModel runs therefore includes the standard application part. Later
        /// calls omit it, even if PutLanguageModel throws.
        /// </summary>
        public void PutApplicationModel()
        {
            try
            {
                _bPutApplicationModel = true;
                ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
                lmm.PutLanguageModel(this, true);
            }
            finally
            {

                _bPutApplicationModel = false;
            }
        }
        #endregion
        #region ILanguageModelProvider Members
        /// <summary>
        /// Returns an empty string when the object has no parent, when the parent is not an
        /// application, when the application has no IPlcLogicObject parent, or when no task
        /// configuration child is found. Any exception goes to Debug.Fail and yields an empty
        /// string.
        /// </summary>
        public string GetLanguageModel()
        {
            try
            {
                if (MetaObject.ParentObjectGuid == Guid.Empty)
                {
                    return string.Empty;
                }

                ITaskConfigObject objTask = null;


                Guid guidDeviceID = Guid.Empty;
                Guid guidAppID = Guid.Empty;

                string stDeviceName = "";
                string stAppName = "";

                // try get device/app stuff
                IMetaObjectStub metaParent = SystemInstances.ObjectMgr.GetMetaObjectStub(MetaObject.ProjectHandle, MetaObject.ParentObjectGuid);
                IMetaObject metaApp = null;
                IPlcLogicObject objDevice = null;
                // Only application parents are handled. For any other parent type objTask stays
                // null and the method returns an empty string below.
                if (typeof(IApplicationObject).IsAssignableFrom(metaParent.ObjectType))
                {
                    // application
                    metaApp = SystemInstances.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, MetaObject.ParentObjectGuid);
                    if (metaApp != null)
                    {
                        IMetaObject metaDevice = SystemInstances.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, metaApp.ParentObjectGuid);
                        if (metaDevice != null)
                        {
                            objDevice = metaDevice.Object as IPlcLogicObject;
                        }
                    }
                    // An application whose parent is not an IPlcLogicObject has no device to build
                    // for, so no code is produced.
                    if (objDevice == null)
                    {
                        // top-level application: fail
                        return string.Empty;
                    }
                    guidDeviceID = objDevice.MetaObject.ObjectGuid;
                    guidAppID = metaApp.ObjectGuid;
                    stAppName = metaApp.Name;
                    stDeviceName = objDevice.DeviceName;


                    // try get task
                    foreach (Guid guid in metaApp.SubObjectGuids)
                    {
                        if (typeof(ITaskConfigObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(MetaObject.ProjectHandle, guid).ObjectType))
                        {
                            objTask = (ITaskConfigObject)SystemInstances.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, guid).Object;
                            break;
                        }
                    }
                }

                if (objTask == null)
                {
                    return "";
                }
                return GetLanguageModelLanguageModel(guidDeviceID, guidAppID, objTask, stDeviceName, stAppName);
            }
            catch (Exception ex)
            {
                Debug.Fail("GetLanguageModel:" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Writes a language-model-list root with the parts in a fixed order: standard application
        /// model, visu model, then external functions. The external function declarations are
        /// always written, so the list is never empty even when both code parts are skipped.
        /// </summary>
        private string GetLanguageModelLanguageModel(Guid guidDeviceID, Guid guidAppID, ITaskConfigObject objTask, string stDeviceName, string stAppName)
        {
            StringWriter sw = new StringWriter();
            XmlWriter xmlwriter = new XmlTextWriter(sw);
            xmlwriter.WriteStartElement("language-model-list");
            if (_bPutApplicationModel)
            {

                GenerateCode(xmlwriter, guidDeviceID, guidAppID, stDeviceName, stAppName, objTask, false);
            }
            if (HasVisuRecords)
            {
                GenerateCode(xmlwriter, guidDeviceID, guidAppID, stDeviceName, stAppName, objTask, true);
            }
            AddExternalLinkedFunctions(xmlwriter, guidDeviceID, guidAppID);
            xmlwriter.WriteEndElement();
            return sw.ToString();
        }
        /// <summary>
        /// Writes one language-model element. It holds the application header (standard only) and
        /// the helper FB (standard) or manager FB (visu). Then comes the proxy PROGRAM, the
        /// download POU that registers it, and, for the standard trace without errors, FB_Exit. The
        /// proxy POU is assembled in its own writer inside ppc and copied in raw after the FB, so
        /// the FB precedes it in the output.
        /// </summary>
        private void GenerateCode(XmlWriter xmlwriter, Guid guidDeviceID, Guid guidAppID, string stDeviceName, string stAppName, ITaskConfigObject TaskConfig, bool bGenerateVisuCode)
        {
            xmlwriter.WriteStartElement("language-model");
            xmlwriter.WriteAttributeString("plclogic-id", XmlConvert.ToString(guidDeviceID));
            // ID for copy list
            xmlwriter.WriteAttributeString("object-id", MetaObject.ObjectGuid.ToString());
            // Visu code goes directly into the parent application. The standard trace uses the
            // object's own GUID as application-id and declares an application element that names
            // the real application as its parent.
            if (bGenerateVisuCode)
            {
                xmlwriter.WriteAttributeString("application-id", XmlConvert.ToString(guidAppID));
            }
            else
            {
                xmlwriter.WriteAttributeString("application-id", XmlConvert.ToString(MetaObject.ObjectGuid));// selbst
                xmlwriter.WriteStartElement("application");
                // Dots are removed from the qualified name. For a parent application "App" and an
                // object "Trace1", ApplicationName is "App.__Trace1" and the attribute becomes
                // "App__Trace1".
                xmlwriter.WriteAttributeString("application", ApplicationName.Replace(".", ""));
                xmlwriter.WriteAttributeString("plclogic", stDeviceName);
                xmlwriter.WriteAttributeString("parent-application-id", XmlConvert.ToString(guidAppID));
                xmlwriter.WriteAttributeString("memory-settings-provider-id", XmlConvert.ToString(MetaObject.ObjectGuid));// selbst
                xmlwriter.WriteEndElement();
            }

            string stProxyName = MetaObject.Name;

            ITraceRecord tr = _trRecord;
            Guid guidTaskId = Guid.Empty;
            // Matches the record's task name against task names exactly. If none matches,
            // guidTaskId stays Guid.Empty, and GetDownloadPOUBody then emits an error instead of
            // the slot registration.
            foreach (ITaskObject to in TaskConfig.Tasks)
            {
                if (to.Name == tr.stTaskName)
                {
                    guidTaskId = to.MetaObject.ObjectGuid;
                    break;
                }
            }
            PreparePouCreation ppc = new PreparePouCreation();
            string stPouName = stProxyName + "_" + tr.stTaskName;
            Guid guidPOU = tr.guidPOU;
            if (bGenerateVisuCode)
            {
                string stRecord = tr.stRecordName;
                stPouName = stProxyName + "_" + stRecord;
                if (TOU.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 0, 0))
                {
                    stPouName += "_VISU";
                }
                else
                {
                    stPouName += "_Visu";
                }
                guidPOU = GetVisuGuid(stPouName);
            }


            // The proxy POU gets its own writer because it must be finished before it can be
            // placed after the FB that GenerateCode writes into the main writer.
            StringWriter swProxyPou2 = new StringWriter();
            XmlWriter xmlwriterProxyPous2 = new XmlTextWriter(swProxyPou2);
            xmlwriterProxyPous2.WriteStartElement("pou");
            xmlwriterProxyPous2.WriteAttributeString("name", stPouName);

            // These slot numbers must match the nSlotNumber values used in GetDownloadPOUBody and
            // GetExitMethodBody: 44000 for visu, 45000 for the standard trace.
            if (bGenerateVisuCode) // nur fuer Visu-Trigger
            {
                xmlwriterProxyPous2.WriteAttributeString("slot", XmlConvert.ToString(44000));
            }
            else
            {
                xmlwriterProxyPous2.WriteAttributeString("slot", XmlConvert.ToString(45000));
            }
            xmlwriterProxyPous2.WriteAttributeString("task-id", XmlConvert.ToString(guidTaskId));
            xmlwriterProxyPous2.WriteAttributeString("id", XmlConvert.ToString(guidPOU));
            ppc.guidTask = guidTaskId;
            ppc.taskName = tr.stTaskName;
            ppc.guidPOU = tr.guidPOU;
            ppc.stringwriter = swProxyPou2;
            ppc.xmlwriter = xmlwriterProxyPous2;
            ppc.name = stPouName;
            // Create xml-undostring
            if (!bGenerateVisuCode)
            {
                if (TOU.CompilerVersionToUse >= new Version(3, 4, 1, 0))
                {
                    CreateXmlForFb_v3410(xmlwriter);
                }
                else
                {
                    CreateXmlForFb(xmlwriter);
                }
            }

            StringBuilder sbProxyPouItf2 = new StringBuilder();
            StringBuilder sbProxyPouBody2 = new StringBuilder();
            // The flag value is written as its long integer into the pou_flag attribute that opens
            // the proxy interface.
            CompiledPOUFlags flags = CompiledPOUFlags.SIF_FB_TRACE;

            string pouFlags = ((long)flags).ToString();
            string attrPousFlags = "{attribute 'pou_flag' := '" + pouFlags + "'}\r\n";
            string attrHide = "{attribute 'hide'}\r\n";
            string attrDsRw = "{attribute 'DataSource' := 'readwrite'}\r\n";
            string attrOdd = "{attribute 'OriginalDataSourceType' := 'duplicate'}\r\n";

            sbProxyPouItf2.Append(attrPousFlags);
            // The standard proxy is hidden. The visu proxy is marked as a read-write data source
            // that is duplicated, so the visu can drive its bLoad, bSave and bReset inputs.
            if (!bGenerateVisuCode)
            {
                sbProxyPouItf2.Append(attrHide);
            }
            else
            {
                sbProxyPouItf2.Append(attrDsRw);
                sbProxyPouItf2.Append(attrOdd);
            }

            // message guid
            sbProxyPouItf2.Append(MessageGuidPragma);
            sbProxyPouBody2.Append("<![CDATA[" + MessageGuidPragma + "{implicit on}");

            // Only the PROGRAM header is written here; the chosen generator appends the VAR
            // sections to the same builder and the body statements to sbProxyPouBody2.
            sbProxyPouItf2.Append("<![CDATA[{implicit on} PROGRAM " + ppc.name);
            if (!bGenerateVisuCode)
            {
                if (TOU.CompilerVersionToUse >= new Version(3, 4, 1, 0))
                {
                    CreateXmlForStandardTracePOU_v3410(sbProxyPouItf2, sbProxyPouBody2);
                }
                else
                {
                    CreateXmlForStandardTracePOU(sbProxyPouItf2, sbProxyPouBody2);
                }
            }
            else
            {
                CreateXmlForExtendedTracePOU(sbProxyPouItf2, sbProxyPouBody2, ppc.name + "_FB");
            }

            // Both builders are closed with their CDATA terminators before WriteRaw, which copies
            // them unescaped; the opening and closing markers must stay balanced or the XML is
            // malformed.
            sbProxyPouBody2.Append(" {implicit off}");
            ppc.xmlwriter.WriteStartElement("interface");
            sbProxyPouItf2.Append("]]>");
            ppc.xmlwriter.WriteRaw(sbProxyPouItf2.ToString());
            ppc.xmlwriter.WriteEndElement();
            ppc.xmlwriter.WriteStartElement("body");
            sbProxyPouBody2.Append("]]>");
            ppc.xmlwriter.WriteRaw(sbProxyPouBody2.ToString());
            ppc.xmlwriter.WriteEndElement();


            // write end element
            ppc.xmlwriter.WriteEndElement();
            // The manager FB type that the visu proxy declares as TraceManager is written here,
            // ahead of the proxy program text.
            if (bGenerateVisuCode)
            {
                if (TOU.CompilerVersionToUse >= new Version(3, 4, 1, 0))
                {
                    CreateXmlForExtendedTraceFB_v3410(xmlwriter, ppc, stAppName);
                }
                else
                {
                    CreateXmlForExtendedTraceFB(xmlwriter, ppc, stAppName);
                }
            }
            // The finished proxy POU is inserted as raw text, so it appears after the helper or
            // manager FB and before the download POU.
            xmlwriter.WriteRaw(ppc.stringwriter.ToString());

            // Standard traces use the fixed name with m_guidDownloadPOU. A visu trace of object
            // "Trace1" uses "__SPECIAL__DOWNLOAD__POU_Trace1_VISU" with an ID from GetVisuGuid.
            string stDownloadPOUName = "__SPECIAL__DOWNLOAD__POU";
            Guid guidDownloadPOU = m_guidDownloadPOU;
            if (bGenerateVisuCode)
            {
                stDownloadPOUName += "_" + stProxyName + "_VISU";
                guidDownloadPOU = GetVisuGuid(stDownloadPOUName);
            }


            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(guidDownloadPOU));
            xmlwriter.WriteAttributeString("name", stDownloadPOUName);
            xmlwriter.WriteAttributeString("download_slot", XmlConvert.ToString(123));
            bool writeOocSlot = true;
            if (bGenerateVisuCode)
            {
                //no online change slot for visu traces from V3.4.4.70 (below V3.5.0.0) and from V3.5.2.0
                if (TOU.CompilerVersionToUse >= new Version(3, 5, 2, 0) ||
                    (TOU.CompilerVersionToUse >= new Version(3, 4, 4, 70) &&
                    !(TOU.CompilerVersionToUse >= new Version(3, 5, 0, 0))))
                {
                    writeOocSlot = false;
                }
            }
            if (writeOocSlot)
            {
                xmlwriter.WriteAttributeString("online_change_slot", XmlConvert.ToString(123));
            }
            
            // Unlike the proxy POU, interface and body are written with WriteElementString, so the
            // text is XML-escaped rather than inserted raw.
            string stInterface = GetDownloadPOUInterface(stDownloadPOUName);
            bool bError = false;
            string stBody = GetDownloadPOUBody(stAppName, ppc, out bError, stAppName, bGenerateVisuCode);
            xmlwriter.WriteElementString("interface", stInterface);
            xmlwriter.WriteElementString("body", stBody);

            xmlwriter.WriteEndElement();

            // The standard FB_Exit is written only when a task was found; the visu FB_Exit is
            // created by the extended FB generators instead.
            if (!bError && !bGenerateVisuCode)
            {
                CreateExitMethod(xmlwriter, m_guidTraceFB, m_guidExitMethod, ppc, stAppName, bGenerateVisuCode);
            }
            xmlwriter.WriteEndElement(); // language-model'

        }
        /// <summary>
        /// Attaches an FB_Exit method to the POU given by guidFB. The standard trace passes
        /// m_guidTraceFB; the visu generators pass the manager FB's ID. The unregistration body
        /// comes from GetExitMethodBody.
        /// </summary>
        private void CreateExitMethod(XmlWriter xmlwriter, Guid guidFB, Guid guidExit, PreparePouCreation ppc, string stAppName, bool bGenerateVisuCode)
        {
            xmlwriter.WriteStartElement("method");
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(guidExit));
            xmlwriter.WriteAttributeString("pou-id", XmlConvert.ToString(guidFB));
            xmlwriter.WriteAttributeString("name", "FB_Exit");

            string stExit = GetExitMethodInterface();
            string stBody = GetExitMethodBody(stAppName, ppc, stAppName, bGenerateVisuCode);
            xmlwriter.WriteElementString("interface", stExit);
            xmlwriter.WriteElementString("body", stBody);
            xmlwriter.WriteEndElement();
        }

        /// <summary>
        /// Writes two separate language-model elements, each declaring one external function with a
        /// fixed ID, so that generated code can call SysTimeGetMs and SysTimeRtcGet. Both use the
        /// object's own GUID as application-id, like the standard application part.
        /// </summary>
        private void AddExternalLinkedFunctions(XmlWriter xmlwriter, Guid guidDeviceID, Guid guidAppID)
        {
            xmlwriter.WriteStartElement("language-model");
            xmlwriter.WriteAttributeString("plclogic-id", XmlConvert.ToString(guidDeviceID));
            xmlwriter.WriteAttributeString("application-id", XmlConvert.ToString(MetaObject.ObjectGuid));// selbst
            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("id", "04281EE4-F557-4802-AB56-33B1F6CA7CBA");
            xmlwriter.WriteAttributeString("name", "SysTimeGetMS");
            xmlwriter.WriteAttributeString("external", "true");
            string stItf = "{implicit on}\r\n      \t\t\t\t    {attribute 'signature_flag' := '4294967296'}\r\n\t\t\t\t\t\tFUNCTION SysTimeGetMs : UDINT\r\n\t\t\t\t\t\tVAR\r\n\t\t\t\t\t\tEND_VAR\r\n\t\t\t\t\t\t{implicit off}";
            xmlwriter.WriteElementString("interface", stItf);
            xmlwriter.WriteEndElement();
            xmlwriter.WriteEndElement();

            xmlwriter.WriteStartElement("language-model");
            xmlwriter.WriteAttributeString("plclogic-id", XmlConvert.ToString(guidDeviceID));
            xmlwriter.WriteAttributeString("application-id", XmlConvert.ToString(MetaObject.ObjectGuid));// selbst
            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("id", "AB31079B-7BE5-4fa4-A46A-DC37CDD70162");
            xmlwriter.WriteAttributeString("name", "SysTimeRtcGet");
            xmlwriter.WriteAttributeString("external", "true");
            stItf = "{attribute 'signature_flag' := '4294967296'}\r\n\t\t\tFUNCTION SysTimeRtcGet : DWORD\r\n\t\t\tVAR_IN_OUT\r\n\t\t\t\tpResult : UDINT;\r\n\t\t\tEND_VAR\r\n\t\t\tVAR\r\n\t\t\tEND_VAR";
            xmlwriter.WriteElementString("interface", stItf);
            xmlwriter.WriteEndElement();
            xmlwriter.WriteEndElement();
        }
        /// <summary>
        /// Returns the stored GUID for a name, or creates, stores and returns a new one.
        /// "Trace1_Rec_VISU" thus maps to the same ID on every call and, since the table is
        /// serialized, in later sessions. The Contains check keeps Add from throwing on a repeated
        /// name.
        /// </summary>
        private Guid GetVisuGuid(string stName)
        {
            Guid guid;
            if (m_htVisuGuids.Contains(stName))
            {
                guid = (Guid)m_htVisuGuids[stName];
            }
            else
            {
                guid = Guid.NewGuid();
                m_htVisuGuids.Add(stName, guid);
            }
            return guid;
        }

		/// <summary>
		/// Older trigger generator. It always declares the trigger BOOL in sbItf, returns its name,
		/// and returns an empty string only when the trigger expression cannot be resolved. With
		/// prefix "", trigger "TRIGGER_" and unique name "x_100_0" the trigger is "TRIGGER_x_100_0"
		/// and the old value "Old_x_100_0". The extended FB passes an array element prefix and an
		/// empty unique name instead.
		/// </summary>
		private string AddTriggerCode(StringBuilder sbItf, StringBuilder sbBody, string stPrefix, string stUniqueName, string stTrigger, string stOldTrigger, string stTriggerName, ITraceRecord tr)
		{
            sbItf.Append("{p " + ((int)InputPosition.VARIABLE_DECLARATION_BASE).ToString() + "}");
            sbBody.Append("{p " + ((int)InputPosition.VARIABLE_DECLARATION_BASE).ToString() + "}");
            string stTriggerVar = stPrefix + stTrigger + stUniqueName;
            sbItf.Append(stTriggerVar + ": BOOL := FALSE;");

            // check if any trigger vas defined at all
            if (tr.teTriggerEdge == TriggerEdge.TRIG_NONE
                || tr.stTriggerVariable.Length == 0
                || ((tr.tfTriggerFlags & TriggerFlags.TRIGF_USE_TRIGGER_VARIABLE) == TriggerFlags.TRIGF_NONE)
                )
            {
                return stTriggerVar;
            }

            // get trigger variable info
            IECExprInfo iei = TOU.GetIECExprInfo(tr.stTriggerVariable, MetaObject.ParentObjectGuid);
            if (iei == null)
            {
                return string.Empty;
            }

            // An analog trigger needs a level unless a trigger name override is given; without one
            // the trigger stays declared but never set.
            if (!iei.IsBitAccess && iei.Type.Class != TypeClass.T_BOOL)
            {
                if (tr.stTriggerLevel == string.Empty && string.IsNullOrEmpty(stTriggerName))
                {
                    // level required for analog types
                    return stTriggerVar;
                }
            }

            // The edge test runs only while the trigger is still FALSE, so once set it stays TRUE;
            // nothing in this generated code resets it.
            sbBody.Append("IF NOT " + stTriggerVar + " THEN ");
            string stOldTriggerVar = stPrefix + stOldTrigger + stUniqueName;
            string t = tr.stTriggerVariable;
            // An explicit trigger name replaces the expression, and a property with a monitor is
            // read through that monitor instead of the property itself.
            if (!string.IsNullOrEmpty(stTriggerName))
            {
                t = stTriggerName;
            }
            else if (iei.IsProperty && iei.PropertyMonitor != string.Empty)
            {
                t = iei.PropertyMonitor;
            }
            if (iei.Type.Class == TypeClass.T_BOOL || iei.IsBitAccess) // Bit / BOOL-Trigger
            {
                stOldTriggerVar = stPrefix + stOldTrigger + stUniqueName;

                // Initialwert fuer ALten Triggerwert
                if (((iei.Var != null) && (iei.Var.Initial != null)))
                {
                    sbItf.Append(stOldTriggerVar + ": BOOL := " + iei.Var.Initial.ToString() + ";");
                }
                else
                {
                    sbItf.Append(stOldTriggerVar + ": BOOL := FALSE;");
                }
                switch (tr.teTriggerEdge)
                {
                    // In this file the falling-edge case fires when the old value was FALSE and
                    // the current one is TRUE, and the raising-edge case fires for TRUE followed
                    // by FALSE; the newer generator follows the same convention.
                    case TriggerEdge.TRIG_FALLING_EDGE:
                        sbBody.Append("IF (NOT " + stOldTriggerVar + " AND " + t + ") THEN ");
                        sbBody.Append(stTriggerVar + " := TRUE; ");
                        sbBody.Append("END_IF ");
                        break;
                    case TriggerEdge.TRIG_RAISING_EDGE:
                        sbBody.Append("IF (" + stOldTriggerVar + " AND NOT " + t + ") THEN ");
                        sbBody.Append(stTriggerVar + " := TRUE; ");
                        sbBody.Append("END_IF ");
                        break;
                    case TriggerEdge.TRIG_BOTH_EDGES:
                        sbBody.Append("IF (" + stOldTriggerVar + " <> " + t + ") THEN ");
                        sbBody.Append(stTriggerVar + " := TRUE; ");
                        sbBody.Append("END_IF ");
                        break;
                }
            }
            else// analog trigger
            {
                stOldTriggerVar = stPrefix + stOldTrigger + stUniqueName;
                // The old value is declared with the trigger's own type and starts at 0.
                sbItf.Append(stOldTriggerVar + ": " + iei.Type.ToString() + ":= 0;");

                switch (tr.teTriggerEdge)
                {
                    case TriggerEdge.TRIG_FALLING_EDGE:
                        // With level "10", an old value of 5 and a current value of 12 give 5 < 10
                        // AND 12 >= 10, so the trigger is set.
                        sbBody.Append("IF (" + stOldTriggerVar +
                            " < " + tr.stTriggerLevel + " AND " +
                            t +
                            " >= " + tr.stTriggerLevel + ") THEN ");
                        sbBody.Append(stTriggerVar + " := TRUE; ");
                        sbBody.Append("END_IF ");
                        break;
                    case TriggerEdge.TRIG_RAISING_EDGE:
                        sbBody.Append("IF (" + stOldTriggerVar +
                            " > " + tr.stTriggerLevel + " AND " +
                            t +
                            " <= " + tr.stTriggerLevel + ") THEN ");
                        sbBody.Append(stTriggerVar + " := TRUE; ");
                        sbBody.Append("END_IF ");
                        break;
                    case TriggerEdge.TRIG_BOTH_EDGES:
                        sbBody.Append("IF ((" + stOldTriggerVar +
                            " < " + tr.stTriggerLevel + " AND " +
                            t +
                            " >= " + tr.stTriggerLevel + ")" +
                            "  OR (" + stOldTriggerVar +
                            " > " + tr.stTriggerLevel + " AND " +
                            t +
                            " <= " + tr.stTriggerLevel + ")" +
                            ") THEN ");
                        sbBody.Append(stTriggerVar + " := TRUE; ");
                        sbBody.Append("END_IF ");
                        break;
                }
            }
            // Closes the IF NOT trigger block opened above.
            sbBody.Append("END_IF ");

            // Placed after the closing END_IF, so the old value is refreshed on every call,
            // including after the trigger has been set.
            sbBody.Append(stOldTriggerVar + " := " + t + "; ");
            return stTriggerVar;
        }
		#region 3410 Stuff
        /// <summary>
        /// Newer trigger generator. It declares TRIGGER_VAL_OLD as a persistent variable and
        /// TRIGGER_VAL/TRIGGER_LVL as temporaries, and appends code that sets m_bTriggerFired.
        /// bUseTrigger is false only when no trigger is configured. The error returns below leave
        /// it true, so the caller still emits the trigger timestamp code.
        /// </summary>
        private void AddTriggerCode_v3410(StringBuilder sbVar, StringBuilder sbVarTemp, StringBuilder sbBody, ITraceRecord tr, out bool bUseTrigger)
        {
			bUseTrigger = true;
            // check if any trigger is defined at all
            if (tr.teTriggerEdge == TriggerEdge.TRIG_NONE
                || tr.stTriggerVariable.Trim() == string.Empty
                || ((tr.tfTriggerFlags & TriggerFlags.TRIGF_USE_TRIGGER_VARIABLE) == TriggerFlags.TRIGF_NONE)
            )
            {
				bUseTrigger = false;
                return;
            }


            // get trigger variable info
            IECExprInfo iei = TOU.GetIECExprInfo(tr.stTriggerVariable, MetaObject.ParentObjectGuid);
            if (iei == null ||
					iei.Var == null ||
					iei.Type is IPointerType ||
					iei.Type is IReferenceType)
            {
				 string stErr = string.Format(Strings.InvalidTriggerVariable, tr.stTriggerVariable);
				sbVar.Append("{p " + ((int)InputPosition.VARIABLE_DECLARATION_BASE).ToString() + "}\r\n");
                sbVar.Append("{error '" + stErr + "'}\r\n");
                return;
            }

            if (iei.IsProperty && iei.IsBitAccess)
            {
                string strErr = string.Format(Strings.InvalidTriggerVariablePropAndBit, tr.stTriggerVariable);
                sbVar.Append("{p " + ((int)InputPosition.VARIABLE_DECLARATION_BASE).ToString() + "}\r\n");
                sbVar.Append("{error '" + strErr + "'}\r\n");
                return;
            }

            if (!iei.IsBitAccess && iei.Type.Class != TypeClass.T_BOOL)
            {
                // A non-BOOL, non-bit trigger needs a level to compare against; an empty or blank
                // level is reported and no trigger code is produced.
                if (tr.stTriggerLevel.Trim() == string.Empty)
                {
                    // level required for analog types
                    string strErr = Strings.TriggerLevelRequired;
                    sbVar.Append("{p " + ((int)InputPosition.VARIABLE_DECLARATION_BASE).ToString() + "}\r\n");
                    sbVar.Append("{error '" + strErr + "'}\r\n");
                    return;
                }
            }

			//version 3.4.2.0 - trigger expr may not contain pointer deref
			if (TOU.CompilerVersionToUse >= new Version(3, 4, 2, 0))
			{
				if (TOU.ContainsPointerDeref(tr.stTriggerVariable))
				{
					sbVar.Append("{p " + ((int)InputPosition.VARIABLE_DECLARATION_BASE).ToString() + "}\r\n");
					sbBody.AppendFormat("{{error '{0}'}}\r\n", Strings.TriggerIsPointerDeRef); 
				}
			}

            // A bit access is treated as BOOL even if the containing type is not, so the edge test
            // uses the BOOL condition builder.
            bool bBoolTrigger = iei.Type.Class == TypeClass.T_BOOL || iei.IsBitAccess;
            string stTypeName = bBoolTrigger ? "BOOL" : iei.Type.ToString();
            sbVar.Append("  TRIGGER_VAL_OLD  : " + stTypeName + ";\r\n");
            sbVarTemp.Append("  TRIGGER_VAL : " + stTypeName + ";\r\n");
            if (!bBoolTrigger)
            {
                sbVarTemp.Append("  TRIGGER_LVL : " + stTypeName + ";\r\n");
            }

            string stTriggerVar = tr.stTriggerVariable;
            if (iei.IsProperty && iei.PropertyMonitor != string.Empty)
            {
                stTriggerVar = iei.PropertyMonitor;
            }

            // Code creieren 

            sbBody.Append("{p " + ((int)InputPosition.VARIABLE_DECLARATION_BASE).ToString() + "}");
            // Passing true makes the trigger and level expressions be copied into temporaries once
            // per cycle before the comparison.
            sbBody.Append(CreateTriggerCode(stTriggerVar, tr.stTriggerLevel, tr.teTriggerEdge, bBoolTrigger, true));
        }

        /// <summary>
        /// Generated shape: IF NOT m_bTriggerFired, optionally copy the trigger into TRIGGER_VAL,
        /// then, only when m_state.iState &gt; 0, copy the level and test the edge condition. After
        /// that TRIGGER_VAL_OLD is updated, still inside the outer IF. While the state machine has
        /// not started, only the old value is tracked. Once the trigger fires, both test and update
        /// stop.
        /// </summary>
        private static string CreateTriggerCode(string stTriggerName, string stTriggerLevel, TriggerEdge tedge, bool bBoolTrigger, bool bUseTemporaries)
        {
            StringBuilder sb = new StringBuilder();

            // Trigger-Wert kopieren
            sb.Append("IF NOT m_bTriggerFired THEN\r\n");
            if (bUseTemporaries)
            {
                sb.Append("  TRIGGER_VAL := " + stTriggerName + ";\r\n");
            }

            sb.Append("  IF (m_state.iState > 0) THEN\r\n");

            string stTriggerExpr = null;
            // Without temporaries, the trigger and level expressions are inlined into the
            // condition and into the TRIGGER_VAL_OLD assignment.
            string stTriggerVar = bUseTemporaries ? "TRIGGER_VAL" : stTriggerName;
            string stTriggerLvl = bUseTemporaries ? "TRIGGER_LVL" : stTriggerLevel;
            if (bBoolTrigger)
            {
                stTriggerExpr = CreatTriggerCondBool(stTriggerVar, stTriggerLvl, tedge);
            }
            else
            {
                stTriggerExpr = CreateTriggerCondAnalog(stTriggerVar, stTriggerLvl, tedge);
            }

            // The level copy is appended after the state check but before the condition that reads
            // TRIGGER_LVL, so the comparison always sees the level evaluated in the same cycle,
            // even when the level is itself a variable.
            if (!bBoolTrigger)
            {
                if (bUseTemporaries)
                {
                    // Trigger-Level kopieren (kann evtl. auch Variable sein), darueber wird unten ein Vergelich mit der Triggervariablen durchgefuehrt.
                    sb.Append("  TRIGGER_LVL := " + stTriggerLevel + ";\r\n");
                }
            }

            // Both callers reach this only with an edge other than TRIG_NONE, since they check for
            // it before calling, so the condition builders never return null here.
            sb.Append("IF (" + stTriggerExpr + ") THEN\r\n");
            sb.Append("  m_bTriggerFired  := TRUE;\r\n");
            sb.Append("END_IF\r\n");
            sb.Append("END_IF\r\n");
            sb.AppendFormat("TRIGGER_VAL_OLD := {0};\r\n", bUseTemporaries ? "TRIGGER_VAL" : stTriggerVar);
            sb.Append("END_IF\r\n");

            return sb.ToString();
        }
        /// <summary>
        /// Places {0} as the current value and {1} as the level, each in parentheses, so level
        /// expressions such as "a+b" compare as a whole. For falling edge with temporaries the
        /// result is "TRIGGER_VAL_OLD &lt; (TRIGGER_LVL) AND (TRIGGER_VAL) &gt;= (TRIGGER_LVL)". It
        /// returns null for TRIG_NONE.
        /// </summary>
        private static string CreateTriggerCondAnalog(string stTriggerVar, string stTriggerLvl, TriggerEdge tedge)
        {
            string stCond = null;
            switch (tedge)
            {
                case TriggerEdge.TRIG_FALLING_EDGE:
                    stCond = "TRIGGER_VAL_OLD < ({1}) AND ({0}) >= ({1})";
                    break;
                case TriggerEdge.TRIG_RAISING_EDGE:
                    stCond = "TRIGGER_VAL_OLD > ({1}) AND ({0}) <= ({1})";
                    break;
                case TriggerEdge.TRIG_BOTH_EDGES:
                    stCond = "(TRIGGER_VAL_OLD < ({1}) AND ({0}) >= ({1})) OR\r\n" +
                        "    (TRIGGER_VAL_OLD > ({1}) AND ({0}) <= ({1}))";
                    break;
            }
            if (stCond == null)
            {
                return null;
            }
            return string.Format(stCond, stTriggerVar, stTriggerLvl);
        }

        /// <summary>
        /// The level argument is not used for BOOL triggers; only the current value is placed into
        /// the format, and TRIG_NONE yields null.
        /// </summary>
        private static string CreatTriggerCondBool(string stTriggerVar, string stTriggerLvl, TriggerEdge tedge)
        {
            string stCond = null;
            switch (tedge)
            {
                case TriggerEdge.TRIG_FALLING_EDGE:
                    stCond = "NOT TRIGGER_VAL_OLD AND ({0})";
                    break;
                case TriggerEdge.TRIG_RAISING_EDGE:
                    stCond = "TRIGGER_VAL_OLD AND NOT ({0})";
                    break;
                case TriggerEdge.TRIG_BOTH_EDGES:
                    stCond = "TRIGGER_VAL_OLD  <> ({0})";
                    break;
            }
            if (stCond == null)
            {
                return null;
            }
            return string.Format(stCond, stTriggerVar);
        }
        #endregion
		/// <summary>
		/// For "__SPECIAL__DOWNLOAD__POU" it returns "{implicit on} PROGRAM
		/// __SPECIAL__DOWNLOAD__POU {implicit off}"; the doubled braces are format escapes.
		/// </summary>
		private string GetDownloadPOUInterface(string stPouName)
		{
			return string.Format("{{implicit on}} PROGRAM {0} {{implicit off}}", stPouName);
		}
        private string GetDownloadPOUBody(string stApplicationName, PreparePouCreation ppc, out bool bError, string stAppName, bool bGenerateVisuCode)
        {
            bError = false;
            StringBuilder sb = new StringBuilder();
            sb.Append("{implicit on}\r\n");
            // message guid
            sb.Append(MessageGuidPragma);
            if (ppc.guidTask == Guid.Empty)
            {
                sb.Append("{p " + ((int)InputPosition.BODY_BASE).ToString() + "}\r\n");
                string stErr = string.Format(Strings.TaskNotDefined_1, _trRecord.stRecordName);
                sb.Append("{error '" + stErr + "'}\r\n");
                bError = true;
            }
            else if (!bGenerateVisuCode)
            {
                sb.AppendFormat("__sys__register__slot__pou(stTaskName := '{0}', stApplicationName := __ApplicationName.__ParentApplicationName, nSlotNumber := 45000, dwFunctionPointer := ADR({1}));\r\n",
                    ppc.taskName, ppc.name);
            }
            else
            {
                sb.AppendFormat("__sys__register__slot__pou(stTaskName := '{0}', stApplicationName := '{1}', nSlotNumber := 44000, dwFunctionPointer := ADR({2}));\r\n",
                       ppc.taskName, stAppName, ppc.name);
            }
            sb.Append("{implicit off}\r\n");
            return sb.ToString();
        }
        /// <summary>
        /// FB_Exit takes the bInCopyCode input, matching the method signature the FB_Init interface
        /// below uses.
        /// </summary>
        private string GetExitMethodInterface()
        {
            return "{implicit on} \r\n            METHOD FB_Exit : BOOL \r\n            VAR_INPUT\r\n                bInCopyCode : BOOL;\r\n            END_VAR\r\n            {implicit off}";
        }
        /// <summary>
        /// Mirrors GetDownloadPOUBody with the unregister call. Task name, application expression,
        /// slot number and program address must stay identical to the registration, or the slot
        /// entry will not match.
        /// </summary>
        private string GetExitMethodBody(string stApplicationName, PreparePouCreation ppc, string stAppName, bool bGenerateVisuCode)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{implicit on}\r\n");
            // message guid
            sb.Append(MessageGuidPragma);
            if (!bGenerateVisuCode)
            {
                sb.AppendFormat("__sys__unregister__slot__pou(stTaskName := '{0}', stApplicationName := __ApplicationName.__ParentApplicationName, nSlotNumber := 45000, dwFunctionPointer := ADR({1}));\r\n",
                    ppc.taskName, ppc.name);
            }
            else
            {
                if (ppc.name.Equals(ppc.name))
                {
                    sb.AppendFormat("__sys__unregister__slot__pou(stTaskName := '{0}', stApplicationName := '{1}', nSlotNumber := 44000, dwFunctionPointer := ADR({2}));\r\n",
                        ppc.taskName, stAppName, ppc.name);
                }
            }
            sb.Append("{implicit off}\r\n");
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Pre-3.4.1 standard generator. For each variable it declares a TRACE_FB instance, a
        /// timestamp array and a value array, then calls the instance each cycle with the
        /// variable's address. Positions use nBase = (i + 1) * 100, so GetPositionText can recover
        /// the variable index: variable 0 uses 100 plus the offset.
        /// </summary>
        private void CreateXmlForStandardTracePOU(StringBuilder sbItf, StringBuilder sbBody)
        {
            ILanguageModelManager3 mgr = SystemInstances.LanguageModelMgr as ILanguageModelManager3;
            ITypeInfo2 ti = (ITypeInfo2)mgr.TypeInfo;
            sbItf.Append(" VAR\r\n__bBitAccess: BOOL;");

            var tr = (ITraceRecord3)(Record);
            for (int i = 0; i < tr.VariableList.Count; i++)
            {
                //Write variable declarations
                var v = tr.VariableList[i];

                int nBase = (i + 1) * 100;

                string datatype = "__LAZY";
                // The buffer size check uses at least the pointer size per entry. With 1000
                // entries of 8 bytes the product is 8000, below 0x7FFF (32767); 5000 such entries
                // give 40000 and produce the error.
                int nTypeSize = ti.GetSize(TypeClass.T_POINTER, null);
                IECExprInfo iei = TOU.GetIECExprInfo(v.stVariableName, MetaObject.ParentObjectGuid);
                if (iei != null)
                {
                    datatype = iei.Type.ToString();
                    nTypeSize = Math.Max(ti.GetSize(iei.Type.Class, null), nTypeSize);
                }
                else
                {
                    string stErr = Strings.InvalidTraceVariable;
                    stErr = string.Format(stErr, v.stVariableName);
                    sbItf.Append("{messageguid '" + MetaObject.ObjectGuid.ToString() + "'}\r\n");
                    sbItf.Append("{p " + (nBase + (int)InputPosition.VARIABLE_DECLARATION).ToString() + "}\r\n");
                    sbItf.Append("{error '" + stErr + "'}\r\n");
                    continue;
                }
                // Combines name, buffer size and index, e.g. "PLC_PRG.a[1]" with 100 entries at
                // index 0 becomes "PLC_PRG_a_1_100_0". The index keeps duplicate variable names
                // apart.
                string stUniqueName = UniqueIECIdentifier(v.stVariableName, tr.uiBufferEntries, i);

                sbItf.Append("{p " + (nBase + (int)InputPosition.TRACEFB_DECLARATION).ToString() + "}");
                sbItf.Append("INST_" + stUniqueName + ":TRACE_FB;");
                if ((long)tr.uiBufferEntries * nTypeSize > 0x7FFF)
                {
                    //trace buffer too big
                    sbItf.Append("{p " + (nBase + (int)InputPosition.BUFFER_SIZE).ToString() + "}\r\n");
                    string stErr = Strings.BufferSizeTooBig;
                    stErr = string.Format(stErr, v.stVariableName);
                    sbItf.Append("{error '" + stErr + "'}\r\n");
                }

                sbItf.Append("TIMESTAMPS_" + stUniqueName + ":ARRAY[0.." + (tr.uiBufferEntries - 1).ToString() + "] OF UDINT;");
                sbItf.Append("VALUES_" + stUniqueName + ":ARRAY[0.." + (tr.uiBufferEntries - 1).ToString() + "] OF " + datatype + ";");

                // Each variable gets its own trigger BOOL and old value. An empty result stops the
                // loop, so variables after the one with an invalid trigger produce no code.
                string stTriggerName = AddTriggerCode(sbItf, sbBody, "", stUniqueName, "TRIGGER_", "Old_", "", tr);
                if (string.IsNullOrEmpty(stTriggerName))
                {
                    // invalid trigger variable
                    sbItf.Append("{p " + ((int)InputPosition.TRACEFB_TRIGGER).ToString() + "}\r\n");
                    string stErr = Strings.InvalidTriggerVariable;
                    stErr = string.Format(stErr, tr.stTriggerVariable);
                    sbItf.Append("{error '" + stErr + "'}\r\n");
                    break;
                }

                // write command
                if (tr.stCondition != string.Empty)
                {
                    sbBody.Append("{p " + ((int)InputPosition.BODY_CONDITION).ToString() + "}");
                    sbBody.Append("IF (" + tr.stCondition + ") THEN \r\n");
                }

                string stVariable = v.stVariableName;
                // The FB receives an address through ADR, so a bit access is first copied into the
                // shared __bBitAccess BOOL. Each FB call consumes that copy immediately, so all
                // bit variables can share it.
                if (iei.IsBitAccess)
                {
					sbBody.AppendFormat("__bBitAccess := {0};", v.stVariableName);
                    stVariable = "__bBitAccess";
                }
                else if (iei.IsProperty)
                {
                    // Write property to temporary variable first (we cannot get the address of a property
                    // unless it's a monitor)
                    if (iei.PropertyMonitor != string.Empty)
                    {
                        stVariable = iei.PropertyMonitor;
                    }
                    else
                    {
                        string stPropertyTemp = "tmp_" + stUniqueName;
                        sbItf.AppendFormat("{0}: {1};\r\n", stPropertyTemp, iei.Type.ToString());
                        sbBody.AppendFormat("{0} := {1};\r\n", stPropertyTemp, stVariable);
                        stVariable = stPropertyTemp;
                    }
                }

                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_INIT).ToString() + "}");
                sbBody.Append("INST_" + stUniqueName + "(");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_VARIABLE).ToString() + "}");
                sbBody.Append("VARIABLE := ADR(" + stVariable + "),");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_VALUES).ToString() + "}");
                sbBody.Append("VALUES := ADR(VALUES_" + stUniqueName + "),");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_VARIABLE_SIZE).ToString() + "}");
                sbBody.Append("TYPESIZE := INT_TO_DWORD(SIZEOF(" + stVariable + ")),");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_BUFFER_SIZE).ToString() + "}");
                sbBody.Append("BUFFERSIZE := " + tr.uiBufferEntries + ",");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_VALUES_AFTER_TRIGGER).ToString() + "}");
                sbBody.Append("VALUESAFTERTRIGGER := " + tr.uiPostTriggerSamples + ",");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_TIMESTAMPS).ToString() + "}");
                sbBody.Append("TIMESTAMPS := ADR(TIMESTAMPS_" + stUniqueName + "),");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_TRIGGER).ToString() + "}");
                sbBody.Append("TRIGGER := " + stTriggerName + ",");
                sbBody.Append("{p " + (nBase + (int)InputPosition.TRACEFB_CYCLES_TO_LEAVE).ToString() + "}");
                sbBody.Append("CYCLETOLEAVE := " + tr.uiEveryNCycles + ");");

                if (tr.stCondition != string.Empty)
                {
                    sbBody.Append("END_IF");
                }
            }
            sbItf.Append(" END_VAR ");
        }
        /// <summary>
        /// Newer standard generator. One TraceState instance m_state drives sampling for all
        /// variables. Each variable only gets a value array written at m_state.nSample, and
        /// timestamps go to one shared array. Declarations are collected separately into VAR and
        /// VAR_TEMP builders and only appended to the interface at the end.
        /// </summary>
        private void CreateXmlForStandardTracePOU_v3410(StringBuilder sbItf, StringBuilder sbBody)
        {
			var tr = (ITraceRecord3)Record;
            StringBuilder sbVar = new StringBuilder();
            StringBuilder sbVarTemp = new StringBuilder();
            ILanguageModelManager3 mgr = SystemInstances.LanguageModelMgr as ILanguageModelManager3;
            ITypeInfo2 ti = (ITypeInfo2)mgr.TypeInfo;

            sbVar.Append("  {p " + ((int)InputPosition.TRACEFB_DECLARATION).ToString() + "}\r\n");
            sbVar.Append("  m_state : TraceState;\r\n");
            sbVar.Append("  timeStamps : ARRAY[0.." + (tr.uiBufferEntries - 1) + "] OF UDINT;\r\n");
            sbVar.Append("  m_bTriggerFired  : BOOL := FALSE;\r\n");
            sbVar.Append("  TRIGGERDATE      : DATE_AND_TIME;\r\n");
            sbVar.Append("  TRIGGERTIMESTAMP : UDINT;\r\n");
			bool bUseTrigger;
			AddTriggerCode_v3410(sbVar, sbVarTemp, sbBody, tr, out bUseTrigger);

            // TraceState-FB aufrufen
            sbBody.Append("IF (m_state.iState <> 3) THEN\r\n");

            // Record?
            sbBody.Append("{p " + ((int)InputPosition.BODY_CONDITION).ToString() + "}\r\n");
			if (tr.stCondition.Trim() != string.Empty)
			{
				if (TOU.CompilerVersionToUse >= new Version(3, 4, 2, 0))
				{
					if (TOU.ContainsPointerDeref(tr.stCondition))
					{
						sbBody.AppendFormat("{{error '{0}'}}\r\n", Strings.RecordConditionContainsPointerDeRef); 
					}
				}
			}
			
			var guardConditions = TOU.GetRecordGuards(tr.stCondition, tr.VariableList, new Version(3, 5, 1, 0));
			foreach (string gc in guardConditions)
			{
				sbBody.Append("IF " + gc + " THEN\r\n");
			}
            uint uiPreCyclePost = tr.uiPostTriggerSamples;
            sbBody.Append("{p " + ((int)InputPosition.TRACESTATE).ToString() + "}\r\n");
			// The record's buffer size, post-trigger samples and cycle gap are passed to m_state
			// on every call, together with the trigger flag set by the trigger code.
			sbBody.Append("m_state(nBufferSize := " + tr.uiBufferEntries + ",\r\n");
            sbBody.Append("{p " + ((int)InputPosition.TRACESTATE_POST_TRIGGER).ToString() + "}\r\n");
			sbBody.Append("      nSamplesAfterTrigger := " + uiPreCyclePost + ",\r\n");
            sbBody.Append("{p " + ((int)InputPosition.TRACESTATE_TRIGGER).ToString() + "}\r\n");
            sbBody.Append("      bTrigger := m_bTriggerFired,\r\n");
            sbBody.Append("{p " + ((int)InputPosition.TRACESTATE_CYCLE_GAP).ToString() + "}\r\n");
			sbBody.Append("      nCycleGap := " + tr.uiEveryNCycles + ");\r\n");

            // When a trigger is configured, the relative timestamp and the real-time clock are
            // captured in the cycle where m_state reports the trigger event.
            if (bUseTrigger)
            {
                sbVarTemp.Append("  RESULT      : UDINT := 0;\r\n");
                // Zeit beim Trigger auslesen -> fuer absolute Zeit in Trace-Record
                sbBody.Append("IF m_state.bTriggerEvent THEN\r\n");
                sbBody.Append("  TRIGGERTIMESTAMP := m_state.udiTimeStamp;\r\n");
                sbBody.Append("  TRIGGERDATE      := DWORD_TO_DT(SysTimeRtcGet(RESULT));\r\n");
                sbBody.Append("END_IF\r\n");
            }

            // Values are stored only in cycles where m_state sets bRecord, i.e. on every
            // nCycleGap-th call until the trace is finished.
            sbBody.Append("IF m_state.bRecord THEN\r\n");
            sbBody.Append("  timeStamps[m_state.nSample] := m_state.udiTimeStamp;\r\n");

            for (int i = 0; i < tr.VariableList.Count; i++)
            {

                // get variable
                var v = tr.VariableList[i];
                int nBase = (i + 1) * 100;
                IECExprInfo iei = TOU.GetIECExprInfo(tr.VariableList[i].stVariableName, MetaObject.ParentObjectGuid);

                if ((iei == null) || (iei.Var == null) ||
                    (iei.Type is IPointerType) || (iei.Type is IReferenceType))
                {
                    string stErr = Strings.InvalidTraceVariable;
                    stErr = string.Format(stErr, tr.VariableList[i].stVariableName);
                    sbVar.Append("{messageguid '" + MetaObject.ObjectGuid.ToString() + "'}\r\n");
                    sbVar.Append("{p " + (nBase + (int)InputPosition.VARIABLE_DECLARATION).ToString() + "}\r\n");
                    sbVar.Append("{error '" + stErr + "'}\r\n");
                    continue;
                }
                if (iei.IsProperty && iei.IsBitAccess)
                {
                    string stErr = string.Format(Strings.InvalidTraceVariablePropAndBit, tr.VariableList[i].stVariableName);
                    sbVar.Append("{messageguid '" + MetaObject.ObjectGuid.ToString() + "'}\r\n");
                    sbVar.Append("{p " + (nBase + (int)InputPosition.VARIABLE_DECLARATION).ToString() + "}\r\n");
                    sbVar.Append("{error '" + stErr + "'}\r\n");
                    continue;
                }

                string datatype = iei.Type.ToString();
                string stUniqueName = UniqueIECIdentifier(tr.VariableList[i].stVariableName, tr.uiBufferEntries, i);
                string stBufferName = "VALUES_" + stUniqueName;

                // Puffer anlegen
                sbVar.Append("{p " + ((int)(nBase + InputPosition.TRACE_VARIBALE_NAME)).ToString() + "}\r\n");
                sbVar.Append(stBufferName + " : ARRAY[0.." + (tr.uiBufferEntries - 1) + "] OF " + datatype + ";\r\n");

                // Same size limit as the older generator: entries times the larger of type size
                // and pointer size must not exceed 0x7FFF.
                int nTypeSize = Math.Max(ti.GetSize(iei.Type.Class, null), ti.GetSize(TypeClass.T_POINTER, null));
                // Puffergroesse ueberschritten?
                if ((long)tr.uiBufferEntries * nTypeSize > 0x7FFF)
                {
                    sbVar.Append("{p " + (nBase + (int)InputPosition.BUFFER_SIZE).ToString() + "}\r\n");
                    string stErr = Strings.BufferSizeTooBig;
                    stErr = string.Format(stErr, tr.VariableList[i].stVariableName);
                    sbVar.Append("{error '" + stErr + "'}\r\n");
                }
                // Gewuenschte Variable in Puffer uebetragen.
                sbBody.Append("{p " + ((int)(nBase + InputPosition.TRACE_VARIBALE_NAME)).ToString() + "}\r\n");
                sbBody.Append("  " + stBufferName + "[m_state.nSample] := " + tr.VariableList[i].stVariableName + ";\r\n");
            }
            sbBody.Append("END_IF\r\n");
			foreach (string gc in guardConditions)
			{
				sbBody.Append("END_IF\r\n");
			}
			sbBody.Append("END_IF\r\n");
           
            // sbVar always holds the m_state declarations, so the VAR block is written in every
            // case; VAR_TEMP is written only when trigger code added temporaries.
            if (sbVar.Length != 0)
            {
                sbItf.Append("\r\nVAR\r\n");
                sbItf.Append(sbVar);
                sbItf.Append("END_VAR\r\n");
            }
            if (sbVarTemp.Length != 0)
            {
                sbItf.Append("VAR_TEMP\r\n");
                sbItf.Append(sbVarTemp);
                sbItf.Append("END_VAR\r\n");
            }
        }
        private static string UniqueIECIdentifier(string stVarName, uint uiBufferEntries, int iVariable)
        {
            return ToIECIdentifier(
				stVarName + "_" + 
                uiBufferEntries + "_" +
                iVariable);
        }

		/// <summary>
		/// Replaces each run of characters from ".[]()%^,_" with one underscore and keeps every
		/// other character. For example "a..b" becomes "a_b" and "x[1]_2" becomes "x_1_2".
		/// </summary>
		private static string ToIECIdentifier(string stVarName)
		{
            string stSpecial = ".[]()%^,_";
			StringBuilder sb = new StringBuilder(stVarName.Length);
			bool bLastUnderscore = false;
			foreach (char c in stVarName)
			{
				if (stSpecial.IndexOf(c) != -1)
				{
					if (!bLastUnderscore)
					{
						bLastUnderscore = true;
						sb.Append('_');
					}
				}
				else
				{
					sb.Append(c);
					bLastUnderscore = false;
				}
			}
			return sb.ToString();
		}

        /// <summary>
        /// Visu proxy body: bLoad, bSave and bReset each trigger one manager call and then reset
        /// themselves, so a visu writing TRUE causes exactly one action. TraceManager is then
        /// called every cycle. stFbInstName must equal the FB name written by the extended FB
        /// generators (ppc.name + "_FB").
        /// </summary>
        private void CreateXmlForExtendedTracePOU(StringBuilder sbItf, StringBuilder sbBody, string stFbInstName)
        {
            sbItf.AppendFormat(
								" VAR_INPUT\n" + 
								"\tbLoad: BOOL;\n" + 
								"\tbSave: BOOL;\n" + 
								"\tbReset: BOOL;\n" + 
								"END_VAR\n" + 
								"VAR\n" +
                                "\tTraceManager : {0};\n" + 
								"END_VAR\n"
								, stFbInstName);

            sbBody.Append(
            "IF bLoad THEN\n" +
            "\tTraceManager.LoadTraceConfig();\n" +
            "\tbLoad := FALSE;\n" +
            "END_IF\n" +
            "IF bSave THEN\n" +
            "\tTraceManager.SaveTraceConfig();\n" +
            "\tbSave := FALSE;\n" +
            "END_IF\n" +
            "IF bReset THEN\n" +
            "\tTraceManager.Reset();\n" +
            "\tbReset := FALSE;\n" +
            "END_IF\n" +
            "TraceManager();\n"
            );
        }
        /// <summary>
        /// Pre-3.4.1 visu generator. It writes a FUNCTION_BLOCK extending Default_Trace_Manager,
        /// whose body evaluates the trigger per configured entry and then calls SUPER^(). It also
        /// writes FB_Init, FB_Reinit, Initialize and FB_Exit methods, whose IDs come from
        /// GetVisuGuid.
        /// </summary>
        private void CreateXmlForExtendedTraceFB(XmlWriter xmlwriter, PreparePouCreation ppc, string stAppName)
        {
            uint uiMaxBufferEntries = 0;
            // XML-Creation
            string stName = ppc.name + "_FB";
            Guid gdTraceFB = GetVisuGuid(stName);
            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("name", stName);
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(gdTraceFB));

            xmlwriter.WriteStartElement("interface");

            StringBuilder sbItf = new StringBuilder();
            StringBuilder sbBody = new StringBuilder();
            StringBuilder sbVarTemp = new StringBuilder();
            StringBuilder sbBodyFb = new StringBuilder();

            string stMessageGuidFb = "{attribute 'OriginalDataSourceType' := 'duplicate_tracefb'}\r\n";

            // Drops the last underscore segment, so "Trace1_Rec_VISU" gives "Trace1_Rec"; that
            // value becomes m_stFileName in the initialization code.
            string recordName = ppc.name.Remove(ppc.name.LastIndexOf('_'));
            sbItf.AppendFormat("{1}FUNCTION_BLOCK {0}  EXTENDS Default_Trace_Manager\r\n" +
                "VAR\r\n" +
                "\nm_dwOffsetVars: DWORD;\n" +
                "m_dwOffsetTimeStamps: DWORD;\n", ppc.name + "_FB", stMessageGuidFb);

            sbBodyFb.AppendFormat(
                "m_stFileName := '{1}';\n" +
                "m_stApplicationName := '{0}';\n" +
                "m_pArrTraceVars := ADR(m_arrTraceVars);\n" +
                "m_pArrTraceBuffer := ADR(m_arrTraceBuffer);\n" +
                "m_pArrTraceBufferTimeStamps := ADR(m_arrTraceBufferTimeStamps);\n" +
                "m_dwOffsetVars := 0;\n" +
                "m_dwOffsetTimeStamps := 0;\n",
                stAppName, recordName);

            // The generated body copies the trigger through m_pbTrigger when that pointer is set,
            // then loops over all configured trace entries.
            sbBody.Append("<![CDATA[ IF m_pbTrigger <> 0 THEN\n" + "\tm_bTrigger := m_pbTrigger^;\n" +
                "FOR m_iCount := 0 TO m_nTraceVars - 1 DO\n");
				var tr = (ITraceRecord3)Record;
            
                int iC = 0;
            for (int i = 0; i < tr.VariableList.Count; i++)
			{
				var wrVis = tr.VariableList[i];
                // Every variable shares the record's buffer size, so after the first iteration
                // uiMaxBufferEntries equals uiBufferEntries; with no variables it stays 0.
                if (tr.uiBufferEntries > uiMaxBufferEntries)
                {
                    uiMaxBufferEntries = tr.uiBufferEntries;
                }
                sbBody.AppendFormat("IF m_pArrTraceVars^[m_iCount].bSet THEN\n;");
                string stPrefix = "m_pArrTraceVars^[m_iCount].b";
                // The trigger code refers to the current array element: with this prefix the
                // trigger is "m_pArrTraceVars^[m_iCount].bTrigger", its old value
                // "...bOldTrigger", and the compared value is m_bTrigger.
                AddTriggerCode(sbVarTemp, sbBody, stPrefix, "", "Trigger", "OldTrigger", "m_bTrigger", tr);
                sbBody.Append("\rEND_IF\r");

                if (tr.stCondition != string.Empty)
                {
                    sbBody.Append("{p " + ((int)InputPosition.BODY_CONDITION).ToString() + "}");
                    sbBody.Append("IF (" + tr.stCondition + ") THEN");
                }
				string recordVariable = wrVis.stVariableName;
                //if it is not lower than 3.4.0.x - write additional pointers to arrays in VAR section
                if (TOU.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 0, 0))
                {
                    sbItf.AppendFormat(
                        "m_pArrTraceVar_{0} : POINTER TO ARRAY[0.." + (tr.uiBufferEntries - 1) + "] OF DWORD;\n",
                        i);
                    sbBodyFb.AppendFormat("m_pArrTraceVar_{0} := m_pArrTraceBuffer + m_dwOffsetVars;\n", i);
                }
				// Each entry's data starts at the running offset, which is then advanced by buffer
				// size times variable size and rounded up to a multiple of 4. With 10 entries of 1
				// byte the offset grows by 10, and since 10 MOD 4 is 2 it is raised to 12.
				sbBodyFb.AppendFormat(
					"m_pArrTraceVars^[{0}].varInfo.stVariableName := '{1}';\n" +
					"m_pArrTraceVars^[{0}].varInfo.dwType := __TYPEOF({1});\n" +
					"m_pArrTraceVars^[{0}].varInfo.dwSize := SIZEOF({1});\n" +
					"m_pArrTraceVars^[{0}].varInfo.pVariable := ADR({1});\n" +
					"m_pArrTraceVars^[{0}].dwTraceDataOffset := m_dwOffsetVars;\n" +
					"m_pArrTraceVars^[{0}].uiBufferSize := {2};\n" +
					"m_pArrTraceVars^[{0}].dwValuesAfterTrigger := {3};\n" +
					"m_pArrTraceVars^[{0}].nCyclesToLeave := {4};\n" +
					"m_pArrTraceVars^[{0}].bSet := TRUE;\n" +
					"m_dwOffsetVars := m_dwOffsetVars + (m_pArrTraceVars^[{0}].uiBufferSize * m_pArrTraceVars^[{0}].varInfo.dwSize);\n" +
					"IF (m_dwOffsetVars MOD 4) <> 0 THEN\n" +
					"\tm_dwOffsetVars := m_dwOffsetVars + (4 - (m_dwOffsetVars MOD 4));\n" +
					"END_IF\n",
					i, recordVariable, tr.uiBufferEntries, tr.uiPostTriggerSamples, tr.uiEveryNCycles);

                if (tr.stCondition != string.Empty)
                {
                    sbBody.Append("END_IF");
                }
                // Every variable writes the same assignment, so the trigger pointer ends up
                // pointing at the record's trigger expression.
                if (!string.IsNullOrEmpty(tr.stTriggerVariable))
                {
                    sbBodyFb.AppendFormat("m_pbTrigger := ADR({0});\n", tr.stTriggerVariable);
                }
                ++iC;
            }
            // The buffer size is 4 DWORD-sized units per entry per variable; 3 variables with 100
            // entries give 1200.
            sbBodyFb.AppendFormat(
                        "m_nTraceVars := {0};\n" +
                        "m_dwTraceBufferSize := {1};\n" +
                        "m_bRemote := FALSE;\n",
                        iC, (iC * 4 * uiMaxBufferEntries));

            sbBody.Append("" +
                "\nEND_FOR" +
                "\nEND_IF" +
                "\nSUPER^();" +
                "\n " +
                "]]>");

            // Define how runtime trace should work
            //Variables defined here will not be overwritten at copy process
            stMessageGuidFb = "{attribute 'DataSource' := 'read'}\r\n";
            string stMessageGuidFb2="{attribute 'OriginalDataSourceType' := 'original'}\r\n";
            // The item array has one element per variable; with no variables its upper bound is
            // -1.
            sbItf.AppendFormat("{1}{2}m_arrTraceVars : ARRAY[0 .. {0}] OF DUT_TraceItem;\n", iC - 1, stMessageGuidFb,stMessageGuidFb2);
            //if it is not lower than 3.4.0.x
            if (TOU.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 0, 0))
            {
                sbItf.AppendFormat("{1}m_arrTraceBuffer : ARRAY[0 .. {0}] OF DWORD;\n", iC * 4 * (uiMaxBufferEntries - 1), stMessageGuidFb);
                sbItf.AppendFormat("{1}m_arrTraceBufferTimeStamps : ARRAY[0 .. {0}] OF DWORD;\n", uiMaxBufferEntries - 1, stMessageGuidFb);
            }
            else
            {
                sbItf.AppendFormat("{1}m_arrTraceBuffer : ARRAY[0 .. {0}] OF DWORD;\n", iC * 4 * uiMaxBufferEntries, stMessageGuidFb);
                sbItf.AppendFormat("{1}m_arrTraceBufferTimeStamps : ARRAY[0 .. {0}] OF DWORD;\n", 4 * uiMaxBufferEntries, stMessageGuidFb);
            }
            sbItf.Append("END_VAR\n");

            string sFb = sbItf.ToString();
            string sFbBody = sbBody.ToString();

            xmlwriter.WriteRaw(sFb);
            xmlwriter.WriteEndElement();

            xmlwriter.WriteStartElement("body");
            xmlwriter.WriteRaw(sFbBody);
            xmlwriter.WriteEndElement();

            xmlwriter.WriteEndElement();

            // Method names are concatenated without a separator, e.g. "Trace1_Rec_VISU_FBFB_Init".
            // These are the same keys UpdateGuids pre-creates, so both paths map to the same IDs.
            string methodInitName = stName + "FB_Init";
            string methodReinitName = stName + "FB_Reinit";
            string methodExitName = stName + "FB_Exit";
            string methodInitializeName = stName + "Initialize";
            Guid gdInit = GetVisuGuid(methodInitName);
            Guid gdReinit = GetVisuGuid(methodReinitName);
            Guid gdExit = GetVisuGuid(methodExitName);
            Guid gdInitialize = GetVisuGuid(methodInitializeName);

            // FB_Init and FB_Reinit both just call Initialize, whose body is the per-variable
            // setup collected in sbBodyFb.
            CreateMethod(xmlwriter, gdInit, gdTraceFB, "FB_Init", InitInterface, InitBody);
            CreateMethod(xmlwriter, gdReinit, gdTraceFB, "FB_Reinit", ReInitInterface, ReInitBody);
            CreateMethod(xmlwriter, gdInitialize, gdTraceFB, "Initialize", InitializeInterface, sbBodyFb.ToString());
            CreateExitMethod(xmlwriter, gdTraceFB, gdExit, ppc, stAppName, true);
        }

        /// <summary>
        /// Newer visu generator. It copies each trace expression into a __LAZY proxy variable every
        /// cycle and records the proxy's address, so the runtime reads the copy rather than the
        /// original expression. Trigger and record condition code is chosen per compiler version,
        /// and the FB and its four methods are written as in the older generator.
        /// </summary>
        private void CreateXmlForExtendedTraceFB_v3410(XmlWriter xmlwriter, PreparePouCreation ppc, string stAppName)
        {
			// XML-Creation
			ITraceRecord3 tr = (ITraceRecord3)Record;

			string stName = ppc.name + "_FB";
            Guid gdTraceFB = GetVisuGuid(stName);
            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("name", stName);
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(gdTraceFB));

            xmlwriter.WriteStartElement("interface");

            StringBuilder sbItf = new StringBuilder();
            StringBuilder sbVarTrace = new StringBuilder();
            StringBuilder sbVarTemp = new StringBuilder();
            StringBuilder sbBody = new StringBuilder();
            StringBuilder sbInit = new StringBuilder();

            string stMessageGuidFb = "{attribute 'OriginalDataSourceType' := 'duplicate_tracefb'}\r\n";

            string recordName = ppc.name.Remove(ppc.name.LastIndexOf('_'));
            sbItf.AppendFormat("{1}FUNCTION_BLOCK {0}  EXTENDS Default_Trace_Manager\r\n", ppc.name + "_FB", stMessageGuidFb);

            // Parameter uebertragen
            // Puffer-Allokation gehoert in die Tracemanager-Referenz-Lib
            uint uiSampleAfterTrigger = tr.uiPostTriggerSamples;
            // The buffer size, post-trigger samples and cycle gap go to the base manager once in
            // Initialize, rather than per trace entry as in the older generator.
            sbInit.AppendFormat(
                "m_stFileName                := '{1}';\r\n" +
                "m_stApplicationName         := '{0}';\r\n" +
                "m_pArrTraceVars             := ADR(m_arrTraceVars);\r\n" +
                "m_pArrTraceBuffer           := ADR(m_arrTraceBuffer);\r\n" +
                "m_pArrTraceBufferTimeStamps := ADR(m_arrTraceBufferTimeStamps);\r\n" +
                "m_nBufferSize               := {2};\r\n" +
                "m_nSamplesAfterTrigger      := {3};\r\n" +
                "m_nCycleGap                 := {4};\r\n" +
                "dwOffsetVars                := 0;\r\n",
                stAppName,
                recordName,
                tr.uiBufferEntries,
                uiSampleAfterTrigger,
                tr.uiEveryNCycles
                );
            sbBody.Append(MessageGuidPragma + "\r\n");
            sbBody.Append("<![CDATA[");

			// Trigger-Code
			string stTrigger = tr.stTriggerVariable.Trim();
			bool bUseTrigger =
				stTrigger != string.Empty &&
				tr.teTriggerEdge != TriggerEdge.TRIG_NONE &&
				((tr.tfTriggerFlags & TriggerFlags.TRIGF_USE_TRIGGER_VARIABLE) != TriggerFlags.TRIGF_NONE);

			ITraceRecord trPriv = Record;

			// A trigger given as a parameter reference is reported as an error, and no trigger
			// code is generated for it.
			if (bUseTrigger && stTrigger.StartsWith("param::"))
			{
				//in 3.4.2.0 we cant use proxy pou parameter as trigger
				sbBody.Append("{p " + ((int)InputPosition.TRACEFB_TRIGGER).ToString() + "}\r\n");
				sbBody.AppendFormat("{{error '{0}'}}\r\n", Strings.VisuTraceDoesNotSupportParameters);
			}
			else if (bUseTrigger)
			{
				// TRIGGER_VAL_OLD is declared __LAZY. The never-executed IF FALSE assignment gives
				// it the trigger's type, so the old value matches the trigger without knowing the
				// type in this code.
				sbVarTrace.Append("  TRIGGER_VAL_OLD  : __LAZY;\r\n");
				sbBody.Append("{p " + ((int)InputPosition.TRACEFB_TRIGGER).ToString() + "}\r\n");
				//in case the type of trigger variable cannot be devined use this
				sbBody.Append("IF FALSE THEN\r\n");
				sbBody.AppendFormat("  TRIGGER_VAL_OLD := {0};\r\n", stTrigger);
				sbBody.AppendFormat("END_IF\r\n");
				sbBody.Append(PragmaIsExprBoolOrBit(stTrigger));
				sbBody.Append(CreateTriggerCode(stTrigger, Record.stTriggerLevel, tr.teTriggerEdge, true, false));
				sbBody.Append("{ELSE}\r\n");
                if (trPriv.stTriggerLevel.Trim() != string.Empty)
				{
					//analog trigger, trigger level is needed
					sbBody.Append(CreateTriggerCode(stTrigger, trPriv.stTriggerLevel, tr.teTriggerEdge, false, false));
				}
				else
				{
					string strErr = "";
					//get compiler version
					//new error message for new Compiler
					if (TOU.CompilerVersionToUse >= new Version(3, 4, 2, 0))
					{
						strErr = "{{error '{0}' show_compile}}\r\n";
					}
					else
					{
						strErr = "{{error '{0}'}}\r\n";
					}
					sbBody.AppendFormat(strErr, Strings.TriggerLevelRequired);
				}
				sbBody.Append("{END_IF}\r\n");

				//version 3.4.2.0 - trigger expr may not contain pointer deref
				//version 3.5.1.0 - support in AT %Q*
				string derefOp = null;
				if (
						(TOU.CompilerVersionToUse >= new Version(3, 4, 2, 0)
						&& TOU.IsPointerDeref(stTrigger, out derefOp))
					||
					(
						(TOU.CompilerVersionToUse >= new Version(3, 5, 1, 0)
							|| (TOU.CompilerVersionToUse >= new Version(3, 4, 4, 50) && !(TOU.CompilerVersionToUse >= new Version(3, 5, 0, 0))))
							&& TOU.ContainsPointerDeref(stTrigger)
					)
					
					)
				{
					sbBody.AppendFormat("{{error '{0}'}}\r\n", Strings.TriggerIsPointerDeRef);
				}
			}
			sbBody.Append("{p " + ((int)InputPosition.BODY_CONDITION).ToString() + "}\r\n");
			//version 3.4.2.0 - record condition expr may not contain pointer deref
			if (trPriv.stCondition.Trim() != string.Empty && TOU.CompilerVersionToUse >= new Version(3, 4, 2, 0) && TOU.ContainsPointerDeref(trPriv.stCondition))
			{
				sbBody.AppendFormat("{{error '{0}'}}\r\n", Strings.RecordConditionContainsPointerDeRef);
			}
			List<string> guardConditions = TOU.GetRecordGuards(trPriv.stCondition, Record.VariableList, 
																TOU.CompilerVersionToUse);
			// Newer compilers get m_bRecordCondition := TRUE followed by IF NOT g0 THEN FALSE
			// ELSIF NOT g1 THEN FALSE and so on. Later guards are evaluated only when earlier ones
			// hold, so a pointer check listed first protects the expressions after it. Older
			// compilers get one conjunction of all guards.
			if (TOU.CompilerVersionToUse >= new Version(3, 5, 1, 0) ||
				(TOU.CompilerVersionToUse >= new Version(3, 4, 4, 50) && !(TOU.CompilerVersionToUse >= new Version(3, 5, 0, 0))))
			{
				sbBody.AppendFormat("m_bRecordCondition := TRUE;\r\n", new object[] { });
				for (int termNr = 0; termNr != guardConditions.Count; ++termNr)
				{
					sbBody.AppendFormat("{0} NOT {1} THEN m_bRecordCondition := FALSE;\r\n",
						termNr == 0 ? "IF" : "ELSIF", guardConditions[termNr]);
				}
				if (guardConditions.Count != 0)
				{
					sbBody.AppendFormat("END_IF\r\n", new object[] { });
				}
			}
			else
			{
				string strRecCondition = TOU.Conjunction(guardConditions);
				sbBody.AppendFormat("m_bRecordCondition := {0};\r\n", strRecCondition);
			}

			string attrComplexDataSourceHack = String.Empty;
			if (TOU.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 5, 1, 0))
			{
				attrComplexDataSourceHack = "{attribute 'DataSourceNoSwapComplexValue'}\r\n";
			}


			// iC counts only variables that pass the checks below and is used for the entry count,
			// while declarations and array elements are indexed by uiIndex.
			int iC = 0;
			for (uint uiIndex = 0; uiIndex < tr.VariableList.Count; uiIndex++)
			{
				sbInit.Append("\r\n");
				int nBase = (int)(uiIndex + 1) * 100;
				var vi = tr.VariableList[(int)uiIndex];

				//pre-check of input
				if (vi.stVariableName.Trim() == "")
				{
					sbBody.Append("{p " + (nBase + (int)InputPosition.TRACE_VARIBALE_NAME).ToString() + "}\r\n");
					sbBody.AppendFormat("{{error '{0}'}}\r\n", string.Format(Strings.InvalidTraceVariable, vi.stVariableName));
					continue;
				}

				if (vi.stVariableName.Trim().StartsWith("param::"))
				{
					sbBody.Append("{p " + (nBase + (int)InputPosition.TRACE_VARIBALE_NAME).ToString() + "}\r\n");
					sbBody.AppendFormat("{{error '{0}'}}\r\n", Strings.VisuTraceDoesNotSupportParameters);
					continue;
				}

				sbVarTrace.AppendFormat(
					"m_pArrTraceVar_{0} : POINTER TO ARRAY[0.." + (tr.uiBufferEntries - 1) + "] OF DWORD;\r\n",
					uiIndex);

				sbInit.AppendFormat("m_pArrTraceVar_{0} := m_pArrTraceBuffer + dwOffsetVars;\r\n", uiIndex);

				string proxyPou = UniqueIECIdentifier(vi.stVariableName, tr.uiBufferEntries, (int)uiIndex);
				string proxyPouVarName = String.Format("PROXY_{0}", proxyPou);
				sbVarTrace.Append("{p " + (nBase + (int)InputPosition.TRACE_VARIBALE_NAME).ToString() + "}\r\n");
				sbVarTrace.AppendFormat("{0} : __LAZY;\r\n", proxyPouVarName);
				
				sbBody.Append("{p " + (nBase + (int)InputPosition.TRACE_VARIBALE_NAME).ToString() + "}\r\n");

				//if expr is pointer deref create temporary (for version 3.5.1.0 emit conditional statements around)
				string strPointerDerefOp; bool isPointerDeref = false;
				IEnumerable<string> guardedAccessExprn = null;
				if ((TOU.CompilerVersionToUse >= new Version(3, 5, 1, 0) || 
					(TOU.CompilerVersionToUse >= new Version(3, 4, 4, 50) && !(TOU.CompilerVersionToUse >= new Version(3, 5, 0, 0))))
					&& TOU.ContainsPointerDeref(vi.stVariableName))
				{
					guardedAccessExprn = TOU.GetPointerDerefs(vi.stVariableName);
					foreach (string guard in guardedAccessExprn)
					{
						sbBody.AppendFormat("IF ({0} <> 0) THEN\n", guard);
					}
				}
				else if (TOU.CompilerVersionToUse >= new Version(3, 4, 2, 0) &&
					TOU.IsPointerDeref(vi.stVariableName, out strPointerDerefOp))
				{
					sbBody.AppendFormat("IF ({0} <> 0) THEN\n", strPointerDerefOp);
					isPointerDeref = true;
				}

				// The proxy is refreshed from the original expression on every FB call, before
				// SUPER^() records it.
				sbBody.AppendFormat("{0} := {1};\r\n", proxyPouVarName, vi.stVariableName);

				//optionally close if
				if (guardedAccessExprn != null)
				{
					foreach (string guard in guardedAccessExprn)
					{
						sbBody.Append("END_IF\n");
					}
				}
				else if (isPointerDeref)
				{
					sbBody.Append("END_IF\n");
				}

				//attach rest of trace variable info to struct
				sbInit.Append("{p " + (nBase + (int)InputPosition.TRACEFB_INIT).ToString() + "}\r\n");
				sbInit.AppendFormat(
					"m_arrTraceVars[{0}].varInfo.stVariableName := '{1}';\r\n",
					uiIndex, vi.stVariableName);
				sbInit.Append(PragmaIsExprBoolOrBit(vi.stVariableName));
				/* Workaround for recorded BOOL VARs (FALSE edge). */
				/* Type must be a known value otherwise runtime */
				/* system ignores whole record. */
				sbInit.AppendFormat(
					"m_arrTraceVars[{0}].varInfo.dwType         := __TYPEOF(TRUE);\r\n",
					uiIndex);
				sbInit.Append("{ELSE}\r\n");
				sbInit.AppendFormat(
					"m_arrTraceVars[{0}].varInfo.dwType         := __TYPEOF({1});\r\n",
					uiIndex, proxyPouVarName);
				sbInit.Append("{END_IF}\r\n");
				// Offsets advance and align exactly as in the older generator, but the size comes
				// from SIZEOF of the proxy variable.
				sbInit.AppendFormat(
					  "m_arrTraceVars[{0}].varInfo.dwSize         := SIZEOF({1});\r\n" +
					  "m_arrTraceVars[{0}].varInfo.pVariable      := ADR({1});\r\n" +
					  "m_arrTraceVars[{0}].dwTraceDataOffset      := dwOffsetVars;\r\n" +
					  "m_arrTraceVars[{0}].uiBufferSize           := {2};\r\n" +
					  "m_arrTraceVars[{0}].bSet                   := TRUE;\r\n" +
					  "dwOffsetVars := dwOffsetVars + ({2} * SIZEOF({1}));\r\n" +
					  "IF (dwOffsetVars MOD 4) <> 0 THEN\r\n" +
					  "    dwOffsetVars := dwOffsetVars + (4 - (dwOffsetVars MOD 4));\r\n" +
					  "END_IF\r\n",
					uiIndex, proxyPouVarName, tr.uiBufferEntries);

				++iC;
			}

			//once again global info
			int nTraceVarsCount = iC;
			// The buffer holds 2 DWORDs per entry per accepted variable; 3 variables with 100
			// entries give 600 elements, declared as 0..599.
			long iTraceBufferSize = 2 * nTraceVarsCount * tr.uiBufferEntries;

            sbInit.AppendFormat(
                        "\r\nm_nTraceVars        := {0};\r\n" +
                        "m_dwTraceBufferSize := {1};\r\n" +
                        "m_bRemote           := FALSE;\r\n",
                        nTraceVarsCount, iTraceBufferSize);

			// SUPER^() runs the base manager's body after all proxies have been refreshed in this
			// cycle.
			sbBody.Append("\r\nSUPER^();\r\n ]]>");


            // Define how runtime trace should work
            //Variables defined here will not be overwritten at copy process
            stMessageGuidFb = "{attribute 'DataSource' := 'read'}\r\n";
            //original static array
            string stMessageGuidFb2 = "{attribute 'OriginalDataSourceType' := 'original'}\r\n";
            sbVarTrace.AppendFormat("{1}{2}m_arrTraceVars : ARRAY[0 .. {0}] OF DUT_TraceItem;\r\n",
								nTraceVarsCount - 1, stMessageGuidFb,stMessageGuidFb2);
			sbVarTrace.AppendFormat("{1}{2}m_arrTraceBuffer : ARRAY[0 .. {0}] OF DWORD;\r\n", 
								iTraceBufferSize - 1, stMessageGuidFb, attrComplexDataSourceHack);
			sbVarTrace.AppendFormat("{1}{2}m_arrTraceBufferTimeStamps : ARRAY[0 .. {0}] OF DWORD;\r\n", 
								tr.uiBufferEntries - 1, stMessageGuidFb, attrComplexDataSourceHack);

			if (sbVarTrace.Length > 0)
			{
				sbItf.Append("VAR\r\n");
				sbItf.Append(sbVarTrace);
				sbItf.Append("END_VAR\r\n");
			}

            if (sbVarTemp.Length > 0)
            {
                sbItf.Append("VAR_TEMP\r\n");
                sbItf.Append(sbVarTemp);
                sbItf.Append("END_VAR\r\n");
            }

			string sFb = sbItf.ToString();
            string sFbBody = sbBody.ToString();

            xmlwriter.WriteRaw(sFb);
            xmlwriter.WriteEndElement();

            xmlwriter.WriteStartElement("body");
            xmlwriter.WriteRaw(sFbBody);
            xmlwriter.WriteEndElement();

            xmlwriter.WriteEndElement();

            string methodInitName = stName + "FB_Init";
            string methodReinitName = stName + "FB_Reinit";
            string methodExitName = stName + "FB_Exit";
            string methodInitializeName = stName + "Initialize";
            Guid gdInit = GetVisuGuid(methodInitName);
            Guid gdReinit = GetVisuGuid(methodReinitName);
            Guid gdExit = GetVisuGuid(methodExitName);
            Guid gdInitialize = GetVisuGuid(methodInitializeName);

            CreateMethod(xmlwriter, gdInit, gdTraceFB, "FB_Init", InitInterface, InitBody);
            CreateMethod(xmlwriter, gdReinit, gdTraceFB, "FB_Reinit", ReInitInterface, ReInitBody);
            // Initialize uses the interface variant that declares dwOffsetVars, which the sbInit
            // code assigns and advances.
            CreateMethod(xmlwriter, gdInitialize, gdTraceFB, "Initialize", InitializeInterface_v3410, sbInit.ToString());
            CreateExitMethod(xmlwriter, gdTraceFB, gdExit, ppc, stAppName, true);
        }

        /// <summary>
        /// For "x" the result is "{IF (hastype (variable: x, BOOL)) OR (hastype (variable: x,
        /// BIT))}" after the doubled braces collapse; callers must follow it with {ELSE} or
        /// {END_IF} code and close it with {END_IF}.
        /// </summary>
        private string PragmaIsExprBoolOrBit(string stExpr)
        {
            const string strFormat =
                "{{IF (hastype (variable: {0}, BOOL)) OR (hastype (variable: {0}, BIT))}}";
            return string.Format(strFormat, stExpr);
        }

        private void CreateMethod(XmlWriter writer, Guid gdMethod, Guid gdPou, string stName, string stInterface, string stBody)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("id", XmlConvert.ToString(gdMethod));
            writer.WriteAttributeString("pou-id", XmlConvert.ToString(gdPou));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", MessageGuidPragma + stInterface);
            writer.WriteElementString("body", MessageGuidPragma + stBody);
            writer.WriteEndElement();
        }
        /// <summary>
        /// Uses the object's GUID when MetaObject is set and Guid.Empty otherwise, so generating
        /// code never fails for lack of a meta object.
        /// </summary>
        private string MessageGuidPragma
        {
            get
            {


                Guid messageGuid = Guid.Empty;
                if (_metaObject != null)
                {
                    messageGuid = _metaObject.ObjectGuid;
                }
                return GetMessageGuidPragma(messageGuid);
            }
        }
        private static string GetMessageGuidPragma(Guid gdObject)
        {
            return string.Format("{{messageguid '{0}'}}\r\n", gdObject);
        }
        /// <summary>
        /// Interface of the older Initialize method; it declares only iCount and no offset
        /// variable.
        /// </summary>
        public string InitializeInterface
        {
            get
            {
                return string.Format("METHOD Initialize: BOOL\r\nVAR\r\niCount : INT;\r\nEND_VAR\r\n");
            }
        }
        public string InitializeInterface_v3410
        {
            get
            {
                return string.Format("METHOD Initialize: BOOL\r\nVAR\r\n  iCount : INT;\r\n  dwOffsetVars : DWORD;\r\nEND_VAR\r\n");
            }
        }
        /// <summary>
        /// FB_Init takes bInitRetains and bInCopyCode and, through InitBody, delegates all work to
        /// Initialize.
        /// </summary>
        public string InitInterface
        {
            get
            {
                return string.Format("METHOD FB_Init: BOOL\r\nVAR_INPUT\r\n\tbInitRetains, bInCopyCode: BOOL;\r\nEND_VAR\r\n");
            }
        }
        public string InitBody
        {
            get
            {
                return string.Format("Initialize();\r\n");
            }
        }
        /// <summary>
        /// FB_Reinit declares no inputs, and ReInitBody also just calls Initialize, so setup after
        /// reinitialization matches setup at init.
        /// </summary>
        public string ReInitInterface
        {
            get
            {
                return "METHOD FB_Reinit: BOOL\r\n";
            }
        }
        public string ReInitBody
        {
            get
            {
                return string.Format("Initialize();\r\n");
            }
        }
        /// <summary>
        /// Writes TRACE_FB, used by the pre-3.4.1 standard trace. On each CYCLETOLEAVE-th call it
        /// stores a cumulative millisecond timestamp and copies TYPESIZE bytes from VARIABLE into
        /// the ring buffer at COUNTER. COUNTER wraps at BUFFERSIZE. If the millisecond clock goes
        /// backwards, CYCLE is set to NOW instead of the difference.
        /// </summary>
        private void CreateXmlForFb(XmlWriter xmlwriter)
        {
            // XML-Creation
            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("name", "TRACE_FB");
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(m_guidTraceFB));


            xmlwriter.WriteStartElement("interface");
            xmlwriter.WriteRaw("<![CDATA[FUNCTION_BLOCK TRACE_FB\n\r" +
                              "VAR_INPUT\n\r" +
                              "VARIABLE:POINTER TO BYTE;\n\r" +
                              "VALUES:POINTER TO BYTE;\n\r" +
                              "TYPESIZE:DWORD;\n\r" +
                              "BUFFERSIZE:DWORD;\n\r" +
                              "VALUESAFTERTRIGGER:DWORD;\n\r" +
                              "TIMESTAMPS:POINTER TO UDINT;\n\r" +
                              "TRIGGER:BOOL;\n\r" +
                              "CYCLETOLEAVE:INT;\n\r" +
                              "END_VAR\n\r" +
                              "VAR_OUTPUT\n\r" +
                              "COUNTER:INT:=0;\n\r" +
                              "TRIGGERDATE: DATE_AND_TIME;\n\r" +
                              "TRIGGERTIMESTAMP: UDINT;\n\r" +
                              "END_VAR\n\r" +
                              "VAR\n\r" +
                              "CYLCLESINCESTART:UDINT:=0;\n\r" +
                              "STARTED: BOOL := FALSE;\n\r" +
                              "STOPPED: BOOL := FALSE;\n\r" +
                              "INITED: BOOL := FALSE;\n\r" +
                              "CYCLE:UDINT;\n\r" +
                              "BEFORE:UDINT:=0;\n\r" +
                              "NOW:UDINT := 0;\n\r" +
                              "NewTime:POINTER TO UDINT;\n\r" +
                              "BeforeTime:POINTER TO UDINT;\n\r" +
                              "ValuePointer:POINTER TO BYTE;\n\r" +
                              "CYCLECOUNTER:INT:=0;\n\r" +
                              "LocalCounter: DWORD := 0;\n\r" +
                              "RESULT: UDINT := 0;\n\r" +
                              "END_VAR\n\r" +
                              "]]>");
            xmlwriter.WriteEndElement();

            xmlwriter.WriteStartElement("body");
            // After the trigger, CYLCLESINCESTART counts every call, not only sampled ones. With
            // VALUESAFTERTRIGGER 10 and CYCLETOLEAVE 1, STOPPED is set in the tenth call after the
            // trigger call, which still records, so 10 samples follow the trigger sample.
            xmlwriter.WriteRaw("<![CDATA[" +
                              "IF (CYCLECOUNTER MOD CYCLETOLEAVE) = 0 THEN " +
                              "IF NOT STOPPED THEN " +
                              " IF NOT INITED THEN " +
                              "  BEFORE:= SysTimeGetMs();" +
                              "  BeforeTime:= TIMESTAMPS + ((BUFFERSIZE - 1) * " +
                              " INT_TO_WORD(SIZEOF(CYCLE)));" +
                              "  BeforeTime := 0;" +
                              "  INITED := TRUE;" +
                              " END_IF " +
                              " NOW := SysTimeGetMs();" +
							  " IF BEFORE > NOW THEN " +
							  "\tCYCLE := NOW;" +
							  "\tBEFORE := NOW;" +
							  " ELSE " +
							  "\tCYCLE := NOW - BEFORE;" +
							  "\tBEFORE := NOW;" +
							  " END_IF " +
                              " NewTime:= TIMESTAMPS + INT_TO_DWORD(COUNTER) * INT_TO_WORD(SIZEOF(CYCLE));" +
                              " IF COUNTER = 0 THEN " +
                              "  BeforeTime:= TIMESTAMPS + ((BufferSize - 1) * INT_TO_WORD(SIZEOF(CYCLE)));" +
                              " ELSE " +
                              "  BeforeTime:= TIMESTAMPS + (INT_TO_DWORD(COUNTER - 1) * " +
                              " INT_TO_WORD(SIZEOF(CYCLE)));" +
                              " END_IF " +
                              " NewTime^:=  BeforeTime^ + CYCLE;" +
                              " FOR LocalCounter := 0 TO TypeSize - 1 DO " +
                              "  ValuePointer:=VALUES+ " +
                              "(INT_TO_DWORD(COUNTER) * TypeSize + LocalCounter);" +
                              "  ValuePointer^:=Variable^;" +
                              "  Variable:= Variable + 1;" +
                              " END_FOR " +
                              " COUNTER := (COUNTER +1) MOD DWORD_TO_INT(BUFFERSIZE);" +
                              "END_IF " +
                              "END_IF " +
                              "IF TRIGGER AND NOT(STARTED) AND NOT(STOPPED) THEN " +
                              " STARTED := TRUE;" +
                              " TRIGGERDATE := DWORD_TO_DT(SysTimeRtcGet(RESULT));" +
                              " TRIGGERTIMESTAMP:= NewTime^;" +
                              " CYLCLESINCESTART:=0;" +
                              "END_IF " +
                              "IF STARTED AND NOT(STOPPED) THEN " +
                              " IF CYLCLESINCESTART = VALUESAFTERTRIGGER THEN " +
                              "  STOPPED:=TRUE;" +
                              " END_IF " +
                              " CYLCLESINCESTART:=CYLCLESINCESTART+1;" +
                              "END_IF " +
                              "CYCLECOUNTER:=(CYCLECOUNTER + 1) MOD CYCLETOLEAVE;" +
                              "]]>");
            xmlwriter.WriteEndElement();

            xmlwriter.WriteEndElement();
        }
        /// <summary>
        /// Writes TraceState, the shared state machine of the newer generators. iState goes from -1
        /// (first call starts the clock) to 0 (counters reset) to 1 (waiting), to 2 on bTrigger,
        /// and to 3 when the post-trigger samples are used up. Every nCycleGap-th call before state
        /// 3 advances the timestamp by the elapsed milliseconds (0 if the clock went backwards) and
        /// sets bRecord with the next ring buffer index.
        /// </summary>
        private void CreateXmlForFb_v3410(XmlWriter xmlwriter)
        {
            // XML-Creation
            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("name", "TraceState");
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(m_guidTraceFB));


            xmlwriter.WriteStartElement("interface");
            xmlwriter.WriteRaw("<![CDATA[" +
                               "FUNCTION_BLOCK TraceState\r\n" +
                               "VAR_INPUT\r\n" +
                               "   nBufferSize          : Int;\r\n" +
                               "   nSamplesAfterTrigger : INT;\r\n" +
                               "   bTrigger             : BOOL;\r\n" +
                               "   nCycleGap            : INT;\r\n" +
                               "END_VAR\r\n" +
                               "VAR_OUTPUT\r\n" +
                               "   iState        : INT := -1;\r\n" +               // Statuscode: 0 = initialisiert, 1 = Auf Trigger wartend, 2 = Trace-Record, 3 = Trace beendet
                               "   nSample       : INT;\r\n" +           // Stelle im Puffer, die diesen Zyklus beschrieben wurde (kann uebergangen werden)
                               "   bRecord       : BOOL;\r\n" +          // Ist die Stelle im Puffer gueltig?
                               "   bTriggerEvent : BOOL;\r\n" +          // Wurde getriggert
                               "   udiTimeStamp  : UDINT;\r\n" +
                               "END_VAR\r\n" +
                               "VAR\r\n" +
                               "   nSampleCounter    : INT;\r\n" +       // zaehlt die noch aufzunehmenden Samples
                               "   nCycles           : INT;\r\n" +          // Zaehlt die Zyklen
                               "   nSamplesRemaining : INT;\r\n" +       // Anzahl der noch für den Trace auszuwertenden Zyklen
                               "   udiLastTime       : UDINT;\r\n" +     // letzte Zeit fuer den Zeitstempelzaehler
                               "END_VAR\r\n" +
                               "VAR_TEMP\r\n" +
                               "   udiNOW   : UDINT;\r\n" +              // aktuelle Zeit fuer den Zeitstempelzaehler
                               "   udiDelta : UDINT;\r\n" +              // vergangene Zeit fuer den Zeitstempelzaehler
                               "END_VAR\r\n" +
                               "]]>");
            xmlwriter.WriteEndElement();

            xmlwriter.WriteStartElement("body");
            // With nSamplesAfterTrigger 2, the trigger call leaves 1 remaining and the next
            // sampled call leaves 0. The one after that still records and then switches to state
            // 3, giving two samples after the trigger sample.
            xmlwriter.WriteRaw("<![CDATA[" +
                               "bRecord       := FALSE;\r\n" +
                               "bTriggerEvent := FALSE;\r\n" +
                               "\r\n" +
                               "IF (iState = -1) THEN\r\n" +
                               "  udiTimeStamp := 0;\r\n" +
                               "  udiLastTime := SysTimeGetMs();\r\n" +
                               "  iState := 0;\r\n" +
                               "END_IF\r\n" +
                               "\r\n" +
                               "IF (iState = 0) THEN\r\n" +
                               "  nCycles        := 0;\r\n" +
                               "  nSampleCounter := 0;\r\n" +
                               "  iState         := 1;\r\n" +
                               "END_IF\r\n" +
                               "\r\n" +
                               "IF (nCycles = 0) THEN\r\n" +
                               "  IF (iState <> 3) THEN\r\n" +
                               "    udiNow := SysTimeGetMs();\r\n" +
							   "    if (udiNow < udiLastTime) THEN\r\n" +
							   "        udiDelta := 0;\r\n" +
							   "    ELSE\r\n" +
							   "        udiDelta := udiNow - udiLastTime;\r\n" +
							   "    END_IF\r\n" +
                               "    udiLastTime  := udiNow;\r\n" +
                               "    udiTimeStamp := udiTimeStamp + udiDelta;\r\n" +
                               "\r\n" +
                               "    bRecord := TRUE;\r\n" +
                               "    nSample := nSampleCounter;\r\n" +
                               "    nSampleCounter := (nSampleCounter + 1) MOD nBufferSize;\r\n" +
                               "  END_IF\r\n" +
                               "\r\n" +
                               "  IF (IState = 1 AND bTrigger) THEN\r\n" +
                               "    nSamplesRemaining := nSamplesAfterTrigger;\r\n" +
                               "    bTriggerEvent := TRUE;\r\n" +
                               "    iState := 2;\r\n" +
                               "  END_IF\r\n" +
                               "\r\n" +
                               // Pruefe ob alle Nachher-Samples abgearbeitet sind.
                               "  IF (iState = 2) THEN\r\n" +
                               "    IF (nSamplesRemaining = 0) THEN\r\n" +
                               "      iState := 3;\r\n" +
                               "    ELSE\r\n" +
                               "      nSamplesRemaining := nSamplesRemaining - 1;\r\n" +
                               "    END_IF\r\n" +
                               "  END_IF\r\n" +
                               "END_IF\r\n" +
                               "\r\n" +
                               "nCycles := (nCycles + 1) MOD nCycleGap;\r\n" +
                               "]]>");
            xmlwriter.WriteEndElement();

            xmlwriter.WriteEndElement();
        }
        #region IGenericObject-Member
        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set { _metaObject = value; }
        }
        #endregion
		#region IArchivable-Member
        public Guid Namespace
        {
            get
            {
                return GUID_NAMESPACE;
            }
        }
        #endregion
        #region IObject-Member
        /// <summary>
        /// A name is accepted only if the scanner matches it as a TEXT token and it contains no
        /// non-ASCII characters.
        /// </summary>
        public bool CheckName(String stName)
        {
            return IsIdentifier(stName) && IsASCII(stName);
        }

        /// <summary>
        /// Any non-ASCII character takes at least two UTF-8 bytes, so the byte count exceeds the
        /// character count. "Trace1" gives 6 and 6, while a name of 5 characters with one umlaut
        /// gives 6 bytes and fails.
        /// </summary>
        static bool IsASCII(string st)
        {
            return System.Text.Encoding.UTF8.GetByteCount(st) == st.Length;
        }

        /// <summary>
        /// Accepts the name when the scanner's Match for a TEXT token returns a positive value.
        /// </summary>
        static bool IsIdentifier(String stName)
        {
            IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(stName, true, true, true, true);
            System.Diagnostics.Debug.Assert(sc != null);
            IToken tok;
            return sc.Match(TokenType.TEXT, true, out tok) > 0;
        }

        public bool CanRename
        {
            get
            {
                return true;
            }
        }
		#endregion
		#region IGenericObject2-Member
		/// <summary>
		/// Accepted under any parent that either the trace object factory or the device trace
		/// object factory accepts.
		/// </summary>
		public bool AcceptsParentObject(IObject objPar)
		{
            return TraceObjectFactory.AcceptsParent(objPar)
                || DeviceTraceObjectFactory.AcceptsParent(objPar);
        }
        /// <summary>
        /// Only visu IDs are refreshed, so the standard POU IDs survive a rename. UpdateGuids runs
        /// before the record name changes, so its keys are built with the record name as it was;
        /// afterwards the record takes the object's new name.
        /// </summary>
        public void HandleRenamed()
        {
            if (_metaObject != null)
            {
                UpdateGuids(_metaObject.Name, true);
                Record.stRecordName = _metaObject.Name;
            }
        }

        /// <summary>
        /// Reverses the nBase encoding of the generators: the low two digits select the setting and
        /// the rest give the variable index. For 102, lPos is 2 and the index is 102 / 100 - 1 = 0,
        /// so the text names the first variable.
        /// </summary>
        public string GetPositionText(long nPosition)
        {
            long lPos, lEditor;
            short nViewId;
            PositionHelper.SplitPosition(nPosition, out lEditor, out nViewId);

            lPos = lEditor % 100;
            long lVariableIndex = lEditor / 100 - 1;

            switch (lPos)
            {
                case 0:
                    return Strings.Pos_Declare;
                case 1:
                    return Strings.Pos_RecordCondition;
                case 2:
                {
                    string stName = string.Empty;
                    // An index outside the variables array leaves the name empty, and the message
                    // is still formatted.
                    if ((0 <= lVariableIndex) && (lVariableIndex < Record.Variables.Length))
                    {
                        stName = DisplayName(Record.Variables[lVariableIndex]);
                    }
                    return string.Format(Strings.Pos_Trace_Var_1, stName);
                }
                case 3:
                    return Strings.Pos_Values;
                case 4:
                    return Strings.Pos_Task;
                case 5:
                    return Strings.Pos_BufferSize;
                case 6:
                    return Strings.Pos_Values_After_T;
                case 7:
                    return Strings.Pos_Timestamps;
                case 8:
                    return Strings.Pos_Trigger;
                case 9:
                    return Strings.Pos_CycleToLeave;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A parameter reference is shown as its device path without the first element, followed by
        /// the visible parameter name; anything that does not parse as a parameter reference is
        /// shown unchanged.
        /// </summary>
        private static string DisplayName(ITraceMgrVariable v)
        {
            ParamLoc l = ParamLoc.Parse(v.stVariableName);
            if (l == null)
            {
                return v.stVariableName;
            }
            DPath p = l.DevicePath.SubPath(1) + l.VisibleParamName;
            return p.ToString();
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return "";
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get
            {
                return null;
            }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one less than the number of children, so an empty child array gives -1.
        /// </summary>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return childObjects.Length - 1;
        }

        public bool AcceptsChildObject(Type childObjectType)
        {
            return false;
        }
        #endregion
        #region IOnlineApplicationObject2/3 Member
        /// <summary>
        /// Matches the application-id written for the standard application part in GenerateCode,
        /// which is the object's own GUID.
        /// </summary>
        public Guid ApplicationGuid
        {
            get
            {
                return _metaObject.ObjectGuid;
            }
        }
        #endregion

        #region ITraceObject3 Member
        public ITraceVar CreateVariable()
        {
            return null;
        }

        // aktualisiert die Guids der Trace-Pous
        public void UpdateGuids(string stName, bool bVisuOnly)
        {
            // Standard IDs are replaced only when bVisuOnly is false, so the next build gives the
            // standard helper FB, download POU and exit method new identities.
            if (!bVisuOnly)
            {
                m_guidTraceFB = Guid.NewGuid();
                m_guidDownloadPOU = Guid.NewGuid();
                m_guidExitMethod = Guid.NewGuid();
            }
            // Pre-creates the visu IDs under the keys GenerateCode and the extended FB generators
            // use. The loop repeats the same keys for every variable; GetVisuGuid keeps existing
            // entries, so each is created at most once.
            if (HasVisuRecords)
            {
                for (int i = 0; i < _trRecord.VariableList.Count; ++i)
                {
					string strRecordName = _trRecord.stRecordName;
                    string stVisuName = stName + "_" + strRecordName + "_VISU";
                    GetVisuGuid(stVisuName);
                    GetVisuGuid(stVisuName + "_FB");
                    GetVisuGuid(stVisuName + "_FBFB_Init");
                    GetVisuGuid(stVisuName + "_FBFB_Exit");
                    GetVisuGuid(stVisuName + "_FBFB_Reinit");
                    GetVisuGuid(stVisuName + "_FBInitialize");
                }
                GetVisuGuid("__SPECIAL__DOWNLOAD__POU_" + stName + "_VISU");
            }
        }
        /// <summary>
        /// Walks up through parents until an IDeviceObject is found; it returns Guid.Empty when a
        /// parent without a loaded object is reached first.
        /// </summary>
        public Guid DeviceGuid
        {
            get
            {
                IMetaObject prnt = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                while (prnt.Object != null)
                {
                    if (prnt.Object is PELTELOR.ElreVia.DeviceObject.IDeviceObject) { return prnt.ObjectGuid; }

                    prnt = SystemInstances.ObjectMgr.GetObjectToRead(prnt.ProjectHandle, prnt.ParentObjectGuid);
                }
                return Guid.Empty;
            }
        }
        public Guid ParentApplicationGuid
        {
            get
            {
                return _metaObject.ParentObjectGuid;
            }
        }
        [Obsolete("Name is not specific. Use ApplicationName instead.")]
        public string Name
        {
            get
            {
                return ApplicationName;
            }
        }
        /// <summary>
        /// The object's name with a "__" prefix, e.g. "__Trace1" for an object named "Trace1".
        /// </summary>
        public string SimpleName
        {
            get
            {
                return ("__" +  _metaObject.Name);
            }
        }
        /// <summary>
        /// Under an application named "App" this gives "App.__Trace1". If the parent cannot be
        /// read, is not an application, or lacks the online application interface, only "__Trace1"
        /// is returned.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                string stAppName = SimpleName;

                if (ParentApplicationGuid != Guid.Empty)
                {
                    IMetaObject parentObjectToRead = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                    if (parentObjectToRead == null
                    || !(parentObjectToRead.Object is PELTELOR.ElreVia.ApplicationObject.IApplicationObject))
                    {
                        return stAppName;
                    }
                    IOnlineApplicationObject2 ap = parentObjectToRead.Object as IOnlineApplicationObject2;
                    if (ap == null)
                    {
                        return stAppName;
                    }
                    return ap.ApplicationName + "." + stAppName;
                }
                return stAppName;
            }
        }
        #endregion
        #region IMemorySettingsProvider members

        /// <summary>
        /// Walks up the meta object stubs until a device type is found and loads only that object.
        /// Any exception during the walk yields null, as does reaching the top without a device.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.IDeviceObject GetContainingDevice()
        {
            try
            {
                IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                while (meta != null)
                {
                    if (typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(meta.ObjectType))
                    {
                        IMetaObject unkParent = SystemInstances.ObjectMgr.GetObjectToRead(meta.ProjectHandle, meta.ObjectGuid);
                        return unkParent.Object as PELTELOR.ElreVia.DeviceObject.IDeviceObject;
                    }
                    meta = SystemInstances.ObjectMgr.GetMetaObjectStub(meta.ProjectHandle, meta.ParentObjectGuid);
                }
            }
            catch
            {
                // Ignore anything
                return null; // Failed to get device instances
            }
            return null; // not contained in device
        }

        /// <summary>
        /// Reads the device's trace max-area-size target setting, which defaults to -1. Only a
        /// positive value together with an IMemorySettings2 uses the overload that takes that
        /// maximum; otherwise the basic area is created. Either way exactly one area is added.
        /// </summary>
        public void UpdateMemorySettings(IMemorySettings memorySettings)
        {
            PELTELOR.ElreVia.DeviceObject.IDeviceObject dev = GetContainingDevice();
            ITargetSettings ts = null;
            if (dev != null)
            {
                ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(dev.DeviceIdentification);
            }
            int nMaxArea = -1;
            if (ts != null)
            {
                nMaxArea= ts.GetIntValue("trace\\max-area-size", -1);
            }

            IArea area;
            IMemorySettings2 ms2 = memorySettings as IMemorySettings2;
            if (ms2 != null && nMaxArea > 0)
            {
                area = ms2.CreateArea(DataSegmentFlags.IN_OUT_RETAIN, KindOfArea.AutoDecide, 4096, 0, 10, nMaxArea);
            }
            else
            {
              area = memorySettings.CreateArea(DataSegmentFlags.IN_OUT_RETAIN, KindOfArea.AutoDecide, 4096, 0, 0);
            }
            
            memorySettings.AddArea(area);
        }
        #endregion
        #region IOnlineApplicationObject4 Members

        public bool OnlineChangePossible
        {
            get 
            {
                //Do not allow online change copy of trace elements, as visu elements have
                // constructor and destructor parameters, which can cause instable online change
                return false; 
            }
        }

        /// <summary>
        /// The application model is pushed and true returned only when a root device is found and
        /// its target info reports no trace manager; a missing meta object or root device returns
        /// false without doing anything.
        /// </summary>
        public bool CreateBootProjectWithParent(bool bUserCommand)
        {
            if (_metaObject == null)
            {
                return false;
            }
            PELTELOR.ElreVia.DeviceObject.IDeviceObject rootDevice = TargetInfo.FindRootDevice(_metaObject);
            if (rootDevice != null && !TargetInfo.Get(rootDevice).bTraceManager)
            {
                PutApplicationModel();
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// This and the members below exist for the interface only. Debug.Fail acts only in builds
        /// with DEBUG defined, so elsewhere callers just receive false, null, -1 or an empty
        /// TraceVarInfo.
        /// </summary>
        public bool GetVariable(int varIndex, out TraceVarInfo var)
        {
            var = new TraceVarInfo();
            Debug.Fail("Don't use this method");
            return false;
        }

        public TraceVarInfo[] GetVariables()
        {
            Debug.Fail("Don't use this method");
            return null;
        }

        public int NumberOfVars
        {
            get
            {
                Debug.Fail("Don't use this method");
                return -1;
            }
        }

        public bool SetVariable(bool bOverwrite, TraceVarInfo[] vars)
        {           
            Debug.Fail("Don't use this method");
            return false;
        }

        public ITraceVar[] Variables
        {
            get
            {
                Debug.Fail("Don't use this method");
                return null;
            }
            set
            {
                Debug.Fail("Don't use this method");
            }
        }

        #region ILanguageModelProviderBuildPropertiesControl Members

        /// <summary>
        /// The properties dialog and the exclude-from-build option are offered only for records
        /// that generate visu code.
        /// </summary>
        public bool ShowPropertiesDialog
        {
            get { return ExcludeFromBuildEnabled; }
        }

        public bool ExcludeFromBuildEnabled
        {
            get { return _trRecord.bGenerateVisuCode; }
        }

        /// <summary>
        /// This and the following options are always disabled for trace objects.
        /// </summary>
        public bool ExternalEnabled
        {
            get { return false; }
        }

        public bool EnableSystemCallEnabled
        {
            get { return false; }
        }

        public bool LinkAlwaysEnabled
        {
            get { return false; }
        }

        public bool CompilerDefinesEnabled
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Carries the proxy POU's name, task name and ID, and its writer pair from GenerateCode to
        /// the download, exit and extended FB generators. The name and task name must stay the same
        /// across all of them so registration and unregistration match.
        /// </summary>
        public class PreparePouCreation
        {
            public string name;
            public string taskName;
            public Guid guidTask;
            public Guid guidPOU;

            public StringWriter stringwriter;
            public XmlWriter xmlwriter;
        }
    }
}
