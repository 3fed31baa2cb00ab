/*
 * Generates the structured-text language model for one alarm group as an XML fragment. The
 * fragment holds a function block element with its declaration and body, a series of method
 * elements, and the output of helper generators for expressions, changes, deactivation, value
 * providers and the alarm enum. The constructor builds the enum generator first and hands it to
 * the other helper generators, so all of them name alarms by the same enum members.
 * GenerateLanguageModel drives the output by reading private properties, each of which formats one
 * declaration or implementation text from the shared AlarmGroupObject. Several parts are emitted
 * only when CodegenerationForDataSource is false or CompilerVersions.LT_V35_1 is set. The array
 * names and indices chosen in FbDeclaration, GetAlarms and RaiseEvent must agree with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.TextList;
using System.Text;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    /// <summary>
    /// Derives from AbstractDataSourceLanguageModelProvider, which supplies the prefix, application
    /// path, data-source flags, attribute strings and the DUT member lookup used here.
    /// GenerateLanguageModel is the only override in this class, and the other private members are
    /// text builders that it calls directly or indirectly.
    /// </summary>
    internal sealed class AlarmGroupSTCodeGenerator : AbstractDataSourceLanguageModelProvider
    {
        /// <summary>
        /// Pairs the generated array that holds an alarm, gen_ArrAllAlarms or gen_ArrAllEvents,
        /// with the alarm's zero-based index inside that array. GetAlarms builds one instance per
        /// alarm ID, so an alarm named as HigherPrioAlarm can be located by its ID alone.
        /// </summary>
        private class AlarmInfo
        {
            internal AlarmInfo(string stArrayName, int iIndex)
            {
                this._stArrayName = stArrayName;
                this._iIndex = iIndex;
            }

            private string _stArrayName;
            internal string ArrayName
            {
                get { return this._stArrayName; }
            }

            private int _iIndex;
            internal int Index
            {
                get { return this._iIndex; }
            }
        }

        #region Constants
        /// <summary>
        /// These names go into the name attribute of each method element. IsDeactivated,
        /// GetTextListName, RaiseEvent, GetName, GetInternalID and GetStringID also take their
        /// generated declaration and result assignment from them. GetAlarms, GetEvents,
        /// SetActiveAlarm, SetActiveAlarmCount and GetValueProvider are spelled out literally in
        /// their ST texts, so renaming one of those means changing both places.
        /// </summary>
        private const string METHOD_IS_DEACTIVATED = "IsDeactivated";
        private const string METHOD_GET_ALARMS = "GetAlarms";
        private const string METHOD_GET_EVENTS = "GetEvents";
        private const string METHOD_SET_ACTIVE_ALARM = "SetActiveAlarm";
        private const string METHOD_SET_ACTIVE_ALARM_COUNT = "SetActiveAlarmCount";
        private const string METHOD_GET_VALUE_PROVIDER = "GetValueProvider";
        private const string METHOD_GET_TEXTLIST_NAME = "GetTextListName";
        private const string METHOD_RAISE_EVENT = "RaiseEvent";
        private const string METHOD_GET_NAME = "GetName";
        private const string METHOD_GET_INTERNAL_ID = "GetInternalID";
        private const string METHOD_GET_STRING_ID = "GetStringID";
        /// <summary>
        /// Name of the BYTE member that FbDeclaration appends under CompilerVersions.GE_V35_1. The
        /// same string is the key passed to GetDutEntryMember, so the declared member and the
        /// looked-up DUT entry stay tied to this one value.
        /// </summary>
        private const string EXACT_SIZE_ENSURING_MEMBER = "byExactSizeEnsuringByte";
        #endregion

        #region Attributes
        private AlarmGroupObject _alarmGroupObject;
        /// <summary>
        /// For each of the four helper generators, ContainsCode decides whether FbDeclaration
        /// declares an instance of its function block, and GenerateCode appends that generator's
        /// own XML at the end of GenerateLanguageModel.
        /// </summary>
        private ExpressionEvaluatorGenerator _expressionEvaluatorGenerator;
        private ChangeEvaluatorGenerator _changeEvaluatorGenerator;
        private DeactivatorGenerator _deactivatorGenerator;
        private ValueProviderGenerator _valueProviderGenerator;
        /// <summary>
        /// Shared by every helper generator and by this class; EnumName and GetEnumMemberName
        /// supply the enum literals written as alarm IDs in GetAlarms, RaiseEvent and GetStringID.
        /// </summary>
        private AlarmEnumGenerator _alarmEnumGenerator;
        #endregion

        #region Construction
        /// <summary>
        /// Passes the group to the base class together with prefix, application path and DUT
        /// members, which later feed PrefixForDataSource, ApplicationPathForDataServer and
        /// GetDutEntryMember.
        /// </summary>
        internal AlarmGroupSTCodeGenerator(AlarmGroupObject alarmGroupObject, string stPrefix, string stAppPath, ICollection<IDutEntryMember> dutMembers)
            : base(stPrefix, stAppPath, alarmGroupObject, dutMembers)
        {
            this._alarmGroupObject = alarmGroupObject;
            // Created before the other four generators because each of them takes this instance in
            // its constructor.
            this._alarmEnumGenerator = new AlarmEnumGenerator(alarmGroupObject, stPrefix);
            this._expressionEvaluatorGenerator = new ExpressionEvaluatorGenerator(alarmGroupObject, this._alarmEnumGenerator);
            this._changeEvaluatorGenerator = new ChangeEvaluatorGenerator(alarmGroupObject, this._alarmEnumGenerator);
            this._deactivatorGenerator = new DeactivatorGenerator(alarmGroupObject, this._alarmEnumGenerator);
            this._valueProviderGenerator = new ValueProviderGenerator(alarmGroupObject, this._alarmEnumGenerator);
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Instance name of the group's function block; for example, a group named Pump yields
        /// gen_Inst_Pump_AlarmGroup. It is static and internal, so it can be called without an
        /// instance of this class.
        /// </summary>
        internal static string GetAlarmGroupFbInstanceName(string stAlarmGroupName)
        {
            return string.Format("gen_Inst_{0}_AlarmGroup", stAlarmGroupName);
        }

        /// <summary>
        /// Type name of the function block, built from the prefix, then __Alm_, then the group
        /// name, then _AlarmGroup. For example, prefix P_ and group Pump give
        /// P___Alm_Pump_AlarmGroup.
        /// </summary>
        internal static string GetAlarmGroupFbName(string stAlarmGroupName, string stPrefixForDataSource)
        {
            string stAlarmGroupFbName = string.Format("{0}{1}{2}_AlarmGroup", stPrefixForDataSource, "__Alm_", stAlarmGroupName);
            return stAlarmGroupFbName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Built from the group's meta-object name and the base-class prefix, so the pou name
        /// attribute and the FUNCTION_BLOCK line carry the same name.
        /// </summary>
        private string AlarmGroupFbName
        {
            get { return GetAlarmGroupFbName(this._alarmGroupObject.MetaObject.Name, this.PrefixForDataSource); }
        }

        // the count of alarms, events excluded
        private int AlarmCount
        {
            // Counts alarms whose observation type is set and is not Event. Alarms with a null
            // observation type are counted by neither this nor EventCount, yet they still count in
            // Alarms.Length. Example: types Range, Event, null, ChangeValue give AlarmCount 2,
            // EventCount 1 and Alarms.Length 4. A null Alarms array yields 0. Each read scans the
            // whole array again.
            get
            {
                int iReturn = 0;
                if (null != this._alarmGroupObject.Alarms)
                {
                    foreach (IAlarm alarm in this._alarmGroupObject.Alarms)
                    {
                        IObservationType observationType = alarm.ObservationType;
                        if ((null != observationType) && (ObservationType.Event != observationType.Type))
                        {
                            iReturn++;
                        }
                    }
                    
                }

                return iReturn;
            }
        }

        // the count of events
        private int EventCount
        {
            // Mirror of AlarmCount for the Event type. Its result sizes gen_ArrAllEvents, whose
            // slots GetAlarms and RaiseEvent number from 0 in array order.
            get
            {
                int iReturn = 0;
                if (null != this._alarmGroupObject.Alarms)
                {
                    foreach (IAlarm alarm in this._alarmGroupObject.Alarms)
                    {
                        IObservationType observationType = alarm.ObservationType;
                        if ((null != observationType) && (ObservationType.Event == observationType.Type))
                        {
                            iReturn++;
                        }
                    }

                }

                return iReturn;
            }
        }

		/// <summary>
		/// Builds the VAR section of the function block. Array bounds come from three counts: all
		/// alarms (Alarms.Length), non-event alarms and events. Example with two alarms and one
		/// event: gen_ArrAllAlarms is ARRAY[0..1], gen_ArrAllEvents is ARRAY[0..0], and both
		/// gen_ArrAllAlarmsAndEvents and genp_ArrActiveAlarms are ARRAY[0..2]. A zero count drops
		/// that array's declaration. The exception is genp_ArrActiveAlarms, whose upper bound
		/// Math.Max clamps to 0, so it is declared even for an empty group.
		/// </summary>
		private string FbDeclaration
        {
            get
            {
                int iAlarmEventCount = 0;
                if (null != this._alarmGroupObject.Alarms)
                {
                    iAlarmEventCount = this._alarmGroupObject.Alarms.Length;
                }

                int iAlarmCount = this.AlarmCount;
                int iEventCount = this.EventCount;

                string stOperatorBegin = string.Empty;
                // Under GE_V35_1, each helper instance and observation type variable is preceded
                // by the DataSourceIgnore attribute; otherwise this prefix stays empty.
                if (CompilerVersions.GE_V35_1)
                {
                    stOperatorBegin = "{attribute 'DataSourceIgnore'}";
                }

                // the eval function block for Expression Evaluator
                string stExpressionEvaluator = string.Empty;
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    if (this._expressionEvaluatorGenerator.ContainsCode)
                    {
                        stExpressionEvaluator = string.Format(
                            @"{{implicit on}}
    {0}
	gen_exprEvaluator : {1};
	{{implicit off}}",
                            stOperatorBegin, this._expressionEvaluatorGenerator.ExpressionEvaluatorFbName);
                    }
                }

                // the eval function block for Change Evaluator
                string stChangeEvaluator = string.Empty;
                // gen_changeEvaluator is the name GetAlarms assigns to m_itfChangeEvaluator for
                // ChangeValue alarms.
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    if (this._changeEvaluatorGenerator.ContainsCode)
                    {
                        stChangeEvaluator = string.Format(
                            @"{{implicit on}}
    {0}
	gen_changeEvaluator : {1};
	{{implicit off}}",
                            stOperatorBegin, this._changeEvaluatorGenerator.ChangeEvaluatorFbName);
                    }
                }

                // the deactivator function block for alarm group
                string stDeactivator = string.Empty;
                // gen_Deactivator is the name GetAlarms passes to SetDeactivator for every alarm
                // that has a Deactivation expression.
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    if (this._deactivatorGenerator.ContainsCode)
                    {
                        stDeactivator = string.Format(
                            @"{{implicit on}}
    {0}
	gen_Deactivator : {1};
	{{implicit off}}",
                            stOperatorBegin, this._deactivatorGenerator.DeactivatorFbName);
                    }
                }

                // the value provider function block for alarm group
                string stValueProvider = string.Empty;
                // The generated GetValueProvider method tests the same ContainsCode flag, so it
                // returns gen_ValueProvider only when this declaration exists.
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    if (this._valueProviderGenerator.ContainsCode)
                    {
                        stValueProvider = string.Format(
                            @"{{implicit on}}
    {0}
	gen_ValueProvider : {1};
	{{implicit off}}",
                            stOperatorBegin, this._valueProviderGenerator.ValueProviderFbName);
                    }
                }

                // function blocks for observation types
                string stObservationTypeFB = string.Empty;
                // Declares one observation type variable per alarm whose type maps to an
                // interface. The five range and change kinds share ExpressionObservationType,
                // ChangeValue uses ChangeObservationType, and Event or a null type produce
                // nothing. The suffix is the position in the full Alarms array plus one, not the
                // per-array index, and GetAlarms uses the same i + 1. For example, an Event at
                // position 0 and a Range at position 1 give only gen_ObservationType2.
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions (but is not used any more there, see ticket 124-7452)
                {
                    // Skipped when there are no non-event alarms. That also covers a null Alarms
                    // array, since AlarmCount is 0 then and aAlarms is never read.
                    if (0 < iAlarmCount)
                    {
                        IAlarm[] aAlarms = this._alarmGroupObject.Alarms;
                        StringBuilder sbObservationType = new StringBuilder();
                        for (int i = 0; i < aAlarms.Length; i++)
                        {
                            string stObservationTypeInterfaceName = null;
                            IObservationType observationType = aAlarms[i].ObservationType;
                            if (null != observationType)
                            {
                                switch (observationType.Type)
                                {
                                    case ObservationType.Range:
                                    case ObservationType.Deadband:
                                    case ObservationType.ChangeUpOrDn:
                                    case ObservationType.ChangeUp:
                                    case ObservationType.ChangeDn:
                                        stObservationTypeInterfaceName = "ExpressionObservationType";
                                        break;

                                    case ObservationType.ChangeValue:
                                        stObservationTypeInterfaceName = "ChangeObservationType";
                                        break;
                                }
                            }

							if (!string.IsNullOrEmpty(stObservationTypeInterfaceName))
                            {
                                // A newline goes only between entries, so the result has no
                                // leading or trailing line break; each entry is the attribute
                                // prefix followed by a tab and the declaration.
                                if (0 < sbObservationType.Length)
                                {
                                    sbObservationType.AppendLine();
                                }

                                sbObservationType.Append(stOperatorBegin);
                                sbObservationType.Append(string.Format("\tgen_ObservationType{0} : {1};", i + 1, stObservationTypeInterfaceName));
                            }
                        }

                        stObservationTypeFB = sbObservationType.ToString();
                    }
                }

                // text list
                string stTextListName = this.TextListNameAssignment;

                // some helper variables as members
                string stAllAlarms = string.Empty;
                string stAllEvents = string.Empty;
                string stAllAlarmsAndEvents = string.Empty;
                // Each array holds AlarmManager.Alarm elements and has an upper bound of its count
                // minus one. The combined array holds pointers into the other two, and the
                // generated GetAlarms fills it.
                if (0 < iAlarmCount)
                {
                    stAllAlarms = string.Format("gen_ArrAllAlarms : ARRAY[0..{0}] OF {1}Alarm;", iAlarmCount - 1, "AlarmManager.");
                }

                if (0 < iEventCount)
                {
                    stAllEvents = string.Format("gen_ArrAllEvents : ARRAY[0..{0}] OF {1}Alarm;", iEventCount - 1, "AlarmManager.");
                }

                // Sized by Alarms.Length, so an alarm with a null observation type keeps a slot
                // that GetAlarms never writes, since it only writes slot i for alarms that have a
                // type.
                if (0 < iAlarmEventCount)
                {
                    stAllAlarmsAndEvents = string.Format("gen_ArrAllAlarmsAndEvents : ARRAY[0..{0}] OF POINTER TO {1}Alarm;", iAlarmEventCount - 1, "AlarmManager.");
                }

                // for ensuring a minimal type size for some ElreVia versions
                string stExactSizeEnsuring = string.Empty;
                // The BYTE member is appended only under GE_V35_1. When also generating for a data
                // source and the base class finds a DUT member of that name, a relative_offset
                // attribute with its offset goes on the line before. That attribute text ends with
                // CR LF, so the member declaration starts on its own line.
                if (CompilerVersions.GE_V35_1)
                {
                    if (this.CodegenerationForDataSource)
                    {
                        IDutEntryMember sizeEnsuringMember = this.GetDutEntryMember(EXACT_SIZE_ENSURING_MEMBER);
                        if (null != sizeEnsuringMember)
                        {
                            stExactSizeEnsuring = string.Format("{{attribute 'relative_offset' := '{0}'}}\r\n", sizeEnsuringMember.GetOffset());
                        }
                    }

                    stExactSizeEnsuring += string.Format("{0} : BYTE;", EXACT_SIZE_ENSURING_MEMBER);
                }

				return string.Format(
@"
{{implicit on}}
{0}
{1}FUNCTION_BLOCK {2} EXTENDS {3}AlarmGroup IMPLEMENTS {3}IAlarmGroup
{{implicit off}}
VAR
	bInitialized : BOOL := FALSE;
	{4}
	{5}
	genp_ArrActiveAlarms : ARRAY[0..{6}] OF POINTER TO {3}Alarm;
	iCountActiveAlarms : INT;
{7}{8}{9}{10}{11}{12}{13}{14}
END_VAR
", this.AttributeDataSourceLanguageModelProvider,
   this._alarmGroupObject.MessageGuidPragma,
   this.AlarmGroupFbName,
   "AlarmManager.",
   stAllAlarms,
   stAllEvents,
   Math.Max(0, iAlarmEventCount - 1),
   stExpressionEvaluator,
   stObservationTypeFB,
   stDeactivator,
   stChangeEvaluator,
   stValueProvider,
   stTextListName,
   stAllAlarmsAndEvents,
   stExactSizeEnsuring);
            }
        }
        
        private string FbImplementation
        {
            get
            {
                return string.Format("{0};\n", this._alarmGroupObject.MessageGuidPragma);
            }
        }
        
        private string MethodIsDeactivatedDeclaration
        {
            get
            {
                return string.Format(
"{0}METHOD {1} : BOOL\n", this._alarmGroupObject.MessageGuidPragma,
   METHOD_IS_DEACTIVATED);
            }
        }
        
        private string MethodIsDeactivatedImplementation
        {
            get
            {
                StringBuilder sbMethodIsDeactivatedImplementation = new StringBuilder();
                sbMethodIsDeactivatedImplementation.AppendLine(this._alarmGroupObject.MessageGuidPragma);
                string stDeactivation = this._alarmGroupObject.Deactivation;
                if (!string.IsNullOrEmpty(stDeactivation))
                {
                    sbMethodIsDeactivatedImplementation.AppendLine(Utils.GetErrorPositionPragma(EditorPosition.CodeFirstLine));
                    sbMethodIsDeactivatedImplementation.AppendFormat("{0} := {1};", METHOD_IS_DEACTIVATED, stDeactivation);
                }

                return sbMethodIsDeactivatedImplementation.ToString();
            }
        }
        
        /// <summary>
        /// The return type is declared as a pointer to ARRAY[0..0]; the number of usable elements
        /// is reported separately through the iAlarmCount output.
        /// </summary>
        private string MethodGetAlarmsDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD GetAlarms : POINTER TO ARRAY [0..0] OF {1}Alarm
VAR_OUTPUT
	iAlarmCount	: INT;
END_VAR
", this._alarmGroupObject.MessageGuidPragma,
   "AlarmManager.");
            }
        }
        
        /// <summary>
        /// Generates code that sets up every alarm once, guarded by bInitialized, and then returns
        /// the non-event array. Two passes are needed: the first maps each alarm ID to its array
        /// name and index, so the second can resolve a HigherPrioAlarm that appears later in the
        /// list.
        /// </summary>
        private string MethodGetAlarmsImplementation
        {
            get
            {
                int iCount = 0;
                string stAssignment = string.Empty;
                StringBuilder sbAssignment = null;

                IAlarm[] aAlarms = this._alarmGroupObject.Alarms;
                if (null != aAlarms)
                {
                    iCount = aAlarms.Length;
                    // Alarm IDs are the keys, so two alarms with the same ID make Dictionary.Add
                    // throw ArgumentException. Alarms without an observation type are not entered.
                    Dictionary<string, AlarmInfo> dicAlarmIDInfo = new Dictionary<string, AlarmInfo>();
                    string stArrayName = null;
                    // Both counters start at -1 and are incremented before use, so the first alarm
                    // gets index 0 in gen_ArrAllAlarms and the first event gets index 0 in
                    // gen_ArrAllEvents. Example: Event, Range, Event give events 0 and 1 and alarm
                    // 0.
                    int index = -1;
                    // some helpers for indexing the array members
                    int iEventCount = -1;   // starting at 0
                    for (int i = 0; i < iCount; i++)
                    {
                        IObservationType observationType = aAlarms[i].ObservationType;
                        int iAlarmOrEventIndex = 0;
                        if (null != observationType)
                        {
                            if (ObservationType.Event == observationType.Type)
                            {
                                iEventCount++;
                                iAlarmOrEventIndex = iEventCount;
                                stArrayName = "gen_ArrAllEvents";
                            }
                            else
                            {
                                index++;
                                iAlarmOrEventIndex = index;
                                stArrayName = "gen_ArrAllAlarms";
                            }

                            dicAlarmIDInfo.Add(aAlarms[i].ID, new AlarmInfo(stArrayName, iAlarmOrEventIndex));
                        }
                    }

                    string stEnumName = this._alarmEnumGenerator.EnumName;
                    sbAssignment = new StringBuilder();
                    // The second pass writes, for each alarm with a type, its enum ID, internal
                    // ID, group link, class, minimum pending time and pointer slot. It then adds
                    // observation type, deactivator and higher-priority links where they apply.
                    for (int i = 0; i < iCount; i++)
                    {
                        IObservationType observationType = aAlarms[i].ObservationType;
                        if (null != observationType)
                        {
                            // This indexer lookup cannot miss, because the same null-type test
                            // admitted the ID to the map in the first pass.
                            AlarmInfo alarmInfo = dicAlarmIDInfo[aAlarms[i].ID];
                            string stIObservationTypeAssignment = null;
                            AlarmClassObject alarmClass = null;
                            // Called for every typed alarm, events included. The alarm class
                            // returned through the out parameter feeds the acknowledge check for
                            // events below.
                            string stAlarmClass = this.GetAlarmClassAssignment(aAlarms[i], alarmInfo.ArrayName, alarmInfo.Index, out alarmClass);

                            switch (observationType.Type)
                            {
                                case ObservationType.Range:
                                case ObservationType.Deadband:
                                case ObservationType.ChangeUpOrDn:
                                case ObservationType.ChangeUp:
                                case ObservationType.ChangeDn:
                                    stIObservationTypeAssignment = "m_expressionEvaluator := gen_exprEvaluator";
                                    break;

                                case ObservationType.ChangeValue:
                                    stIObservationTypeAssignment = "m_itfChangeEvaluator := gen_changeEvaluator";
                                    break;

                                // Events get no observation type variable. A missing or unknown
                                // class has already been reported by GetAlarmClassAssignment, so
                                // only a found class with a non-Immediate acknowledge method adds
                                // an error here.
                                case ObservationType.Event:
                                    if (null != alarmClass)
                                    {
                                        if (AcknowledgeMethod.Immediate != alarmClass.AcknowledgeMethod)
                                        {
                                            // error message, because an event isn't discarded without a client interaction, setting AlarmGroup will not be executed --> method GetAlarms of AlarmGroup will return wrong results!
                                            sbAssignment.Append(this._alarmGroupObject.MessageGuidPragma);
                                            sbAssignment.AppendLine(Utils.GetErrorPositionPragma(aAlarms[i], AlarmProperty.Class));
                                            sbAssignment.AppendLine(Utils.GetPrecompileErrorPragma(Strings.EventNoACK_Error));
                                        }
                                    }

                                    break;
                            }

                            if (0 < sbAssignment.Length)
                            {
                                sbAssignment.AppendLine();
                            }

                            // Passes the per-array index, because GetMinPendingTimeAssignment
                            // picks the array name again from the observation type and indexes
                            // into that array.
                            string stMinPendingTimeAssignment = this.GetMinPendingTimeAssignment(aAlarms[i], alarmInfo.Index);

                            string stAlarmEnumMember = string.Format("{0}.{1}", stEnumName, this._alarmEnumGenerator.GetEnumMemberName(aAlarms[i].ID));
                            // Placeholder 1 is the index within ArrayName, while placeholder 6 is
                            // i, the position in the full Alarms array that matches the size of
                            // gen_ArrAllAlarmsAndEvents. For example, the third alarm overall, if
                            // it is the second event, becomes gen_ArrAllEvents[1] and pointer slot
                            // 2.
                            sbAssignment.AppendFormat(
@"{0}[{1}].m_uiId := {2};
	{0}[{1}].m_udiId := {5};
	{0}[{1}].SetAlarmGroup(THIS^);
	{3}
	{4}
	gen_ArrAllAlarmsAndEvents[{6}] := ADR({0}[{1}]);",
        alarmInfo.ArrayName, alarmInfo.Index, stAlarmEnumMember, stAlarmClass, stMinPendingTimeAssignment, aAlarms[i].InternalID, i);

                            // Configures gen_ObservationType with the same i + 1 suffix that
                            // FbDeclaration declared: sets its m_uiID to the enum member, binds
                            // its evaluator, then attaches it to the alarm. Events never reach
                            // this because their assignment stays null.
                            if (!string.IsNullOrEmpty(stIObservationTypeAssignment))
                            {
                                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1) // since 3.5.1.0 these code has been moved to AlarmConditions (but is not used any more there, see ticket 124-7452)
                                {
                                    sbAssignment.AppendFormat(
@"gen_ObservationType{0}.m_uiID := {1};
	gen_ObservationType{0}.{2};
	{3}[{4}].SetObservationType(gen_ObservationType{0});",
                                        i + 1, stAlarmEnumMember, stIObservationTypeAssignment, alarmInfo.ArrayName, alarmInfo.Index);
                                }
                            }
                            
                            if (!string.IsNullOrEmpty(aAlarms[i].Deactivation))
                            {
                                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1) // since 3.5.1.0 these code has been moved to AlarmConditions
                                {
                                    sbAssignment.AppendFormat(
@"
	{0}[{1}].SetDeactivator(gen_Deactivator);", alarmInfo.ArrayName, alarmInfo.Index);
                                }
                            }

                            // A HigherPrioAlarm ID that is not in the map, because it is absent or
                            // belongs to an alarm without an observation type, produces no link
                            // and no error.
                            if (!string.IsNullOrEmpty(aAlarms[i].HigherPrioAlarm))
                            {
                                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1) // since 3.5.1.0 these code has been moved to AlarmConditions (but is not used any more there, see ticket 124-1698-14870)
                                {
                                    AlarmInfo higherPrioAlarmInfo = null;
                                    if (dicAlarmIDInfo.TryGetValue(aAlarms[i].HigherPrioAlarm, out higherPrioAlarmInfo))
                                    {
                                        sbAssignment.AppendFormat(
@"
	{0}[{1}].SetHigherPrioAlarm({2}[{3}]);", alarmInfo.ArrayName, alarmInfo.Index, higherPrioAlarmInfo.ArrayName, higherPrioAlarmInfo.Index);
                                    }
                                }
                            }
                        }
                    }

                    stAssignment = sbAssignment.ToString();
                }

                // m_papAlarms gets the pointer array only when Alarms has entries, since
                // gen_ArrAllAlarmsAndEvents is declared only then. m_iCountAlarms gets the full
                // Alarms.Length, including alarms without a type.
                string stAllAlarmAndEventAssignments = string.Empty;
                if (0 < iCount)
                {
                    stAllAlarmAndEventAssignments = "m_papAlarms := ADR(gen_ArrAllAlarmsAndEvents);";
                }

                sbAssignment = new StringBuilder();
                sbAssignment.Append(string.Format(
@"{0}IF NOT bInitialized THEN
	{1}
	{2}
	m_iCountAlarms := {3};
	bInitialized := TRUE;
END_IF
",
   this._alarmGroupObject.MessageGuidPragma,
   stAssignment,
   stAllAlarmAndEventAssignments,
   iCount));
                // The return address and count are assigned only when non-event alarms exist;
                // otherwise the generated method contains no assignment to GetAlarms or
                // iAlarmCount.
                if (0 < this.AlarmCount)
                {
                    sbAssignment.Append(string.Format(
@"{0}GetAlarms := ADR(gen_ArrAllAlarms);
iAlarmCount := {1};",
    this._alarmGroupObject.MessageGuidPragma,
    this.AlarmCount));
                }

                return sbAssignment.ToString();
            }
        }
        
        private string MethodGetEventsDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD GetEvents : POINTER TO ARRAY [0..0] OF {1}Alarm
VAR_OUTPUT
	iEventCount	: INT;
END_VAR
", this._alarmGroupObject.MessageGuidPragma,
   "AlarmManager.");
            }
        }

        /// <summary>
        /// Same pattern as GetAlarms but for gen_ArrAllEvents, with no initialisation block. Event
        /// elements are set up only inside the generated GetAlarms body.
        /// </summary>
        private string MethodGetEventsImplementation
        {
            get
            {
                StringBuilder sbReturn = new StringBuilder();
                if (0 < this.EventCount)
                {
                    sbReturn.Append(string.Format(
@"{0}GetEvents := ADR(gen_ArrAllEvents);
iEventCount := {1};",
        this._alarmGroupObject.MessageGuidPragma,
        this.EventCount));
                }

                return sbReturn.ToString();
            }
        }
        
        private string MethodSetActiveAlarmDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD SetActiveAlarm
VAR_INPUT
	iIndex : INT;
	pAlarm : POINTER TO {1}Alarm;
END_VAR
", this._alarmGroupObject.MessageGuidPragma,
   "AlarmManager.");
            }
        }
        
        /// <summary>
        /// Stores the pointer at iIndex. Callers must keep iIndex within the bounds FbDeclaration
        /// gave genp_ArrActiveAlarms, that is 0 to Alarms.Length - 1, and at least 0.
        /// </summary>
        private string MethodSetActiveAlarmImplementation
        {
            get
            {
                return string.Format(
@"{0}genp_ArrActiveAlarms[iIndex] := pAlarm;",
    this._alarmGroupObject.MessageGuidPragma);
            }
        }

        private string MethodSetActiveAlarmCountDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD SetActiveAlarmCount
VAR_INPUT
	iCount	: INT;
END_VAR
", this._alarmGroupObject.MessageGuidPragma,
   "AlarmManager.");
            }
        }
        
        /// <summary>
        /// Only sets the counter. The generated RaiseEvent writes its next entry at this position
        /// and then increments it.
        /// </summary>
        private string MethodSetActiveAlarmCountImplementation
        {
            get
            {
                return string.Format(
@"{0}iCountActiveAlarms := iCount;",
    this._alarmGroupObject.MessageGuidPragma);
            }
        }
        
        private string MethodGetValueProviderDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD GetValueProvider : {1}IValueProvider
",
    this._alarmGroupObject.MessageGuidPragma,
    "AlarmManager.");
            }
        }

        /// <summary>
        /// Without value provider code, the body is an empty statement and no return value is
        /// assigned, matching FbDeclaration, which then declares no gen_ValueProvider.
        /// </summary>
        private string MethodGetValueProviderImplementation
        {
            get
            {
                if (this._valueProviderGenerator.ContainsCode)
                {
                    return "GetValueProvider := gen_ValueProvider;";
                }
                else
                {
                    return ";";
                }
            }
        }

        private string MethodGetTextListNameDeclaration
        {
            get
            {
                return string.Format(
"{0}METHOD {1} : POINTER TO STRING\n",
    this._alarmGroupObject.MessageGuidPragma,
    METHOD_GET_TEXTLIST_NAME);
            }
        }
        
        /// <summary>
        /// Returns the address of stTextList, the STRING member declared by TextListNameAssignment
        /// inside FbDeclaration.
        /// </summary>
        private string MethodGetTextListNameImplementation
        {
            get
            {
                StringBuilder sbReturn = new StringBuilder();
                sbReturn.AppendLine(this._alarmGroupObject.MessageGuidPragma);
                sbReturn.AppendFormat("{0} := ADR(stTextList);",
                    METHOD_GET_TEXTLIST_NAME);
                return sbReturn.ToString();
            }
        }
        
        private string MethodRaiseEventDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD {1} : BOOL
VAR_INPUT
	event : {2}AlarmEvent;
END_VAR
VAR
	pAlarm : POINTER TO {2}Alarm;
	valueProvider : {2}IValueProvider;
END_VAR
",this._alarmGroupObject.MessageGuidPragma,
   METHOD_RAISE_EVENT,
   "AlarmManager.");
            }
        }

        /// <summary>
        /// Builds a CASE over event.uiAlarmID with one branch per Event alarm. Each branch maps the
        /// alarm's enum member to the address of its slot in gen_ArrAllEvents. Events are numbered
        /// from 0 in array order, the same numbering GetAlarms used. Alarms of other types or with
        /// a null type get no branch.
        /// </summary>
        private string MethodRaiseEventImplementation
        {
            get
            {
                StringBuilder sbRaiseEvent = new StringBuilder();

                IAlarm[] aAlarms = this._alarmGroupObject.Alarms;
                if (null != aAlarms)
                {
                    int iEventCount = -1;   // starting at 0
                    string stEnumName = this._alarmEnumGenerator.EnumName;
                    for (int i = 0, n = aAlarms.Length; i < n; i++)         // per alarm for group
                    {
                        // only observation type ObservationType.Event is relevant ==> create one case line only one for "Events"
                        IObservationType observationType = aAlarms[i].ObservationType;
                        if ((null != observationType) && (ObservationType.Event == observationType.Type))
                        {
                            // The CASE header is written only when the first event appears, so a
                            // group without events yields an empty string instead of an empty
                            // CASE.
                            if (0 == sbRaiseEvent.Length)
                            {
                                sbRaiseEvent.AppendLine("CASE event.uiAlarmID OF");
                            }

                            iEventCount++;
                            sbRaiseEvent.AppendLine(Utils.GetErrorPositionPragma(aAlarms[i], AlarmProperty.ID));
                            sbRaiseEvent.AppendLine(string.Format("{0}.{1} : ", stEnumName, this._alarmEnumGenerator.GetEnumMemberName(aAlarms[i].ID)));
                            sbRaiseEvent.AppendLine(string.Format("	pAlarm := ADR(gen_ArrAllEvents[{0}]);", iEventCount));
                        }
                    }

                    // The generated tail acts on pAlarm after the CASE. Unless the alarm reports
                    // itself deactivated, it is stored in genp_ArrActiveAlarms at
                    // iCountActiveAlarms, the count rises, and the method returns TRUE. Its state
                    // and timestamp are set to Active with the Activate transition, and both latch
                    // values are read from GetValueProvider.
                    if (0 < sbRaiseEvent.Length)
                    {
                        sbRaiseEvent.AppendLine("END_CASE;");
                        sbRaiseEvent.Append(string.Format(
@"IF pAlarm <> {0}AlarmConstants.NULL THEN
	IF NOT pAlarm^.IsDeactivated() THEN
		genp_ArrActiveAlarms[iCountActiveAlarms] := pAlarm;
		iCountActiveAlarms := iCountActiveAlarms + 1;
		RaiseEvent := TRUE;
		pAlarm^.SetState({0}AlarmState.Active, {0}AlarmStateTransition.Activate);
		pAlarm^.SetTimestamp(event.liPutIntoEventQueueAt, {0}AlarmState.Active, {0}AlarmStateTransition.Activate);
		valueProvider := GetValueProvider();
		pAlarm^.RetrieveLatchVar1Value(valueProvider);
		pAlarm^.RetrieveLatchVar2Value(valueProvider);
	END_IF
END_IF",
        "AlarmManager."));
                    }
                }

                return sbRaiseEvent.ToString();
            }
        }

        private string MethodGetNameDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD {1} : STRING",
                this._alarmGroupObject.MessageGuidPragma,
                METHOD_GET_NAME);
            }
        }

        //Get alarm group name
        private string MethodGetNameImplementation
        {
            get
            {
                // Inserts the group name between single quotes as an ST string literal, without
                // escaping its content.
                return string.Format(@"{0}{1} := '{2}';", this._alarmGroupObject.MessageGuidPragma, METHOD_GET_NAME, this._alarmGroupObject.MetaObject.Name);
            }
        }

        private string MethodGetInternalIDDeclaration
        {
            get
            {
                return string.Format(
"{0}METHOD {1} : UDINT\n",
        this._alarmGroupObject.MessageGuidPragma,
        METHOD_GET_INTERNAL_ID);
            }
        }

        private string MethodGetInternalIDImplementation
        {
            get
            {
                StringBuilder sbMethodGetInternalIDImplementation = new StringBuilder();
                sbMethodGetInternalIDImplementation.AppendLine(this._alarmGroupObject.MessageGuidPragma);
                sbMethodGetInternalIDImplementation.AppendLine(Utils.GetErrorPositionPragma(EditorPosition.CodeFirstLine));
                sbMethodGetInternalIDImplementation.AppendFormat("{0} := {1};", METHOD_GET_INTERNAL_ID, this._alarmGroupObject.InternalID);

                return sbMethodGetInternalIDImplementation.ToString();
            }
        }

        private string MethodGetStringIDDeclaration
        {
            get
            {
                return string.Format(
@"{0}METHOD {1} : STRING
VAR_INPUT
	uiID : {2}{3};
END_VAR
",
                this._alarmGroupObject.MessageGuidPragma,
                METHOD_GET_STRING_ID,
                "AlarmManager.",
                "ALARM_ID");
            }
        }

        /// <summary>
        /// Unlike RaiseEvent, this covers every alarm whatever its observation type, returning the
        /// alarm's ID text as a quoted literal. A null Alarms array leaves the CASE with no
        /// branches.
        /// </summary>
        private string MethodGetStringIDImplementation
        {
            get
            {
                StringBuilder sbMethodGetStringID = new StringBuilder();
                sbMethodGetStringID.AppendLine(this._alarmGroupObject.MessageGuidPragma);
                sbMethodGetStringID.AppendLine("CASE uiID OF");
                IAlarm[] aAlarms = this._alarmGroupObject.Alarms;
                if (null != aAlarms)
                {
                    string stEnumName = this._alarmEnumGenerator.EnumName;
                    for (int i = 0; i < aAlarms.Length; i++)         // per alarm for group
                    {
                        sbMethodGetStringID.AppendLine(Utils.GetErrorPositionPragma(aAlarms[i], AlarmProperty.ID));
                        sbMethodGetStringID.AppendLine(
                            string.Format("{0}.{1} : {2} := '{3}'; ", 
                            stEnumName, 
                            this._alarmEnumGenerator.GetEnumMemberName(aAlarms[i].ID),
                            METHOD_GET_STRING_ID,
                            aAlarms[i].ID));
                    }

                }

                sbMethodGetStringID.AppendLine("END_CASE;");
                return sbMethodGetStringID.ToString();
            }
        }

        private string GetAlarmClassAssignment(IAlarm alarm, string stArrayToInitialize, int i, out AlarmClassObject alarmClass)
        {
            alarmClass = null;
            StringBuilder sbAlarmClass = new StringBuilder();
            try
            {
                alarmClass = (AlarmClassObject)(alarm.GetAlarmClass(this._alarmGroupObject.MetaObject.ProjectHandle));
                if (null == alarmClass)
                {
                    sbAlarmClass.Append(this._alarmGroupObject.MessageGuidPragma);
                    sbAlarmClass.AppendLine(Utils.GetErrorPositionPragma(alarm, AlarmProperty.Class));
                    sbAlarmClass.AppendLine(Utils.GetPrecompileErrorPragma(Strings.NoAlarmClassSelected_Error));
                }
            }
            catch (AlarmClassNotFoundException)
            {
                sbAlarmClass.Append(this._alarmGroupObject.MessageGuidPragma); 
                sbAlarmClass.AppendLine(Utils.GetErrorPositionPragma(alarm, AlarmProperty.Class));
                sbAlarmClass.AppendLine(Utils.GetPrecompileErrorPragma(Strings.AlarmClassNotFound_Error));
            }

            if (null != alarmClass)
            {
                sbAlarmClass.AppendLine("{implicit on}");
                sbAlarmClass.AppendFormat("{0}[{1}].SetAlarmClass({2}{3}.g_Inst.{4});",
                    stArrayToInitialize,
                    i,
                    this.ApplicationPathForDataServer,
                    AlarmConfigurationSTCodeGenerator.AlarmConfigurationGvlName,
                    AlarmConfigurationSTCodeGenerator.GetAlarmClassInstanceName(alarmClass));
                sbAlarmClass.AppendLine("{implicit off}");
            }

            return sbAlarmClass.ToString();
        }

        private string TextListNameAssignment
        {
            get
            {
                StringBuilder sbTextListNameAssignment = new StringBuilder();
                string stTextListName = string.Empty;
                int iLength = 1;
                try
                {
                    ITextListObject textListObject = this._alarmGroupObject.TextList;
                    if (null != textListObject)
                    {
                        stTextListName = textListObject.MetaObject.Name;
                        iLength = stTextListName.Length;
                    }
                }
                catch (TextListNotFoundException exc)
                {
                    string stMessage = string.Format(Strings.TextListNotFound_Error, exc.TextListName);
                    sbTextListNameAssignment.AppendLine(Utils.GetPrecompileErrorPragma(stMessage));
                }

                sbTextListNameAssignment.AppendFormat("stTextList : STRING({0}) := '{1}';", iLength, stTextListName);

                return sbTextListNameAssignment.ToString();
            }
        }

        private string GetMinPendingTimeAssignment(IAlarm alarm, int i)
        {
            StringBuilder sbMinPendingTimeAssignment = new StringBuilder();
            string stMinPendingTime = alarm.MinPendingTime;
            if (!string.IsNullOrEmpty(stMinPendingTime))
            {
                try
                {
                    SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetDuration(stMinPendingTime);
                    IObservationType observationType = alarm.ObservationType;
                    // A null type would fall to gen_ArrAllAlarms, but GetAlarms calls this only
                    // for alarms that have a type.
                    string stArrayName = ((null != observationType) && (ObservationType.Event == observationType.Type)) ? "gen_ArrAllEvents" : "gen_ArrAllAlarms";
                    sbMinPendingTimeAssignment.AppendFormat("{0}[{1}].SetMinPendingTime({2});", stArrayName, i, stMinPendingTime);
                }
                catch (FormatException exc)
                {
                    sbMinPendingTimeAssignment.Append(this._alarmGroupObject.MessageGuidPragma);
                    sbMinPendingTimeAssignment.AppendLine(Utils.GetErrorPositionPragma(alarm, AlarmProperty.MinPendigTime));
                    sbMinPendingTimeAssignment.AppendLine(Utils.GetPrecompileErrorPragma(exc.Message.Replace("'", string.Empty)));
                }
            }

            return sbMinPendingTimeAssignment.ToString();
        }
        #endregion

        #region Generate - ILanguageModelProvider
        /// <summary>
        /// Generate the LanguageModel.
        /// </summary>
        /// <param name="codeTables"></param>
        /// <returns>String</returns>
        protected override string GenerateLanguageModel(List<List<string>> codeTables)
        {
            // Writes a sequence of sibling elements: the pou, then the method elements, then the
            // helper generators' raw XML. There is no enclosing root, so the result is an XML
            // fragment.
            StringWriter stringWriter = null;
            XmlTextWriter xmlTextWriter = null;

            try
            {
                stringWriter = new StringWriter();
                xmlTextWriter = new XmlTextWriter(stringWriter);

                // The pou element carries FbInstanceGuid and AlarmGroupFbName, and each method
                // element below repeats that GUID as pou-id. WriteString escapes the two attribute
                // strings, while WriteRaw inserts the declaration text unescaped, so that text
                // must already be valid XML content.
                xmlTextWriter.WriteStartElement("pou");
                xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlTextWriter.WriteAttributeString("name", this.AlarmGroupFbName);
                xmlTextWriter.WriteStartElement("interface");
                xmlTextWriter.WriteString(this.DataSourceHiddenItemAttribute);
                xmlTextWriter.WriteString(this.AttributeDataSourceIgnoreParent);
                xmlTextWriter.WriteRaw(this.FbDeclaration);
                xmlTextWriter.WriteEndElement();
                xmlTextWriter.WriteStartElement("body");
                xmlTextWriter.WriteRaw(this.FbImplementation);
                xmlTextWriter.WriteEndElement();
                xmlTextWriter.WriteEndElement();

                // method: IsDeactivated
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    xmlTextWriter.WriteStartElement("method");
                    Guid guidMethodIsDeactivated = Guid.Empty;
                    // LanguageModelData keeps two GUIDs for IsDeactivated, and the compiler flag
                    // selects which one becomes the method's id.
                    if (CompilerVersions.GE_V35_1)
                    {
                        guidMethodIsDeactivated = this._alarmGroupObject.LanguageModelData.MethodIsDeactivatedGuid_GE_3_5_1_0;
                    }
                    else
                    {
                        guidMethodIsDeactivated = this._alarmGroupObject.LanguageModelData.MethodIsDeactivatedGuid_LT_3_5_1_0;
                    }

                    xmlTextWriter.WriteAttributeString("id", guidMethodIsDeactivated.ToString());
                    xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                    xmlTextWriter.WriteAttributeString("name", METHOD_IS_DEACTIVATED);
                    xmlTextWriter.WriteStartElement("interface");
                    xmlTextWriter.WriteRaw(this.MethodIsDeactivatedDeclaration);
                    xmlTextWriter.WriteEndElement();
                    // Utils.AddMethodImplementation writes the body of the method element and
                    // receives codeTables, the same list that every helper generator's
                    // GenerateCode receives.
                    Utils.AddMethodImplementation(this.MethodIsDeactivatedImplementation, xmlTextWriter, codeTables);
                    xmlTextWriter.WriteEndElement();
                }

                // method: GetAlarms
                xmlTextWriter.WriteStartElement("method");
                xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodGetAlarmsGuid.ToString());
                xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlTextWriter.WriteAttributeString("name", METHOD_GET_ALARMS);
                xmlTextWriter.WriteStartElement("interface");
                xmlTextWriter.WriteRaw(this.MethodGetAlarmsDeclaration);
                xmlTextWriter.WriteEndElement();
                Utils.AddMethodImplementation(this.MethodGetAlarmsImplementation, xmlTextWriter, codeTables);
                xmlTextWriter.WriteEndElement();

                // method: GetEvents
                xmlTextWriter.WriteStartElement("method");
                xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodGetEventsGuid.ToString());
                xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlTextWriter.WriteAttributeString("name", METHOD_GET_EVENTS);
                xmlTextWriter.WriteStartElement("interface");
                xmlTextWriter.WriteRaw(this.MethodGetEventsDeclaration);
                xmlTextWriter.WriteEndElement();
                Utils.AddMethodImplementation(this.MethodGetEventsImplementation, xmlTextWriter, codeTables);
                xmlTextWriter.WriteEndElement();

                // SetActiveAlarm, SetActiveAlarmCount and GetValueProvider follow the same
                // condition as IsDeactivated.
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    // method: SetActiveAlarm
                    xmlTextWriter.WriteStartElement("method");
                    xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodSetActiveAlarmGuid.ToString());
                    xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                    xmlTextWriter.WriteAttributeString("name", METHOD_SET_ACTIVE_ALARM);
                    xmlTextWriter.WriteStartElement("interface");
                    xmlTextWriter.WriteRaw(this.MethodSetActiveAlarmDeclaration);
                    xmlTextWriter.WriteEndElement();
                    Utils.AddMethodImplementation(this.MethodSetActiveAlarmImplementation, xmlTextWriter, codeTables);
                    xmlTextWriter.WriteEndElement();

                    // method: SetActiveAlarmCount
                    xmlTextWriter.WriteStartElement("method");
                    xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodSetActiveAlarmCountGuid.ToString());
                    xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                    xmlTextWriter.WriteAttributeString("name", METHOD_SET_ACTIVE_ALARM_COUNT);
                    xmlTextWriter.WriteStartElement("interface");
                    xmlTextWriter.WriteRaw(this.MethodSetActiveAlarmCountDeclaration);
                    xmlTextWriter.WriteEndElement();
                    Utils.AddMethodImplementation(this.MethodSetActiveAlarmCountImplementation, xmlTextWriter, codeTables);
                    xmlTextWriter.WriteEndElement();

                    // method: GetValueProvider
                    xmlTextWriter.WriteStartElement("method");
                    xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodGetValueProviderGuid.ToString());
                    xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                    xmlTextWriter.WriteAttributeString("name", METHOD_GET_VALUE_PROVIDER);
                    xmlTextWriter.WriteStartElement("interface");
                    xmlTextWriter.WriteRaw(this.MethodGetValueProviderDeclaration);
                    xmlTextWriter.WriteEndElement();
                    Utils.AddMethodImplementation(this.MethodGetValueProviderImplementation, xmlTextWriter, codeTables);
                    xmlTextWriter.WriteEndElement();
                }

                // method: GetTextListName
                xmlTextWriter.WriteStartElement("method");
                xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodGetTextListNameGuid.ToString());
                xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlTextWriter.WriteAttributeString("name", METHOD_GET_TEXTLIST_NAME);
                xmlTextWriter.WriteStartElement("interface");
                xmlTextWriter.WriteRaw(this.MethodGetTextListNameDeclaration);
                xmlTextWriter.WriteEndElement();
                Utils.AddMethodImplementation(this.MethodGetTextListNameImplementation, xmlTextWriter, codeTables);
                xmlTextWriter.WriteEndElement();

                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    // method: RaiseEvent
                    xmlTextWriter.WriteStartElement("method");
                    xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodRaiseEventGuid.ToString());
                    xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                    xmlTextWriter.WriteAttributeString("name", METHOD_RAISE_EVENT);
                    xmlTextWriter.WriteStartElement("interface");
                    xmlTextWriter.WriteRaw(this.MethodRaiseEventDeclaration);
                    xmlTextWriter.WriteEndElement();
                    Utils.AddMethodImplementation(this.MethodRaiseEventImplementation, xmlTextWriter, codeTables);
                    xmlTextWriter.WriteEndElement();
                }

                // method: GetName
                xmlTextWriter.WriteStartElement("method");
                xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodGetNameGuid.ToString());
                xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlTextWriter.WriteAttributeString("name", METHOD_GET_NAME);
                xmlTextWriter.WriteStartElement("interface");
                xmlTextWriter.WriteRaw(this.MethodGetNameDeclaration);
                xmlTextWriter.WriteEndElement();
                Utils.AddMethodImplementation(this.MethodGetNameImplementation, xmlTextWriter, codeTables);
                xmlTextWriter.WriteEndElement();

                // method: GetInternalID
                xmlTextWriter.WriteStartElement("method");
                xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodGetInternalIDGuid.ToString());
                xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlTextWriter.WriteAttributeString("name", METHOD_GET_INTERNAL_ID);
                xmlTextWriter.WriteStartElement("interface");
                xmlTextWriter.WriteRaw(this.MethodGetInternalIDDeclaration);
                xmlTextWriter.WriteEndElement();
                Utils.AddMethodImplementation(this.MethodGetInternalIDImplementation, xmlTextWriter, codeTables);
                xmlTextWriter.WriteEndElement();

                // method: GetStringID(var_input)
                xmlTextWriter.WriteStartElement("method");
                xmlTextWriter.WriteAttributeString("id", this._alarmGroupObject.LanguageModelData.MethodGetStringIDGuid.ToString());
                xmlTextWriter.WriteAttributeString("pou-id", this._alarmGroupObject.LanguageModelData.FbInstanceGuid.ToString());
                xmlTextWriter.WriteAttributeString("name", METHOD_GET_STRING_ID);
                xmlTextWriter.WriteStartElement("interface");
                xmlTextWriter.WriteRaw(this.MethodGetStringIDDeclaration);
                xmlTextWriter.WriteEndElement();
                Utils.AddMethodImplementation(this.MethodGetStringIDImplementation, xmlTextWriter, codeTables);
                xmlTextWriter.WriteEndElement();

                // The four helper generators append their XML only under the condition that also
                // governs their instance declarations in FbDeclaration. The enum is always
                // appended, since GetAlarms and GetStringID refer to its members in every case.
                if (!this.CodegenerationForDataSource || CompilerVersions.LT_V35_1)     // since 3.5.1.0 these code has been moved to AlarmConditions
                {
                    // expression evaluator
                    xmlTextWriter.WriteRaw(this._expressionEvaluatorGenerator.GenerateCode(codeTables));

                    // change evaluator
                    xmlTextWriter.WriteRaw(this._changeEvaluatorGenerator.GenerateCode(codeTables));

                    // deactivator
                    xmlTextWriter.WriteRaw(this._deactivatorGenerator.GenerateCode(codeTables));

                    // value provider
                    xmlTextWriter.WriteRaw(this._valueProviderGenerator.GenerateCode(codeTables));
                }

                // the enum
                xmlTextWriter.WriteRaw(this._alarmEnumGenerator.GenerateCode(codeTables));
            }
            finally
            {
                // Closing the XmlTextWriter flushes pending output into the StringWriter.
                // StringWriter keeps its text after Close, so the ToString call below still
                // returns the whole fragment.
                if (null != xmlTextWriter)
                {
                    xmlTextWriter.Close();
                }

                if (null != stringWriter)
                {
                    stringWriter.Close();
                }
            }

            return stringWriter.ToString();
        }
        #endregion
    }
}
