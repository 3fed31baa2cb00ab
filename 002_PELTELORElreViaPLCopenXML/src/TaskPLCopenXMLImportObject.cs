/*
 * Imports a PLCopen task into a task object placed under the parent's task configuration. Import
 * first sets kind, interval and priority from the standard attributes and adds a POU call for each
 * named pouInstance. The first tasksettings extra-data element may then override those values and
 * add watchdog and other settings. Finally the first task configuration among the parent's
 * children is found, or one named Task Configuration is created, and the task is added there.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class TaskPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
    {
        /// <summary>
        /// The task factory and the task and task configuration component GUIDs are shared by all
        /// task import objects.
        /// </summary>
        private static IObjectFactory s_objectFactory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{EBBE0F73-C9FF-42e3-9DF9-113EF094F267}"));
        private static readonly Guid GUID_TASKOBJECT = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");
        private static readonly Guid GUID_TASKCONFIGOBJECT = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");

        private string _stName;

        #region constructor

        internal TaskPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
            : base(parent, rootElement)
        {
            // A task without a name is rejected while the import tree is built.
            if (!rootElement.HasAttribute("name"))
                throw new XmlSchemaException(Resources.ImportError_Task_NameMissing);

            _stName = rootElement.GetAttribute("name");
        }

        #endregion

        #region IPLCopenXMLImportObject Members

        public override IPLCopenXMLImportObject[] Children
        {
            get
            {
                // Tasks are leaves; POU calls are built inside Import, not as child import
                // objects.
                return null;
            }
        }

        public override PLCopenXMLObjectType Type
        {
            get
            {
                return PLCopenXMLObjectType.task;
            }
        }

        public override string Name
        {
            get
            {
                return _stName;
            }
        }

        public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
        {
            ITaskObject taskObject = ComponentManager.Singleton.CreateInstance(GUID_TASKOBJECT) as ITaskObject;

            // single wins over interval when both are present; with neither, the task runs
            // freewheeling.
            if (RootElement.HasAttribute("single"))
            {
                taskObject.KindOf = KindOfTask.OnEvent;
                taskObject.Event = RootElement.GetAttribute("single");
            }
            else if (RootElement.HasAttribute("interval"))
            {
                taskObject.KindOf = KindOfTask.Cyclic;
                // The xs:duration is converted to microseconds, since a tick is 100 ns: PT0.01S is
                // 10 ms or 100000 ticks, so Interval becomes 10000 with unit µs.
                taskObject.Interval = (XmlConvert.ToTimeSpan(RootElement.GetAttribute("interval")).Ticks / 10).ToString();
                taskObject.IntervalUnit = "µs";
            }
            else
            {
                taskObject.KindOf = KindOfTask.FreeWheeling;
            }

            if (RootElement.HasAttribute("priority"))
            {
                // Priority is copied as text without checking that it is a number.
                taskObject.Priority = RootElement.GetAttribute("priority");
            }

            IPouObject tcPouObject;
            IData[] addData;
            foreach (XmlElement childElement in RootElement.SelectNodes("*"))
            {
                if (childElement.Name == "pouInstance")
                {
                    tcPouObject = null;
                    // A pouInstance without a name adds no POU call, and its documentation and
                    // extra data are ignored.
                    if (childElement.HasAttribute("name"))
                    {
                        tcPouObject = taskObject.CreatePOU(childElement.GetAttribute("name"));
                    }

                    if (tcPouObject != null)
                    {
                        // The documentation child may be absent, in which case the formatted text
                        // reader receives null.
                        tcPouObject.Comment = ReadPPXFormattedText(childElement["documentation"]);

                        // add AddData to PouInstance
                        addData = GetAddData(childElement, reporter);
                        if (addData != null && addData.Length > 0)
                        {
                            // Every registered reader gets the same extra data and may replace the
                            // POU object through the ref parameter; the object left after the last
                            // reader is the one added.
                            foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
                            {
                                reader.ReadAddDataPOUInstance(addData, ref tcPouObject, reporter);
                            }
                        }

                        // POU calls are added in the document order of the pouInstance elements.
                        taskObject.POUs.Add(tcPouObject);
                    }
                }
            }

            // Only the first tasksettings element is used: the loop ends after it whether or not
            // it has a Watchdog.
            foreach (XmlElement settingsElement in GetPPXDataElements(RootElement, "/tasksettings"))
            {
                if (settingsElement.HasAttribute("KindOfTask"))
                {
                    // Unrecognised kind names leave the kind chosen from the standard attributes.
                    switch (settingsElement.GetAttribute("KindOfTask"))
                    {
                        case "Cyclic": taskObject.KindOf = KindOfTask.Cyclic; break;
                        case "Freewheeling": taskObject.KindOf = KindOfTask.FreeWheeling; break;
                        case "Event": taskObject.KindOf = KindOfTask.OnEvent; break;
                        case "ExternalEvent": taskObject.KindOf = KindOfTask.OnTheFly; break;
                        case "Status": taskObject.KindOf = KindOfTask.Status; break;
                    }
                }

                // Interval is copied as text and, unlike the interval attribute, not converted.
                if (settingsElement.HasAttribute("Interval"))
                {
                    taskObject.Interval = settingsElement.GetAttribute("Interval");
                }
                if (settingsElement.HasAttribute("IntervalUnit"))
                {
                    taskObject.IntervalUnit = settingsElement.GetAttribute("IntervalUnit");
                }
                else
                {
                    // A settings element without IntervalUnit clears the unit, including the µs
                    // set for an interval attribute above.
                    taskObject.IntervalUnit = string.Empty;
                }

                if (settingsElement.HasAttribute("Event"))
                {
                    taskObject.Event = settingsElement.GetAttribute("Event");
                }
                if (settingsElement.HasAttribute("ExternalEvent"))
                {
                    taskObject.ExternalEvent = settingsElement.GetAttribute("ExternalEvent");
                }

                // Implicit and WithinSPSTimeSlicing exist only on ITaskObject2 and are parsed
                // ignoring case; unparsable values leave the current setting.
                if (taskObject is ITaskObject2)
                {
                    if (settingsElement.HasAttribute("Implicit"))
                    {
                        bool bImplicit = false;
                        if (bool.TryParse(settingsElement.GetAttribute("Implicit").ToLowerInvariant(), out bImplicit))
                        {
                            ((ITaskObject2)taskObject).Implicit = bImplicit;
                        }
                    }
                    if (settingsElement.HasAttribute("WithinSPSTimeSlicing"))
                    {
                        bool bWithinSPSTimeSlicing = false;
                        if (bool.TryParse(settingsElement.GetAttribute("WithinSPSTimeSlicing").ToLowerInvariant(), out bWithinSPSTimeSlicing))
                        {
                            ((ITaskObject2)taskObject).WithinSPSTimeSlicing = bWithinSPSTimeSlicing;
                        }
                    }
                }

                XmlElement watchdogElement = settingsElement["Watchdog"];
                if (watchdogElement == null) break;
                
                bool wdEnabled = false;
                // A missing Enabled attribute reads as an empty string, which does not parse, so
                // the watchdog keeps its current enabled state.
                if (bool.TryParse(watchdogElement.GetAttribute("Enabled").ToLowerInvariant(), out wdEnabled))
                {
                    taskObject.Watchdog.Enabled = wdEnabled;
                }
                
                if (watchdogElement.HasAttribute("Time"))
                {
                    taskObject.Watchdog.Time = watchdogElement.GetAttribute("Time");
                }
                if (watchdogElement.HasAttribute("TimeUnit"))
                {
                    taskObject.Watchdog.TimeUnit = watchdogElement.GetAttribute("TimeUnit");
                }
                else
                {
                    // As with the interval unit, a missing TimeUnit clears the unit.
                    taskObject.Watchdog.TimeUnit = string.Empty;
                }
                if (watchdogElement.HasAttribute("Sensitivity"))
                {
                    taskObject.Watchdog.Sensitivity = watchdogElement.GetAttribute("Sensitivity");
                }
                break;
            }

            Guid guidTaskConfiguration = Guid.Empty;
            IMetaObjectStub serverStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, parentObjectGuid);
            // The first child of the parent that is a task configuration receives the task.
            foreach (Guid guidChild in serverStub.SubObjectGuids)
            {
                if (typeof(ITaskConfigObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidChild).ObjectType))
                {
                    guidTaskConfiguration = guidChild;
                    break;
                }
            }

            if (guidTaskConfiguration == Guid.Empty)
            {
                ITaskConfigObject taskConfigObject = ComponentManager.Singleton.CreateInstance(GUID_TASKCONFIGOBJECT) as ITaskConfigObject;
                // Both the configuration and the task are added without a build property.
                guidTaskConfiguration = AddObject(nProjectHandle, parentObjectGuid, "Task Configuration", taskConfigObject, reporter);
            }

            // Extra data is applied last, after all settings, so readers see the fully configured
            // task.
            ReadCustomerAddData(RootElement["addData"], taskObject, PLCopenXMLObjectType.task, reporter);
            return AddObject(nProjectHandle, guidTaskConfiguration, Name, taskObject, reporter);
        }

        protected override IObjectFactory ObjectFactory
        {
            get { return s_objectFactory; }
        }
        #endregion
    }
}
