/*
 * Generates the language model for one alarm configuration as XML text. The text holds a function
 * block that extends the library's standard alarm configuration, its FB_Init, GetStorage and
 * HasStorage methods, the alarm group enums, and a global variable list with one instance of that
 * block. The constructor collects the configuration's alarm groups, an optional single storage
 * object and its alarm classes, then hands them to three enum generators. Private properties each
 * render one declaration or body text, and GenerateLanguageModel writes them in a fixed order.
 * Which methods and attributes appear depends on CompilerVersions flags and
 * CodegenerationForDataSource. AlarmConfigurationLanguageModelData holds the persisted Guids used
 * as element ids.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    /// <summary>
    /// Apart from _usedAlarmClasses, all state is set in the constructor. _usedAlarmClasses is
    /// filled lazily and shared by FbDeclaration and MethodFbInitImplementation, so both see the
    /// same class order.
    /// </summary>
    internal sealed class AlarmConfigurationSTCodeGenerator : AbstractDataSourceLanguageModelProvider
    {
        #region constants
        /// <summary>
        /// Name prefix of generated array of pointers to alarm groups.
        /// It's concatenated with the name of the alarm group.
        /// </summary>
        internal const string GENERATED_ALARMGROUP_ARRAY_PREFIX = "gen_Arr";

        /// <summary>
        /// The generated database file storage FB instance
        /// </summary>
        private const string GENERATED_ALARM_STORAGE_INSTANCE = "gen_Storage";

        /// <summary>
        /// Name of initialization method of alarm configuration in code.
        /// </summary>
        private const string METHOD_FB_INIT = "FB_Init";

        /// <summary>
        /// Name of GetStorage method of alarm configuration in code.
        /// </summary>
        private const string METHOD_GET_STORAGE = "GetStorage";

        /// <summary>
        /// Name of HasStorage method of alarm configuration in code.
        /// </summary>
        private const string METHOD_HAS_STORAGE = "HasStorage";

        #endregion constants

        #region member variables

        /// <summary>
        /// The configuration being generated. It supplies the project handle, the lookup Guid,
        /// MessageGuidPragma and the LanguageModelData ids.
        /// </summary>
        private AlarmConfigurationObject _alarmConfigurationObject;
        /// <summary>
        /// Never null after construction: it is an empty array when no groups are found. Its length
        /// sizes gen_Arr and gives m_iCountAlarmGroups.
        /// </summary>
        private AlarmGroupObject[] _alarmGroups;
        /// <summary>
        /// Null until DetermineUsedAlarmClasses first runs. After that it holds the classes used by
        /// any alarm, sorted by name, and is never recomputed.
        /// </summary>
        private AlarmClassObject[] _usedAlarmClasses;
        /// <summary>
        /// Set only when exactly one storage object is found. With zero, or with two or more, it
        /// stays null, and no storage instance or GetStorage assignment is generated.
        /// </summary>
        private DatabaseFileAlarmStorageObject _storageObject;
        /// <summary>
        /// The group enum generator's EnumName and GetEnumMemberName give the indices of gen_Arr in
        /// FB_Init. All three generators also emit their own enum code in GenerateLanguageModel.
        /// </summary>
        private AlarmGroupEnumGenerator _alarmGroupEnumGenerator;
        private AlarmGroupInternalEnumGenerator _alarmGroupInternalEnumGenerator;
        private AlarmClassInternalEnumGenerator _alarmClassInternalEnumGenerator;

        #endregion member variables

        #region class AlarmClassComparer

        /// <summary>
        /// Orders alarm classes by MetaObject.Name using string.CompareTo. That comparison is
        /// culture-sensitive, not ordinal. The order fixes the element indices of
        /// __genArrAlarmClasses.
        /// </summary>
        private class AlarmClassComparer : IComparer<AlarmClassObject>
        {
            /// <summary>
            /// Compares two alarm classes.
            /// </summary>
            /// <param name="x">The first alarm class to compare</param>
            /// <param name="y">The second alarm class to compare</param>
            /// <returns>0 if <paramref name="x"/> equals <paramref name="y"/>; less than 0 if <paramref name="x"/> precedes <paramref name="y"/>; greater than 0 otherwise</returns>
            public int Compare(AlarmClassObject x, AlarmClassObject y)
            {
                // Dereferences MetaObject and Name on both arguments, so a null class, metadata or
                // name throws NullReferenceException during the sort.
                return x.MetaObject.Name.CompareTo(y.MetaObject.Name);
            }
        }

        #endregion class AlarmClassComparer

        #region constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="alarmConfigurationObject">The alarm configuration to create a ST-code for</param>
        /// <param name="stPrefix">A prefix that is inserted in every generated code block.</param>
        /// <param name="stAppPath">A project path that is to be inserted in front of all accesses of global variables</param>
        internal AlarmConfigurationSTCodeGenerator(AlarmConfigurationObject alarmConfigurationObject, string stPrefix, string stAppPath, ICollection<PELTELOR.ElreVia.DataSourceObject.IDutEntryMember> dutMembers)
            : base(stPrefix, stAppPath, alarmConfigurationObject, dutMembers)
        {
            _alarmConfigurationObject = alarmConfigurationObject;

            // The project handle and the configuration's own Guid are passed to every
            // GetAllObjects call below, scoping each lookup to this configuration.
            int iProjectHandle = _alarmConfigurationObject.MetaObject.ProjectHandle;
            Guid loader = alarmConfigurationObject.MetaObject.ObjectGuid;

            // Each lookup result is cast directly to the concrete class, so a found object of
            // another concrete type throws InvalidCastException here.
            List<PELTELOR.ElreVia.Core.Objects.IObject> foundObjects = AlarmCommon.ObjectManagerUtilities.GetAllObjects(iProjectHandle, typeof(IAlarmGroupObject), loader);
            if (foundObjects.Count == 0)
            {
                _alarmGroups = new AlarmGroupObject[0];
            }
            else
            {
                _alarmGroups = new AlarmGroupObject[foundObjects.Count];
                for (int i = 0; i < foundObjects.Count; i++)
                {
                    _alarmGroups[i] = (AlarmGroupObject)foundObjects[i];
                }
            }

            // Storage objects are counted rather than taken first-found: only a result of exactly
            // one is kept.
            foundObjects = AlarmCommon.ObjectManagerUtilities.GetAllObjects(iProjectHandle, typeof(IDatabaseFileAlarmStorageObject), loader);
            if (1 == foundObjects.Count)
            {
                // Uses an as-cast, so an object that is not a DatabaseFileAlarmStorageObject also
                // leaves _storageObject null.
                _storageObject = foundObjects[0] as DatabaseFileAlarmStorageObject;
            }

            // Every alarm class in scope goes to the class enum generator, used or not. The used
            // subset is computed separately by DetermineUsedAlarmClasses.
            IAlarmClassObject[] alarmClasses = null;
            foundObjects = AlarmCommon.ObjectManagerUtilities.GetAllObjects(iProjectHandle, typeof(IAlarmClassObject), loader);
            if (foundObjects.Count == 0)
            {
                alarmClasses = new AlarmClassObject[0];
            }
            else
            {
                alarmClasses = new AlarmClassObject[foundObjects.Count];
                for (int i = 0; i < foundObjects.Count; i++)
                {
                    alarmClasses[i] = (AlarmClassObject)foundObjects[i];
                }
            }

            // The generators receive this.Prefix, not PrefixForDataSource, which is what
            // AlarmConfigurationFbName uses.
            _alarmGroupEnumGenerator = new AlarmGroupEnumGenerator(alarmConfigurationObject, _alarmGroups, this.Prefix);
            _alarmGroupInternalEnumGenerator = new AlarmGroupInternalEnumGenerator(alarmConfigurationObject, _alarmGroups, this.Prefix);
            _alarmClassInternalEnumGenerator = new AlarmClassInternalEnumGenerator(alarmConfigurationObject, alarmClasses, this.Prefix);
        }

        #endregion constructor

        #region private helper methods

        /// <summary>
        /// Gets all alarm classes, which are used within the given alarm configuration.
        /// </summary>
        /// <param name="iProjectHandle">The project handle</param>
        /// <returns>The alarm classes</returns>
        private AlarmClassObject[] DetermineUsedAlarmClasses(int iProjectHandle)
        {
            // Computed once. Later calls return the cached array even if they pass a different
            // project handle.
            if (null == _usedAlarmClasses)
            {
                Guid loader = _alarmConfigurationObject.MetaObject.ObjectGuid;
                List<PELTELOR.ElreVia.Core.Objects.IObject> foundObjects = AlarmCommon.ObjectManagerUtilities.GetAllObjects(iProjectHandle, typeof(IAlarmClassObject), loader);
                Dictionary<Guid, AlarmClassObject> alarmClasses = new Dictionary<Guid, AlarmClassObject>();
                Dictionary<string, AlarmClassObject> alarmClassesByName = new Dictionary<string, AlarmClassObject>();
                Dictionary<AlarmClassObject, object> usedAlarmClassesDict = new Dictionary<AlarmClassObject, object>();
                for (int i = 0; i < foundObjects.Count; i++)
                {
                    AlarmClassObject alarmClass = (AlarmClassObject)foundObjects[i];
                    // Dictionary.Add throws ArgumentException if two found classes share a Guid
                    // or, on the next line, a name.
                    alarmClasses.Add(alarmClass.MetaObject.ObjectGuid, alarmClass);
                    alarmClassesByName.Add(alarmClass.MetaObject.Name, alarmClass);
                }
                // With no classes found at all, no alarm can match, and the result is an empty
                // array.
                if (0 < alarmClasses.Count)
                {
                    if (null != _alarmGroups)
                    {
                        for (int i = 0; i < _alarmGroups.Length; i++)
                        {
                            IAlarm[] alarms = _alarmGroups[i].Alarms;
                            if (null != alarms)
                            {
                                for (int j = 0; j < alarms.Length; j++)
                                {
                                    Alarm alarm = alarms[j] as Alarm;
                                    if (null != alarm)
                                    {
                                        AlarmClassObject usedAlarmClass = null;
                                        NameGuidReference reference = alarm.AlarmClassReference;
                                        // Resolves the alarm's class by Guid first. If that Guid
                                        // is unknown, it falls back to the stored name. An alarm
                                        // with no reference, or with neither key matching, adds
                                        // nothing.
                                        if (null != reference && !alarmClasses.TryGetValue(reference.Guid, out usedAlarmClass))
                                        {
                                            // Project was reorganized
                                            alarmClassesByName.TryGetValue(reference.Name, out usedAlarmClass);
                                        }

                                        // The dictionary serves as a set, so a class referenced by
                                        // many alarms is listed once.
                                        if (null != usedAlarmClass && !usedAlarmClassesDict.ContainsKey(usedAlarmClass))
                                        {
                                            usedAlarmClassesDict.Add(usedAlarmClass, null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Sorting by name gives deterministic indices. For example, used classes Warning,
                // Error and Info become Error=0, Info=1 and Warning=2 in __genArrAlarmClasses.
                List<AlarmClassObject> listTemp = new List<AlarmClassObject>();
                listTemp.AddRange(usedAlarmClassesDict.Keys);
                listTemp.Sort(new AlarmClassComparer());
                _usedAlarmClasses = listTemp.ToArray();
            }
            return _usedAlarmClasses;
        }

        #endregion private helper methods

        #region internal properties

        /// <summary>
        /// Name of the alarm configuration function block, that will be generated.
        /// </summary>
        internal string AlarmConfigurationFbName
        {
            get
            {
                // With PrefixForDataSource "P" this yields P__Alm__AlarmConfiguration. The same
                // name is used for the pou element, the VAR_GLOBAL instance type and the FB
                // header.
                return string.Format("{0}{1}_AlarmConfiguration", PrefixForDataSource, "__Alm_");
            }
        }

        #endregion internal properties

        #region private code generation

        /// <summary>
        /// Gets the functionblock declaration.
        /// </summary>
        private string FbDeclaration
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                // This builder collects the group instance declarations. Its result fills
                // placeholder {5} inside the VAR section of the FB.
                stringBuilder.AppendLine("{implicit on}");
                for (int i = 0; i < _alarmGroups.Length; i++)
                {
                    if (0 < i)
                    {
                        stringBuilder.AppendLine();
                    }
                    string alarmGroupFbName = AlarmGroupSTCodeGenerator.GetAlarmGroupFbName(_alarmGroups[i].MetaObject.Name, this.PrefixForDataSource);
                    string alarmGroupFbInstanceName = AlarmGroupSTCodeGenerator.GetAlarmGroupFbInstanceName(_alarmGroups[i].MetaObject.Name);
                    // Each group contributes an instance of its group FB, followed by its pointer
                    // array declared on the next line.
                    stringBuilder.AppendFormat("\t{0} : {1};", alarmGroupFbInstanceName, alarmGroupFbName);
                    stringBuilder.AppendLine();

                    // A group without alarms still gets a one-element array [0..0].
                    int maxIndex = 0;
                    if (null != _alarmGroups[i].Alarms && 0 < _alarmGroups[i].Alarms.Length)
                    {
                        // A group with 3 alarms gets ARRAY [0..2]. Its slots match the alarm
                        // positions j used in FB_Init.
                        maxIndex = _alarmGroups[i].Alarms.Length - 1;
                    }
                    stringBuilder.AppendFormat("\t{0}{1} : ARRAY [0..{2}] OF POINTER TO AlarmManager.Alarm;", GENERATED_ALARMGROUP_ARRAY_PREFIX, _alarmGroups[i].MetaObject.Name, maxIndex);
                }
                // The attribute text, which is empty before GE_V35_1, is appended directly after
                // the last array declaration and followed by a line break.
                stringBuilder.AppendLine(AttributeDataSourceIgnore);
                string alarmGroupFbInstances = stringBuilder.ToString();

                string alarmClassInstances = string.Empty;
                string alarmClassFbInstances = string.Empty;
                // Only used classes get an instance each and one shared pointer array. That
                // array's upper bound is count - 1, for example [0..2] for three classes.
                AlarmClassObject[] usedAlarmClasses = this.DetermineUsedAlarmClasses(_alarmConfigurationObject.MetaObject.ProjectHandle);
                if (null != usedAlarmClasses && 0 < usedAlarmClasses.Length)
                {
                    alarmClassFbInstances = string.Format("\t{0} : ARRAY [0..{1}] OF POINTER TO {2}AlarmClass;", "__genArrAlarmClasses", usedAlarmClasses.Length - 1, "AlarmManager.");
                    stringBuilder = new StringBuilder();
                    for (int i = 0; i < usedAlarmClasses.Length; i++)
                    {
                        // A class generator is created only to read its AlarmClassFbName. It is
                        // given the plain Prefix and an empty path.
                        AlarmClassSTCodeGenerator acGenerator = new AlarmClassSTCodeGenerator(usedAlarmClasses[i], Prefix, String.Empty, null);
                        if (0 < i)
                        {
                            stringBuilder.AppendLine();
                        }
                        stringBuilder.AppendFormat("\t{0} : {1};", GetAlarmClassInstanceName(usedAlarmClasses[i]), acGenerator.AlarmClassFbName);
                    }
                    alarmClassInstances = stringBuilder.ToString();
                }

                string alarmStorageFbInstances = string.Empty;
                if (null != _storageObject)
                {
                    // This condition is the same one that gates the GetStorage method in
                    // GenerateLanguageModel. The storage instance also needs a non-null
                    // _storageObject.
                    if (!CodegenerationForDataSource || CompilerVersions.LT_V35_1)
                    {
                        alarmStorageFbInstances = string.Format("{0} : {1};", GENERATED_ALARM_STORAGE_INSTANCE, DatabaseFileAlarmStorageSTCodeGenerator.GetDatabaseFileAlarmStorageFbName(_storageObject.MetaObject.Name));
                        alarmStorageFbInstances = string.Format("{0}{1}", AttributeDataSourceIgnore, alarmStorageFbInstances);
                    }
                }

                // This is rendered by bool.ToString as True or False and becomes the initial value
                // of m_bExistsAlarmStorage, which HasStorage returns.
                bool existsAlarmStorage = null != _storageObject;

                return string.Format(
"{{implicit on}}\r\n" +
"{0}\r\n" +
"{1}" +
"FUNCTION_BLOCK {2} EXTENDS {3}StandardAlarmConfiguration IMPLEMENTS {3}IAlarmConfiguration\r\n" +
"{{implicit off}}\r\n" +
"VAR_INPUT\r\n" +
"{4}\r\n" +
"	m_bExistsAlarmStorage : BOOL := {9};\r\n" +
"END_VAR\r\n" +
"VAR\r\n" +
"{5}\r\n" +
"gen_Arr : ARRAY[0..{6}] OF {3}IAlarmGroup;\r\n" +
"{7}\r\n" +
"{8}\r\n" +
"END_VAR\r\n",
                  AttributeDataSourceLanguageModelProvider,
                  _alarmConfigurationObject.MessageGuidPragma,
                  this.AlarmConfigurationFbName,
                  "AlarmManager.",
                  alarmClassInstances,
                  alarmGroupFbInstances,
                  Math.Max(0, _alarmGroups.Length - 1),
                  alarmClassFbInstances,
                  alarmStorageFbInstances,
                  existsAlarmStorage);
            }
        }

        /// <summary>
        /// Gets the FB implementation.
        /// </summary>
        private string FbImplementation
        {
            get
            {
                return string.Format("{0};\n", _alarmConfigurationObject.MessageGuidPragma);
            }
        }

        /// <summary>
        /// Gets the method FB_Init declaration.
        /// </summary>
        private string MethodFbInitDeclaration
        {
            get
            {
                return string.Format(
"{0}METHOD {1} : BOOL\r\n" +
"VAR_INPUT\r\n" +
"	bInitRetains : BOOL;\r\n" +
"	bInCopyCode : BOOL;\r\n" +
"END_VAR",
                                  _alarmConfigurationObject.MessageGuidPragma,
                                  METHOD_FB_INIT);
            }
        }

        /// <summary>
        /// Gets the method FB_Init implementation.
        /// </summary>
        private string MethodFbInitImplementation
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();

                // This mirrors the storage condition in FbDeclaration. When it is false, a group
                // that has a storage gets neither an m_itfAlarmStorage assignment nor a
                // missing-storage error.
                bool bExistStorageObject = !CodegenerationForDataSource || CompilerVersions.LT_V35_1;

                // AlarmGroups
                string enumName = _alarmGroupEnumGenerator.EnumName;
                for (int i = 0; i < _alarmGroups.Length; i++)
                {
                    if (0 < i)
                    {
                        stringBuilder.AppendLine();
                    }

                    string alarmGroupFbInstance = AlarmGroupSTCodeGenerator.GetAlarmGroupFbInstanceName(_alarmGroups[i].MetaObject.Name);
                    // Slots of gen_Arr are indexed by the group's enum member, not by the loop
                    // position. The enum values therefore have to fall within [0..groupCount-1] as
                    // declared in FbDeclaration.
                    stringBuilder.AppendFormat("\tgen_Arr[{0}.{1}] := {2};"
                        ,enumName,_alarmGroupEnumGenerator.GetEnumMemberName(_alarmGroups[i])
                        ,alarmGroupFbInstance
                        );

                    // Set alarm storage for alarm groups
                    bool hasError = false;
                    IAlarmStorageObject iAlarmStorage = null;
                    try
                    {
                        iAlarmStorage = _alarmGroups[i].GetAlarmStorage(_alarmGroups[i].MetaObject.ProjectHandle);
                    }
                    catch (AlarmStorageNotFoundException)
                    {
                        hasError = true;

                        stringBuilder.Append(_alarmGroups[i].MessageGuidPragma);
                        stringBuilder.AppendLine(Utils.GetErrorPositionPragma(EditorPosition.InitializationBlock));
                        stringBuilder.AppendLine(Utils.GetCompileErrorPragma(Strings.AlarmStorageObjectNotFound_Error));
                    }

                    // A group without storage is reported only if at least one of its alarms
                    // belongs to an archiving class. Otherwise nothing is generated for it.
                    if (iAlarmStorage == null)
                    {
                        if (!hasError)
                        {
                            int iProjectHandle = _alarmGroups[i].MetaObject.ProjectHandle;
                            IAlarm[] alarms = _alarmGroups[i].Alarms;

                            bool bExistArchivingAlarm = false;
                            string alarmID = null;

                            // Look for an alarm which is archived
                            if (null != alarms)
                            {
                                // The loop stops after the first archiving alarm, and alarmID then
                                // names that alarm in the error text. Alarms whose class lookup
                                // throws AlarmClassNotFoundException are skipped.
                                for (int j = 0; j < alarms.Length && !bExistArchivingAlarm; j++)
                                {
                                    try
                                    {
                                        IAlarmClassObject iAlarmClass = alarms[j].GetAlarmClass(iProjectHandle);
                                        bExistArchivingAlarm = iAlarmClass != null && iAlarmClass.Archiving;
                                        alarmID = alarms[j].ID;
                                    }
                                    catch (AlarmClassNotFoundException)
                                    { }
                                }
                            }

                            if (bExistArchivingAlarm)
                            {
                                stringBuilder.Append(_alarmGroups[i].MessageGuidPragma);
                                stringBuilder.AppendLine(Utils.GetErrorPositionPragma(EditorPosition.InitializationBlock));
                                stringBuilder.AppendLine(Utils.GetCompileErrorPragma(string.Format(Strings.NoAlarmStorageConfigured_Error, _alarmGroups[i].MetaObject.Name, alarmID)));
                            }
                        }

                    }
                    else
                    {
                        if (bExistStorageObject)
                        {
                            if (null == _storageObject)
                            {
                                stringBuilder.Append(_alarmGroups[i].MessageGuidPragma);
                                stringBuilder.AppendLine(Utils.GetErrorPositionPragma(EditorPosition.InitializationBlock));
                                stringBuilder.AppendLine(Utils.GetCompileErrorPragma(Strings.AlarmStorageObjectNotFound_Error));
                            }
                            else
                            {
                                stringBuilder.AppendFormat("\t{0}.m_itfAlarmStorage := {1};", alarmGroupFbInstance, GENERATED_ALARM_STORAGE_INSTANCE);
                            }
                        }
                    }
                }
                string listAlarmGroups = stringBuilder.ToString();


                // AlarmGroups array of alarms
                stringBuilder = new StringBuilder();
                // Separate counters for events and for other alarms, reset for each group, give
                // each alarm its index inside the group FB's gen_ArrAllEvents or gen_ArrAllAlarms.
                // For example, alarms [Event, Alarm, Event] in group G map gen_ArrG[0], [1] and
                // [2] to gen_ArrAllEvents[0], gen_ArrAllAlarms[0] and gen_ArrAllEvents[1].
                int iCountAlarms = -1;
                int iCountEvents = -1;
                
                for (int i = 0; i < _alarmGroups.Length; i++)
                {
                    if (null != _alarmGroups[i].Alarms)
                    {
                        iCountAlarms = -1;
                        iCountEvents = -1;
                        IAlarm[] alarms = _alarmGroups[i].Alarms;
                        string alarmGroupFbInstance = AlarmGroupSTCodeGenerator.GetAlarmGroupFbInstanceName(_alarmGroups[i].MetaObject.Name);
                        for (int j = 0; j < alarms.Length; j++)
                        {
                            IObservationType iAlarmObservationType = alarms[j].ObservationType;
                            int iAlarmsCount = 0;
                            string alarmsArrayName = string.Empty;
                            // An alarm without an observation type advances no counter, and its
                            // slot j in the group's pointer array is left unassigned.
                            if (null != iAlarmObservationType)
                            {
                                if (ObservationType.Event == iAlarmObservationType.Type)
                                {
                                    iCountEvents++;
                                    iAlarmsCount = iCountEvents;
                                    alarmsArrayName = "gen_ArrAllEvents";
                                }
                                else
                                {
                                    iCountAlarms++;
                                    iAlarmsCount = iCountAlarms;
                                    alarmsArrayName = "gen_ArrAllAlarms";
                                }

                                stringBuilder.AppendFormat("\t{0}{1}[{2}] := ADR({3}.{4}[{5}]);", GENERATED_ALARMGROUP_ARRAY_PREFIX, _alarmGroups[i].MetaObject.Name, j, alarmGroupFbInstance, alarmsArrayName, iAlarmsCount);
                                stringBuilder.AppendLine();
                            }
                        }
                    }
                }


                // AlarmClasses
                {
                    // This returns the same cached, sorted array that FbDeclaration used, so index
                    // i matches the declared __genArrAlarmClasses element and the instance name.
                    AlarmClassObject[] usedAlarmClasses = this.DetermineUsedAlarmClasses(_alarmConfigurationObject.MetaObject.ProjectHandle);
                    if (null != usedAlarmClasses && 0 < usedAlarmClasses.Length)
                    {
                        stringBuilder.AppendLine("{implicit on}");
                        for (int i = 0; i < usedAlarmClasses.Length; i++)
                        {
                            if (0 < i)
                            {
                                stringBuilder.AppendLine();
                            }
                            stringBuilder.AppendFormat("\t__genArrAlarmClasses[{0}] := ADR({1});"
                                ,i
                                ,GetAlarmClassInstanceName(usedAlarmClasses[i]));
                        }
                        // The base FB members receive the array address and the class count, for
                        // example 3 for three used classes. This block is absent when no class is
                        // used.
                        stringBuilder.AppendLine("\tm_paitfAlarmClasses := ADR(__genArrAlarmClasses);");
                        stringBuilder.AppendFormat("\tm_iCountAlarmClasses := {0};", usedAlarmClasses.Length);
                        stringBuilder.AppendLine();
                        stringBuilder.AppendLine("{implicit off}");
                    }
                }
                string arrAlarmGroups = stringBuilder.ToString();

                string prev = string.Empty;
                if (!CompilerVersions.GE_V35)
                {
                    prev = string.Format("{{warning '{0}' show_compile}}\n", Strings.OnlyPreview_Warning);
                }
                return string.Format("{0}{1}\r\n" +
"	m_paitfAlarmGroups := ADR(gen_Arr);\r\n" +
"	m_iCountAlarmGroups := {2};\r\n" +
"	{3}AlarmGlobals.g_AlarmHandler.RegisterAlarmConfiguration(THIS^);\r\n" +
"	{4}\r\n" +
"	{5}",
                                     _alarmConfigurationObject.MessageGuidPragma,
                                     listAlarmGroups,
                                     _alarmGroups.Length,
                                     "AlarmManager.",
                                     arrAlarmGroups,
                                     prev);
            }
        }

        /// <summary>
        /// Gets the method GetStorage declaration.
        /// </summary>
        private string MethodGetStorageDeclaration
        {
            get
            {
                // GetStorage returns the library's IDatabaseFileAlarmStorage interface type. Its
                // body comes from MethodGetStorageImplementation.
                return string.Format(
"{0}METHOD {1} : {2}IDatabaseFileAlarmStorage\r\n",
                                  _alarmConfigurationObject.MessageGuidPragma,
                                  METHOD_GET_STORAGE,
                                  "AlarmManager.");
            }
        }

        /// <summary>
        /// Gets the method GetStorage implementation.
        /// </summary>
        private string MethodGetStorageImplementation
        {
            get
            {
                string storageFBInstances = string.Empty;
                // Without a storage object the generated body is empty and assigns no return
                // value. With one, it returns gen_Storage.
                if (null != _storageObject)
                {
                    storageFBInstances = string.Format("{0} := {1};", METHOD_GET_STORAGE, GENERATED_ALARM_STORAGE_INSTANCE);
                }
                return storageFBInstances;
            }
        }

        /// <summary>
        /// Gets the method HasStorage declaration.
        /// </summary>
        private string MethodHasStorageDeclaration
        {
            get
            {
                return string.Format(
"{0}METHOD {1} : BOOL\r\n",
                                  _alarmConfigurationObject.MessageGuidPragma,
                                  METHOD_HAS_STORAGE);
            }
        }

        /// <summary>
        /// Gets the method HasStorage implementation.
        /// </summary>
        private string MethodHasStorageImplementation
        {
            get
            {
                // HasStorage simply returns the VAR_INPUT flag whose initial value FbDeclaration
                // set from whether _storageObject exists.
                return string.Format("{0} := {1};",
                                    METHOD_HAS_STORAGE
                                    , "m_bExistsAlarmStorage");
            }
        }

        #endregion private code generation

        #region AlarmConfigurationGvl

        /// <summary>
        /// The GVL name.
        /// </summary>
        internal static string AlarmConfigurationGvlName
        {
            get
            {
                // Evaluates to __Alm__GVL, the name of the global-interface element written at the
                // end of GenerateLanguageModel.
                return string.Format("{0}_GVL", "__Alm_");
            }
        }

        /// <summary>
        /// The GVL instance name.
        /// </summary>
        internal static string AlarmConfigurationGlobalInstance
        {
            get
            {
                // The name of the one global instance of the configuration FB that GvlDeclaration
                // declares.
                return "g_inst";
            }
        }

        private string AttributeDataSourceExtensionProvider
        {
            get
            {
                string attributeDataSourceExtensionProvider = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    attributeDataSourceExtensionProvider = string.Format("{{attribute '{0}' := 'C3451056-3EA6-4499-8363-7BEDCD54174F'}}", "DataSourceExtensionProvider");
                }
                return attributeDataSourceExtensionProvider;
            }
        }

        /// <summary>
        /// Placed before the global instance in GvlDeclaration.
        /// </summary>
        private string AttributeDataSourceHiddenItem
        {
            get
            {
                string attributeDataSourceExtensionProvider = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    attributeDataSourceExtensionProvider = string.Format("{{attribute '{0}'}}", "DataSourceHiddenItem");
                }
                return attributeDataSourceExtensionProvider;
            }
        }

        /// <summary>
        /// Written on the global-interface element in GenerateLanguageModel.
        /// </summary>
        private string AttributeAlarmConfiguration
        {
            get
            {
                string attributeAlarmConfiguration = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    attributeAlarmConfiguration = string.Format("{{attribute '{0}'}}", "AlarmConfiguration");
                }
                return attributeAlarmConfiguration;
            }
        }

        /// <summary>
        /// Used in FbDeclaration after the group arrays and before the storage instance.
        /// </summary>
        private string AttributeDataSourceIgnore
        {
            get
            {
                string attributeDataSourceIgnore = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    attributeDataSourceIgnore = string.Format("{{attribute '{0}'}}", "DataSourceIgnore");
                }
                return attributeDataSourceIgnore;
            }
        }

        /// <summary>
        /// Written on both the FB interface and the GVL interface.
        /// </summary>
        private string AttributeDataSourceForceSignature
        {
            get
            {
                string attributeDataSourceForceSignature = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    attributeDataSourceForceSignature = string.Format("{{attribute '{0}'}}", "DataSourceForceSignature");
                }
                return attributeDataSourceForceSignature;
            }
        }

        private string GvlDeclaration
        {
            get
            {
                // Declares g_inst of the configuration FB type inside implicit on/off. When
                // GE_V35_1 is off, the two attribute lines are left empty.
                return string.Format(
"VAR_GLOBAL\r\n" +
"	{{implicit on}}\r\n" +
"    {0}\r\n" +
"    {1}\r\n" +
"	{2} : {3};\r\n" +
"	{{implicit off}}\r\n" +
"END_VAR"
  , AttributeDataSourceHiddenItem // 0
  , AttributeDataSourceExtensionProvider // 1
  , AlarmConfigurationGlobalInstance  // 2
  , AlarmConfigurationFbName // 3
  );
            }
        }

        #endregion AlarmConfigurationGvl

        #region IContainerLanguageModelProvider member

        /// <summary>
        /// Generates the language model.
        /// </summary>
        /// <param name="codeTables">Doubly nested list of code blocks that will be filled</param>
        protected override string GenerateLanguageModel(List<List<string>> codeTables)
        {
            // Both writers are declared outside the try so the finally block can close whichever
            // was created. The returned text is read only after closing.
            StringWriter stringWriter = null;
            XmlTextWriter xmlWriter = null;
            try
            {
                stringWriter = new StringWriter();
                xmlWriter = new XmlTextWriter(stringWriter);

                // Write function block
                xmlWriter.WriteStartElement("pou");

                // Element ids come from the Guids stored in LanguageModelData, not from new Guids
                // per call.
                xmlWriter.WriteAttributeString("id", _alarmConfigurationObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlWriter.WriteAttributeString("name", this.AlarmConfigurationFbName);

                xmlWriter.WriteStartElement("interface");
                xmlWriter.WriteString(this.AttributeDataSourceForceSignature);
                xmlWriter.WriteString(this.AttributeDataSourceIgnoreParent);
                xmlWriter.WriteRaw(FbDeclaration);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("body");
                xmlWriter.WriteRaw(FbImplementation);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                // Write MethodFbInit
                xmlWriter.WriteStartElement("method");
                xmlWriter.WriteAttributeString("id", _alarmConfigurationObject.LanguageModelData.MethodFB_InitGuid.ToString());
                // pou-id repeats the FB's id, which attaches the method to the pou element written
                // above.
                xmlWriter.WriteAttributeString("pou-id", _alarmConfigurationObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlWriter.WriteAttributeString("name", METHOD_FB_INIT);

                xmlWriter.WriteStartElement("interface");
                xmlWriter.WriteRaw(MethodFbInitDeclaration);
                xmlWriter.WriteEndElement();

                // The body text and codeTables are both handed to Utils.AddMethodImplementation,
                // which writes into the open method element.
                Utils.AddMethodImplementation(MethodFbInitImplementation, xmlWriter, codeTables);

                xmlWriter.WriteEndElement();

                // Write MethodGetStorage
                if (!CodegenerationForDataSource || CompilerVersions.LT_V35_1)
                {
                    xmlWriter.WriteStartElement("method");
                    xmlWriter.WriteAttributeString("id", _alarmConfigurationObject.LanguageModelData.MethodGetStorageGuid.ToString());
                    xmlWriter.WriteAttributeString("pou-id", _alarmConfigurationObject.LanguageModelData.FbInstanceGuid.ToString());
                    xmlWriter.WriteAttributeString("name", METHOD_GET_STORAGE);

                    xmlWriter.WriteStartElement("interface");
                    xmlWriter.WriteRaw(MethodGetStorageDeclaration);
                    xmlWriter.WriteEndElement();

                    Utils.AddMethodImplementation(MethodGetStorageImplementation, xmlWriter, codeTables);

                    xmlWriter.WriteEndElement();
                }

                // Write MethodHasStorage
                if (CompilerVersions.GE_V35_1)
                {
                    xmlWriter.WriteStartElement("method");
                    xmlWriter.WriteAttributeString("id", _alarmConfigurationObject.LanguageModelData.MethodHasStorageGuid.ToString());
                    xmlWriter.WriteAttributeString("pou-id", _alarmConfigurationObject.LanguageModelData.FbInstanceGuid.ToString());
                    xmlWriter.WriteAttributeString("name", METHOD_HAS_STORAGE);

                    xmlWriter.WriteStartElement("interface");
                    xmlWriter.WriteRaw(MethodHasStorageDeclaration);
                    xmlWriter.WriteEndElement();

                    Utils.AddMethodImplementation(MethodHasStorageImplementation, xmlWriter, codeTables);

                    xmlWriter.WriteEndElement();
                }

                // Write alarm group enum
                xmlWriter.WriteRaw(_alarmGroupEnumGenerator.GenerateCode(codeTables));

                if (CompilerVersions.GE_V35_3)
                {
                    xmlWriter.WriteRaw(_alarmGroupInternalEnumGenerator.GenerateCode(codeTables));                    
                    xmlWriter.WriteRaw(_alarmClassInternalEnumGenerator.GenerateCode(codeTables));
                }

                // Write alarm configuration gvl
                xmlWriter.WriteStartElement("global-interface");
                // The GVL element uses its own stored Guid and the fixed name from
                // AlarmConfigurationGvlName.
                xmlWriter.WriteAttributeString("id", _alarmConfigurationObject.LanguageModelData.GVLGuid.ToString());
                xmlWriter.WriteAttributeString("name", AlarmConfigurationGvlName);
                xmlWriter.WriteStartElement("interface");
                xmlWriter.WriteString(string.Format("{{attribute '{0}' := '{1}'}}", PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 1107296256L));
                xmlWriter.WriteString(AttributeAlarmConfiguration);
                xmlWriter.WriteString(AttributeDataSourceExtensionProvider);
                xmlWriter.WriteString(AttributeDataSourceForceSignature);
                xmlWriter.WriteString(GvlDeclaration);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            finally
            {
                // Closing in finally flushes the XML writer even when an exception propagates.
                // StringWriter.ToString still returns the accumulated text after Close.
                if (null != xmlWriter)
                {
                    xmlWriter.Close();
                }
                if (null != stringWriter)
                {
                    stringWriter.Close();
                }
            }
            return stringWriter.ToString();
        }

        #endregion

        #region internal static helper methods

        /// <summary>
        /// Gets the alarm class instance name for an AlarmClass.
        /// </summary>
        /// <param name="alarmClass">The alarm class</param>
        /// <returns>The instance name of alarm class <paramref name="alarmClass"/></returns>
        internal static string GetAlarmClassInstanceName(AlarmClassObject alarmClass)
        {
            // A null class or null metadata yields an empty name. Otherwise a class named Error
            // yields gen_Inst_Error_AlarmClass, which FbDeclaration declares and FB_Init takes the
            // address of.
            if (null == alarmClass || null == alarmClass.MetaObject)
            {
                return "";
            }

            return string.Format("gen_Inst_{0}_AlarmClass", alarmClass.MetaObject.Name);
        }

        #endregion
    }
   
    /// <summary>
    /// A persisted holder for the ids of the generated elements. Every field starts with
    /// Guid.NewGuid and is marked CreateOnCopy for duplication, and each is exposed through a
    /// read-only property.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{9629E84E-106C-4356-9207-C214A88A8615}")]
    [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.4.3.0")]
    internal sealed class AlarmConfigurationLanguageModelData : PELTELOR.ElreVia.Core.Objects.GenericObject2
    {
        #region member variables

        /// <summary>
        /// The id of the pou element, also repeated as pou-id on each generated method.
        /// </summary>
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("FbInstanceGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.4.3.0")]
        private Guid _fbInstanceGuid = Guid.NewGuid();

        /// <summary>
        /// The id of the FB_Init method element.
        /// </summary>
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("FB_InitGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.4.3.0")]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        private Guid _methodFB_InitGuid = Guid.NewGuid();

        /// <summary>
        /// The id of the GetStorage method element, which is written only under the storage
        /// condition.
        /// </summary>
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("GetStorageGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.4.4.0")]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        private Guid _methodGetStorageGuid = Guid.NewGuid();

        /// <summary>
        /// The id of the HasStorage method element, written from GE_V35_1.
        /// </summary>
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("HasStorageGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.5.1.0")]
        [PELTELOR.ElreVia.Core.Objects.StorageIgnorable]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        private Guid _methodHasStorageGuid = Guid.NewGuid();

        /// <summary>
        /// The id of the global-interface element named __Alm__GVL.
        /// </summary>
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("GVLGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.4.3.0")]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        private Guid _gvlGuid = Guid.NewGuid();
        
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("AlarmgroupIDEnumGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.5.0.0")]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        private Guid _alarmgroupIDEnumGuid = Guid.NewGuid();

        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("AlarmgroupInternalIDEnumGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.5.3.0")]
        [PELTELOR.ElreVia.Core.Objects.StorageIgnorable]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        private Guid _alarmgroupInternalIDEnumGuid = Guid.NewGuid();
        
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("AlarmclassInternalIDEnumGuid")]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.5.3.0")]
        [PELTELOR.ElreVia.Core.Objects.StorageIgnorable]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.CreateOnCopy)]
        private Guid _alarmclassInternalIDEnumGuid = Guid.NewGuid();

        #endregion member variables

        #region properties

        /// <summary>
        /// Guid of the AlarmConfigurationFB.
        /// </summary>
        internal Guid FbInstanceGuid { get { return _fbInstanceGuid; } }

        /// <summary>
        /// Guid of the MethodFB_Init.
        /// </summary>
        internal Guid MethodFB_InitGuid { get { return _methodFB_InitGuid; } }

        /// <summary>
        /// Guid of the MethodGetStorage.
        /// </summary>
        internal Guid MethodGetStorageGuid { get { return _methodGetStorageGuid; } }

        /// <summary>
        /// Guid of the MethodHasStorage.
        /// </summary>
        internal Guid MethodHasStorageGuid { get { return _methodHasStorageGuid; } }

        /// <summary>
        /// Guid of the Gvl.
        /// </summary>
        internal Guid GVLGuid { get { return _gvlGuid; } }
        
        /// <summary>
        /// Guid of the AlarmgroupIDEnumGuid.
        /// </summary>
        internal Guid AlarmgroupIDEnumGuid { get { return _alarmgroupIDEnumGuid; } }

        /// <summary>
        /// Guid of the enum of alarm group indices.
        /// </summary>
        internal Guid AlarmgroupInternalIDEnumGuid { get { return _alarmgroupInternalIDEnumGuid; } }
        /// <summary>
        /// Guid of the enum of alarm class indices.
        /// </summary>
        internal Guid AlarmclassInternalIDEnumGuid { get { return _alarmclassInternalIDEnumGuid; } }
        
        #endregion properties
    }
}
