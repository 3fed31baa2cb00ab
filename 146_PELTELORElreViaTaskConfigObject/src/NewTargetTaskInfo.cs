/*
 * Answers questions about a target's task configuration by reading keys under the
 * "taskconfiguration\" path of an ITargetSettings object. When no settings object was supplied, it
 * answers from fixed defaults or empty results instead. Scalar properties do one settings lookup
 * per read. Priority info, system-event libraries and system events are built once from
 * subsections of the "taskconfiguration" section and then cached in fields. External events are
 * parsed from an XML CDATA value on every read, and application-defined tasks are found by walking
 * section names along a built path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Media;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.TargetSettings;


namespace PELTELOR.ElreVia.TaskConfigObject
{
    /// <summary>
    /// Every key lookup combines _PATH with a key relative to the task configuration section, and
    /// nearly every member first checks _ts for null.
    /// </summary>
    public class NewTargetTaskInfo : MyXMLStored, ITargetTaskInfo7
    {
        private ITargetSettings _ts;
		/// <summary>
		/// Ends with a backslash, so plain concatenation gives a full key such as
		/// "taskconfiguration\supportevent".
		/// </summary>
		private static string _PATH = @"taskconfiguration\";


        /// <summary>
        /// The three caches stay null until their first read. Once built, they are not rebuilt when
        /// the settings change.
        /// </summary>
        private Dictionary<string, string> _htPriorityInfo;
        private LList<string> _stlSystemEventLibraries;
        private SortedList<string, ISysEvent> _alSysEventList;

        public NewTargetTaskInfo(ITargetSettings ts)
        {
            this._ts = ts;
        }

        /// <summary>
        /// With no settings object, the lookups below return the caller's or the property's
        /// default.
        /// </summary>
        public NewTargetTaskInfo()
        {
            this._ts = null;
        }

        /// <summary>
        /// Callers pass a key relative to the task configuration section. For example,
        /// "supportstatus" is looked up as "taskconfiguration\supportstatus".
        /// </summary>
        public bool GetBoolValue(string stKey, bool bDefault)
        {
            if (null == _ts)
                return bDefault;
            return this._ts.GetBoolValue(_PATH + stKey, bDefault);
        }

        public int GetIntValue(string stKey, int nDefault)
        {
            if (null == _ts)
                return nDefault;
            return this._ts.GetIntValue(_PATH + stKey, nDefault);
        }
        public string GetStringValue(string stKey, string stDefault)
        {
            if (null == _ts)
                return stDefault;
            return this._ts.GetStringValue(_PATH + stKey, stDefault);
        }


        #region ITargetTaskInfo Member

        /// <summary>
        /// Each capability flag uses the same default whether _ts is null or the key is missing, so
        /// both cases behave alike.
        /// </summary>
        public bool SupportMicroseconds
        {
            get { return (null == _ts) ? false : _ts.GetBoolValue(_PATH + "supportmicroseconds", false); }
        }

        public bool SupportFreewheeling
        {
            get { return (null == _ts) ? true : _ts.GetBoolValue(_PATH + "supportfreewheeling", true); }
        }
        public bool SupportInterval
        {
            get { return (null == _ts) ? true : _ts.GetBoolValue(_PATH + "supportinterval", true); }
        }
        public bool SupportExternal
        {
            get { return (null == _ts) ? false : _ts.GetBoolValue(_PATH + "supportexternal", false); }
        }
        public bool SupportEvent
        {
            get { return (null == _ts) ? false : _ts.GetBoolValue(_PATH + "supportevent", false); }
        }
        public bool SupportExtendedWatchdog
        {
            get { return (null == _ts) ? false : _ts.GetBoolValue(_PATH + "supportextendedwatchdog", false); }
        }
        public uint WatchDogTimeMax
        {
            // The default 400000000 is used both without settings and when the key is absent. The
            // stored int is cast to uint.
            get { return (null == _ts) ? (uint)400000000 : (uint)_ts.GetIntValue(_PATH + "watchdogtimemax_us", 400000000); }
        }
        public int MaxWatchDogSensitivity
        {
            get { return (null == _ts) ? 10 : _ts.GetIntValue(_PATH + "maxwatchdogsensitivity", 10); }
        }
        public bool SupportStatus
        {
            get { return (null == _ts) ? false : _ts.GetBoolValue(_PATH + "supportstatus", false); }
        }
        /// <summary>
        /// The task-count limits default to 1, which allows a single task of each kind when nothing
        /// is configured.
        /// </summary>
        public int MaxNumOfTasks
        {
            get { return (null == _ts) ? 1 : _ts.GetIntValue(_PATH + "maxnumoftasks", 1); }
        }
        public int MaxEventTasks
        {
            get { return (null == _ts) ? 1 : _ts.GetIntValue(_PATH + "maxeventtasks", 1); }
        }
        public int MaxStatusTasks
        {
            get { return (null == _ts) ? 1 : _ts.GetIntValue(_PATH + "maxstatustasks", 1); }
        }
        public int MaxIntervalTasks
        {
            get { return (null == _ts) ? 1 : _ts.GetIntValue(_PATH + "maxintervaltasks", 1); }
        }
        public int MaxExternalEvents
        {
            get { return (null == _ts) ? 1 : _ts.GetIntValue(_PATH + "maxexternalevents", 1); }
        }
        public int MaxFreeTasks
        {
            get { return (null == _ts) ? 1 : _ts.GetIntValue(_PATH + "maxfreetasks", 1); }
        }
        public int DefaultTaskPriority
        {
            // Falls back to MinTaskPriority rather than a constant. Without a
            // "defaulttaskpriority" key it follows the configured minimum, and it is 0 when that
            // key is absent too.
            get { return (null == _ts) ? MinTaskPriority : _ts.GetIntValue(_PATH + "defaulttaskpriority", MinTaskPriority); }
        }
        public int MinTaskPriority
        {
            get { return (null == _ts) ? 0 : _ts.GetIntValue(_PATH + "mintaskpriority", 0); }
        }
        public int MaxTaskPriority
        {
            get { return (null == _ts) ? 15 : _ts.GetIntValue(_PATH + "maxtaskpriority", 15); }
        }

        /// <summary>
        /// Built on first read from the "priorityinfo" subsection. It maps each setting whose name
        /// starts with "priority-" to its DefaultValue.
        /// </summary>
        public Dictionary<string, string> PriorityInfo
        {
            get
            {
                if (null == _htPriorityInfo)
                {
                    try
                    {
                        ITargetSection tsSubSection = GetTaskConfigSubSection("priorityinfo");
                        // A missing section returns null without caching anything, so the lookup
                        // is retried on the next read.
                        if (null == tsSubSection)
                            return null;
                        _htPriorityInfo = new Dictionary<string, string>();
                        foreach (ITargetSetting ts in tsSubSection.Settings)
                        {
                            if (ts.Name.StartsWith("priority-"))
                            {
                                // A DefaultValue that is not a string makes this cast throw. The
                                // catch below then drops the partly built dictionary and returns
                                // null.
                                string stPriority = (string)ts.DefaultValue;
                                if (!string.IsNullOrEmpty(stPriority))
                                {
                                    // Entries with an empty value are skipped, and for a repeated
                                    // name the first occurrence wins.
                                    if (!_htPriorityInfo.ContainsKey(ts.Name))
                                        _htPriorityInfo.Add(ts.Name, stPriority);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        _htPriorityInfo = null;
                        return null;
                    }
                }
                return _htPriorityInfo;
            }
        }
        public string CycleTimeDefault
        {
            // The default is an IEC 61131-3 style time literal, kept as text rather than converted
            // to a duration.
            get { return (null == _ts) ? "t#20ms" : _ts.GetStringValue(_PATH + "cycletimedefault", "t#20ms"); }
        }
        public bool bExternalEventCycleTime
        {
            get { return (null == _ts) ? false : _ts.GetBoolValue(_PATH + "externaleventcycletime", false); }
        }

        public uint CycleTimeMin
        {
            get { return (null == _ts) ? 0 : (uint)_ts.GetIntValue(_PATH + "cycletimemin_us", 0); }
        }
        public uint CycleTimeMax
        {
            // int.MaxValue is the upper bound when nothing is configured. It is converted to uint
            // on return.
            get { return (null == _ts) ? int.MaxValue : (uint)_ts.GetIntValue(_PATH + "cycletimemax_us", int.MaxValue); }
        }
        public string SystemTick
        {
            get { return (null == _ts) ? string.Empty : _ts.GetStringValue(_PATH + "systemtick", ""); }
        }
        /// <summary>
        /// Turns the PLC timeslice percentage into a ratio p:q of PLC share to remainder and
        /// returns p+q. Examples: 40 gives 2:3, so 5. 25 gives 1:3, so 4. 50 gives 1:1, so 2. 30
        /// gives 3:7, so 10. 0 or a missing key gives 0.
        /// </summary>
        public uint CycleTimeModulo
        {
            get
            {
                if (null == _ts)
                    return 0;

                int nTimesliceTarget_percent = _ts.GetIntValue(_PATH + "timesliceplc_percent", 0);
                if (0 == nTimesliceTarget_percent)
                    return 0;
                int p = 0;
                int q = 0;
                // Multiples of 20 are tested first, so 100 yields p=5, q=0 and returns 5.
                if (0 == nTimesliceTarget_percent % 20)
                {
                    p = nTimesliceTarget_percent / 20;
                    q = 5 - p;
                }
                else if (0 == nTimesliceTarget_percent % 25)
                {
                    if (25 == nTimesliceTarget_percent) // 1/4 t
                    {
                        p = 1;
                        q = 3;
                    }
                    else if (50 == nTimesliceTarget_percent) // 1/2 t
                    {
                        p = 1;
                        q = 1;
                    }
                    else if (75 == nTimesliceTarget_percent) // 3/4 t
                    {
                        p = 3;
                        q = 1;
                    }
                }
                else
                {
                    // Remaining values use tenths with integer division. For example, 33 gives
                    // p=3, q=7 and returns 10.
                    p = nTimesliceTarget_percent / 10;
                    q = 10 - p;
                }
                return (uint)(p + q);
            }
        }


        public IApplicationDefinedTask GetApplicationDefinedTask(string stTaskKey)
        {
            // The null-settings check comes before the argument check, so a null key only throws
            // when settings exist.
            if (null == _ts)
                return null;

            if (stTaskKey == null)
                throw new ArgumentNullException("stTaskKey");

            // Looks for a section at taskconfiguration\applicationtasks\<key> and returns null if
            // that section does not exist.
            return ApplicationDefinedTaskInfo.ReadIfFound(_ts, _PATH, stTaskKey);
        }


        public bool ProhibitDuplicatePriorities
        {
            // The key name uses hyphens, unlike the other flags in this section.
            get { return (null == _ts) ? false : _ts.GetBoolValue(_PATH + "prohibit-duplicate-priorities", false); }
        }


        #endregion


        #region ITargetTaskInfo2 Member

        /// <summary>
        /// Kept only for the older interface and returns null.
        /// </summary>
        [Obsolete("Use SystemEvents instead.")]
        public ISystemEventInfo[] SystemEvents
        {
            get { return null; }
        }

        /// <summary>
        /// The first read fills the cache through ReadSystemEvents. Since a SortedList backs it,
        /// the values come back ordered by event name.
        /// </summary>
        public ICollection<ISysEvent> SystemEventList
        {
            get 
            {
                if (null == _alSysEventList)
                    ReadSystemEvents();

                return _alSysEventList.Values; 
            }
        }

        public ICollection<string> SystemEventLibraries
        {
            get
            {
                if (null == _stlSystemEventLibraries)
                {
                    // The list is assigned before the section lookup, so a missing "systemevents"
                    // section caches an empty list.
                    _stlSystemEventLibraries = new LList<string>();
                    ITargetSection targetSubSection = GetTaskConfigSubSection("systemevents");
                    if (null == targetSubSection)
                        return _stlSystemEventLibraries;
                    foreach (ITargetSetting ts in targetSubSection.Settings)
                    {
                        if (ts.Name == "library")
                        {
                            // A "library" setting whose DefaultValue cannot be cast to string is
                            // skipped, and the others are still collected.
                            try
                            {
                                _stlSystemEventLibraries.Add((string)ts.DefaultValue);
                            }
                            catch (Exception ex)
                            {
                                ex.GetType();
                            }
                        }
                    }
                }

                return _stlSystemEventLibraries;
            }
        }

        /// <summary>
        /// Parses each "systemevent" subsection into a SysEvent. Events whose ReadFromSection
        /// returns false are dropped, and for duplicate event names the first one read is kept.
        /// </summary>
        private void ReadSystemEvents()
        {
            if (null == _alSysEventList)
                _alSysEventList = new SortedList<string, ISysEvent>();

            ITargetSection targetSubSection = GetTaskConfigSubSection("systemevents");
            if (null == targetSubSection)
                return;
            foreach (ITargetSection ts in targetSubSection.SubSections)
            {
                if (ts.Name == "systemevent")
                {
                    SysEvent myEvt = new SysEvent();
                    if (myEvt.ReadFromSection(ts))
                    {
                        if (!_alSysEventList.ContainsKey(myEvt.Eventname))
                            _alSysEventList.Add(myEvt.Eventname, myEvt);
                    }
                }
            }
        }


        #endregion


        #region private Member

		/// <summary>
		/// Lowercases the subsection name before comparing, so callers must pass the name in
		/// lowercase. The first match is returned.
		/// </summary>
		private ITargetSection GetTaskConfigSubSection(string stSectionName)
		{
			ITargetSection targetSection = GetTaskConfigSection();
			if (null == targetSection)
				return null;

			foreach (ITargetSection ts in targetSection.SubSections)
			{
				if (ts.Name.ToLowerInvariant() == stSectionName)
				{
					return ts;
				}
			}
            return null;
		}

        /// <summary>
        /// Unlike the subsection search, the top-level section name is matched case-sensitively.
        /// </summary>
        private ITargetSection GetTaskConfigSection()
        {
            if (null == _ts)
                return null;

			ITargetSectionList tsl = _ts.Sections;
			foreach (ITargetSection ts in tsl)
			{
				if (ts.Name == "taskconfiguration")
				{
					return ts;
				}
			}
			return null;
        }


	    #region ITargetTaskInfo3 Member

        /// <summary>
        /// Parses the "externalevents" CDATA value on every read, without caching. The root element
        /// must be "externalevents", and each "externalevent" child becomes one
        /// NewExternalEventInfo.
        /// </summary>
        public IExternalEventInfo[] ExternalEvents
        {
            get
            {
				if (null == _ts)
					return new NewExternalEventInfo[0];

				string stXml = _ts.GetCDATAValue(_PATH + "externalevents");
				if (stXml == string.Empty)
					return new NewExternalEventInfo[0];

				// With XmlResolver set to null, external DTDs and entities are not fetched.
				// Malformed XML makes Load throw, and that exception is not caught here.
				XmlTextReader xmlReader = new XmlTextReader(new StringReader(stXml));
				xmlReader.XmlResolver = null;
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(xmlReader);
				XmlElement xmlRoot = xmlDoc.DocumentElement;
				if (null == xmlRoot || !xmlRoot.LocalName.Equals("externalevents"))
					return new NewExternalEventInfo[0];

				XPathNavigator nav = xmlRoot.CreateNavigator();
				ArrayList alEventInfos = new ArrayList();
				XPathNodeIterator it;
				for (it = nav.Select("externalevent"); it.MoveNext(); )
				{
					try
					{
						alEventInfos.Add(new NewExternalEventInfo(it.Current));
					}
					catch (Exception)
					{
						// One entry that cannot be constructed empties the whole result instead of
						// being skipped.
						return new NewExternalEventInfo[0];
					}
				}

				// Copies the untyped ArrayList into a typed array, keeping document order.
				NewExternalEventInfo[] ai = new NewExternalEventInfo[alEventInfos.Count];
				alEventInfos.CopyTo(ai);
				return ai;
            }
        }

        /// <summary>
        /// Holds one external event read from its XML element. Name and description are read with
        /// an empty-string default, the id with a default of -1, and the parameters come from the
        /// "parameterlist" child.
        /// </summary>
        public class NewExternalEventInfo : MyXMLStored, IExternalEventInfo
        {
			protected string _name;
			protected string _description;
			protected int _id;
			protected IParamList _parameters;
            public NewExternalEventInfo(XPathNavigator xPathNav)
            {
				_name = ReadString(xPathNav, "name", "");
				_description = ReadString(xPathNav, "description", "");
				_id = ReadInt(xPathNav, "id", -1);
				_parameters = ReadParamList(xPathNav, "parameterlist");
            }

            #region IExternalEventInfo Member

            public string Name
            {
                get { return _name; }
            }

            public string Description
            {
                get { return _description; }
            }

			public int ID
			{
				get { return _id; }
			}

            public IParamList Parameters
            {
                get { return _parameters; }
            }

            #endregion
        }

        /// <summary>
        /// These parameter properties each return a new ParamList instance on every read, so
        /// changes to it are not kept.
        /// </summary>
        public IParamList CustomParameters
		{
            get
            {
				return new ParamList();
            }
        }

		public IParamList IntervalParameters
		{
			get { return new ParamList(); }
		}

		public IParamList EventParameters
		{
			get { return new ParamList(); }
		}

		public IParamList FreewheelingParameters
		{
			get { return new ParamList(); }
		}

		/// <summary>
		/// Falls back to a new ParamList when GetExternalEvent finds no event for the name.
		/// </summary>
		public IParamList GetExternalEventParameters(string stEvent)
		{
			IExternalEventInfo ei = GetExternalEvent(stEvent);
			if (ei == null)
				return new ParamList();

			return ei.Parameters;
		}

		public IExternalEventInfo GetExternalEvent(string stEvent)
		{
            return null;
		}

	    /// <summary>
	    /// Dereferences _ts without a null check, so it needs settings to be present. The XML root
	    /// element must carry the same name as stTag, and its "parameter" entries are read into the
	    /// list.
	    /// </summary>
	    private IParamList ReadParameter(string stTag)
	    {
		    string stParams = _ts.GetCDATAValue(_PATH + stTag);
		    if (stParams == string.Empty)
			    return new ParamList();

		    XmlTextReader xmlReader = new XmlTextReader(new StringReader(stParams));
		    xmlReader.XmlResolver = null;
		    XmlDocument xmlDoc = new XmlDocument();
		    xmlDoc.Load(xmlReader);
		    XmlElement xmlRoot = xmlDoc.DocumentElement;
		    if (null == xmlRoot || !xmlRoot.LocalName.Equals(stTag))
			    return new ParamList();

		    XPathNavigator nav = xmlRoot.CreateNavigator();
		    return ReadParamList(nav, "parameter");
	    }

	    #endregion

    #endregion


	    #region ITargetTaskInfo4

		/// <summary>
		/// An immutable pair of default priority and default cycle time for one application task.
		/// The private constructor means instances come only from ReadIfFound.
		/// </summary>
		public class ApplicationDefinedTaskInfo : MyXMLStored, IApplicationDefinedTask
		{
            private int _iDefaultPriority;
			private string _stCycleTimeDefault;

			private ApplicationDefinedTaskInfo(int iDefaultPriority, string stCycleTimeDefault)
			{
				_iDefaultPriority = iDefaultPriority;
				_stCycleTimeDefault = stCycleTimeDefault;
			}

			#region IApplicationDefinedTask Member

			public int DefaultTaskPriority
			{
				get { return _iDefaultPriority; }
			}

			public string CycleTimeDefault
			{
				get { return _stCycleTimeDefault; }
			}

			#endregion
			

			#region internal
			
			/// <summary>
			/// Builds, for example, "taskconfiguration\applicationtasks\t1" from the prefix, the
			/// fixed segment and the key. It returns null if no section sits at that path. A
			/// missing priority reads as 0 and a missing cycle time as null.
			/// </summary>
			internal static IApplicationDefinedTask ReadIfFound(ITargetSettings ts, string stPath, string stTaskKey)
			{
				Debug.Assert(null != ts);
				Debug.Assert(null != stPath);
				Debug.Assert(null != stTaskKey);

				string stBasePath = GetPath(stPath, "applicationtasks", stTaskKey);

				ITargetSection sectionTask = FindSectionByPath(ts, stBasePath);
				if (null == sectionTask)
					return null;

				int iDefaultPriority = ts.GetIntValue(GetPath(stBasePath, "defaulttaskpriority"), 0);
				string stCycleTimeDefault = ts.GetStringValue(GetPath(stBasePath, "cycletimedefault"), null);

				return new ApplicationDefinedTaskInfo(iDefaultPriority, stCycleTimeDefault);
			}

			/// <summary>
			/// Joins the parts with a backslash, but adds none after a part that already ends in a
			/// slash or backslash, and none after the last part. For example, ("a\", "b", "c")
			/// gives "a\b\c".
			/// </summary>
			private static string GetPath(params string[] stsPath)
			{
				StringBuilder sb = new StringBuilder();

				for (int i = 0; i < stsPath.Length; ++i)
				{
					string stPath = stsPath[i];
					sb.Append(stPath);

					if ((i < stsPath.Length - 1) && !stPath.EndsWith("/") && !stPath.EndsWith("\\"))
					{
						sb.Append(@"\");
					}
				}

				return sb.ToString();
			}
			
			private static ITargetSection FindSectionByPath(ITargetSettings ts, string stPath)
			{
				Debug.Assert(null != ts);
				Debug.Assert(null != stPath);

				// Splits on both separator kinds and drops empty pieces, so the trailing backslash
				// of the prefix leaves no empty section name.
				string[] stsSections = stPath.Split(new char[]{'/', '\\'}, StringSplitOptions.RemoveEmptyEntries);
				ITargetSectionList sectionList = ts.Sections;
				ITargetSection sectionFound = null;
				// Descends one level per name through the section indexer, and a null at any level
				// ends the walk with null. An empty path never enters the loop and also returns
				// null.
				foreach (string sectionName in stsSections)
				{
					if (null == sectionList)
						return null;

					sectionFound = sectionList[sectionName];

					if (null == sectionFound)
						return null;

					sectionList = sectionFound.SubSections;
				}
				
				return sectionFound;
			}
			
			#endregion
		}

	    #endregion
    }
}
