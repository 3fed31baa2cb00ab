using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.TaskConfigObject
{
    public static class SysEventHelper
    {
        /// <summary>
        /// The FB, method, GVL and instance names that the generated text refers to; several of
        /// them are also written inline as literals in the methods below.
        /// </summary>
        public const string SYSEVENTHANDLER_FUNKTIONBLOCK_NAME = "__SystemEventHandlerFB";
        public const string SYSEVENTHANDLER_FBINIT_NAME = "FB_INIT";
        public const string SYSEVENTHANDLER_FBEXIT_NAME = "FB_EXIT";
        public const string SYSEVENTHANDLER_EVENTCALLBACK_NAME = "EventCallback";
        public const string SYSEVENTHANDLER_RESETPROPERTYGET_NAME = "__getReset";
        public const string SYSEVENTS_GVL_NAME = "__SystemEventGVL";
        public const string SYSEVENTS_HANDLERINSTANCE_NAME = "__SystemEventHandlerInst";

        public const string CMPEVENTMGR_NAMESPACE = "CmpEventMgr";
        public const string ERROR_OK = "0";

        /// <summary>
        /// Every CmpEventMgr statement built below ends with this terminator and a CRLF.
        /// </summary>
        const string c_szStatementSuffix = ";\r\n";

        #region SystemEventHandler creation

        /// <summary>
        /// Declares the handler FB. When bError is true, the "Implements ICmpEventCallback" clause
        /// is replaced by a bare line break. Reset is declared as a monitored property with a
        /// getter, and __bReset is its internal trigger flag.
        /// </summary>
        public static string CreateSystemEventHandlerInterface(TaskConfigObject tco, bool bError)
        {
            List<TaskConfig.ISysEvent> syseventList = tco.SystemEventList;
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += AttrLinkAlways;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);
            string implements = " Implements ICmpEventCallback\r\n";
            if (bError)
                implements = "\r\n";
            ret += "FUNCTION_BLOCK " + SYSEVENTHANDLER_FUNKTIONBLOCK_NAME + implements;
            ret += "VAR\r\n";
            ret += "\t__bReset: BOOL;\r\n";
            ret += "\t" + AttrMonitoringByCall;
            ret += "\t" + AttrProperty;
            ret += "\t" + AttrGet;
            ret += "\tReset: BOOL;\r\n";

            for (int i = 0; i < syseventList.Count; i++)
            {
                TaskConfig.ISysEvent syse = syseventList[i];
                if (!syse.Active)
                    continue;
                ret += SysEvent.GetSysEventPositionPragma(syse.Position);
                ret += "\t" + syse.GetEventHandleVariable() + ": UDINT;\r\n";
                ret += "\t" + syse.GetEventInterfaceVariable() + ": UDINT;\r\n";
                ret += "\t" + syse.GetEventResultVariable() + ": DWORD;\r\n";
                ret += "\t" + syse.GetCallCounterVariable() + ": DWORD;\r\n";
            }
            ret += "END_VAR\r\n";
            return ret;
        }

        public static string CreateSystemEventFBInitInterface(TaskConfigObject tco)
        {
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);
            // The two BOOL inputs match the FB_INIT(FALSE, FALSE) call emitted by the Reset
            // getter.
            ret += "METHOD FB_INIT: BOOL\r\n";
            ret += "VAR_INPUT\r\n";
            ret += "\tbInitRetains: BOOL;\r\n";
            ret += "\tbInCopyCode: BOOL;\r\n";
            ret += "END_VAR\r\n";
            return ret;
        }

        public static string CreateSystemEventFBInitBody(TaskConfigObject tco)
        {
            List<TaskConfig.ISysEvent> syseventList = tco.SystemEventList;
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);

            for (int i = 0; i < syseventList.Count; i++)
            {
                TaskConfig.ISysEvent syse = syseventList[i];
                if (!syse.Active)
                    continue;

                ret += SysEvent.GetSysEventPositionPragma(syse.Position);
                string result = syse.GetEventResultVariable();
                string ihandle = syse.GetEventHandleVariable();
                string iinterface = syse.GetEventInterfaceVariable();

                ret += ihandle + " := " + SysEventOpenCall(syse, result);
                ret += "IF " + result + " = 0 THEN\r\n";
                ret += "\t" + iinterface + " := " + SysEventRegisterCallbackCall(ihandle, "this^", result);
                ret += "END_IF\r\n";
            }
            return ret;
        }

        public static string CreateSystemEventFBExitInterface(TaskConfigObject tco)
        {
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);
            ret += "METHOD FB_EXIT: BOOL\r\n";
            ret += "VAR_INPUT\r\n";
            ret += "\tbInCopyCode: BOOL;\r\n";
            ret += "END_VAR\r\n";
            return ret;
        }

        /// <summary>
        /// Undoes FB_INIT for each active event. Unregister and close are emitted without a check
        /// on the result variable. All four variables are then set to 0, so a later FB_INIT starts
        /// from zero.
        /// </summary>
        public static string CreateSystemEventFBExitBody(TaskConfigObject tco)
        {
            List<TaskConfig.ISysEvent> syseventList = tco.SystemEventList;
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);

            for (int i = 0; i < syseventList.Count; i++)
            {
                TaskConfig.ISysEvent syse = syseventList[i];
                if (!syse.Active)
                    continue;

                ret += SysEvent.GetSysEventPositionPragma(syse.Position);
                string result = syse.GetEventResultVariable();
                string ihandle = syse.GetEventHandleVariable();
                string iinterface = syse.GetEventInterfaceVariable();
                string callcounter = syse.GetCallCounterVariable();

                ret += SysEventUnregisterCallbackCall(ihandle, iinterface);
                ret += SysEventClose2Call(ihandle);
                ret += ihandle + " := 0;\r\n";
                ret += iinterface + " := 0;\r\n";
                ret += result + " := 0;\r\n";
                ret += callcounter + " := 0;\r\n";
            }
            return ret;
        }

        /// <summary>
        /// Declares one pointer local per active event, typed to the event's ParameterStruct and
        /// named from the event and its Position; the callback body assigns and dereferences these
        /// locals.
        /// </summary>
        public static string CreateSystemEventEventCallbackInterface(TaskConfigObject tco)
        {
            List<TaskConfig.ISysEvent> syseventList = tco.SystemEventList;
            string ret = "\r\n";

            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);
            ret += "METHOD EventCallback: UDINT\r\n";
            ret += "VAR_INPUT\r\n";
            ret += "\tpEventParam: POINTER to EventParam;\r\n";
            ret += "END_VAR\r\n";
            ret += "VAR\r\n";
            for (int i = 0; i < syseventList.Count; i++)
            {
                TaskConfig.ISysEvent syse = syseventList[i];
                if (!syse.Active)
                    continue;
                ret += "\t" + SysEvent.GetSysEventPositionPragma(syse.Position);
                ret += "\t" + SysEvent.GetSysEventParamPointerName(syse, syse.Position) + ": POINTER TO " + syse.ParameterStruct + ";\r\n";
            }
            ret += "END_VAR\r\n";
            return ret;
        }


        /// <summary>
        /// Groups the active events by ComponentId and then by EventId, keeping list order inside
        /// each group. It then emits nested IFs on the provider component, the event id, and the
        /// parameter id and version.
        /// </summary>
        public static string CreateSystemEventEventCallbackBody(TaskConfigObject tco)
        {
            List<TaskConfig.ISysEvent> syseventList = tco.SystemEventList;
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);

            Dictionary<string, Dictionary<string, List<TaskConfig.ISysEvent>>> components = new Dictionary<string, Dictionary<string, List<TaskConfig.ISysEvent>>>();

            foreach (TaskConfig.ISysEvent sysevent in syseventList)
            {
                if (!sysevent.Active)
                    continue;

                // Example: two events with component C, event E and parameter ids 1 and 2 give one
                // IF on C, one IF on E inside it, and two parameter IFs inside that.
                if (!components.ContainsKey(sysevent.ComponentId))
                    components.Add(sysevent.ComponentId, new Dictionary<string, List<TaskConfig.ISysEvent>>());
                Dictionary<string, List<TaskConfig.ISysEvent>> events = components[sysevent.ComponentId];
                if (!events.ContainsKey(sysevent.EventId))
                    events.Add(sysevent.EventId, new List<TaskConfig.ISysEvent>());
                List<TaskConfig.ISysEvent> parameters = events[sysevent.EventId];
                parameters.Add(sysevent);
            }

            foreach (string idComponent in components.Keys)
            {
                // The component and event ids are inserted verbatim as literals in the generated
                // comparison.
                ret += "IF pEventParam^.CmpIdProvider = " + idComponent + " THEN\r\n";
                Dictionary<string, List<TaskConfig.ISysEvent>> events = components[idComponent];
                foreach (string idEvent in events.Keys)
                {
                    ret += "\tIF pEventParam^.EventId = " + idEvent + " THEN\r\n";
                    List<TaskConfig.ISysEvent> parameters = events[idEvent];
                    foreach (TaskConfig.ISysEvent sysevent in parameters)
                    {
                        ret += "\t\t" + SysEvent.GetSysEventPositionPragma(sysevent.Position);
                        ret += "\t\tIF pEventParam^.usParamId = " + sysevent.ParameterId + " AND pEventParam^.usVersion = " + sysevent.ParameterVersion + " THEN\r\n";
                        // On a match the raw parameter pointer is stored in the typed local, the
                        // configured function is called with the dereferenced struct, the call
                        // counter is incremented, and the method returns.
                        ret += "\t\t\t" + SysEvent.GetSysEventParamPointerName(sysevent, sysevent.Position) + " := pEventParam^.pParameter;\r\n";
                        ret += "\t\t\t" + sysevent.FunctionToCallName + "(" + SysEvent.GetSysEventParamPointerName(sysevent, sysevent.Position) + "^);\r\n";

                        string callcounter = sysevent.GetCallCounterVariable();
                        ret += "\t\t\t" + callcounter + " := " + callcounter + " + 1;\r\n";

                        ret += "\t\t\tRETURN;\r\n";
                        ret += "\t\tEND_IF\r\n\r\n";
                    }
                    // These trailing RETURNs mean that a matching component or event ends the
                    // callback even when no parameter id and version matched.
                    ret += "\t\tRETURN;\r\n";
                    ret += "\tEND_IF\r\n\r\n";
                }
                ret += "RETURN;\r\n";
                ret += "END_IF\r\n\r\n";
            }
            return ret;
        }

        public static string CreateSystemEventResetPropertyGetInterface(TaskConfigObject tco)
        {
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += AttrProperty;
            ret += AttrMonitoringByCall;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);
            ret += "METHOD __getReset: BOOL\r\n";
            ret += "VAR\r\n";
            ret += "\tReset: BOOL;\r\n";
            ret += "END_VAR\r\n";
            return ret;
        }

        /// <summary>
        /// The getter returns Reset. When __bReset is set, it runs FB_EXIT and then FB_INIT, which
        /// re-registers every event, and clears the flag so the re-init happens once per request.
        /// </summary>
        public static string CreateSystemEventResetPropertyGetBody(TaskConfigObject tco)
        {
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += SignatureFlagTopLevel;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);
            ret += "__getReset := Reset;\r\n";
            ret += "IF __bReset THEN\r\n";
            ret += "\tthis^.FB_EXIT(FALSE);\r\n";
            ret += "\tthis^.FB_INIT(FALSE, FALSE);\r\n";
            ret += "\t__bReset := FALSE;\r\n";
            ret += "END_IF\r\n";
            return ret;
        }

        /// <summary>
        /// Declares the one global instance of the handler FB, marked linkalways.
        /// </summary>
        public static string CreateSystemEventHandlerGVL(TaskConfigObject tco)
        {
            string ret = "\r\n";
            ret += AttrHide;
            ret += ImplicitOn;
            ret += AttrLinkAlways;
            ret += LanguageModelContents.GetMessageGuidPragma(tco.MetaObject.ObjectGuid);
            ret += "VAR_GLOBAL\r\n";
            ret += "\t__SystemEventHandlerInst: __SystemEventHandlerFB;\r\n";
            ret += "END_VAR\r\n";
            return ret;
        }

        #endregion

        #region Attributes

        public static string AttrHide
        {
            get
            {
                return "{attribute 'hide'}" + "\r\n";
            }
        }

        public static string ImplicitOn
        {
            get
            {
                return "{implicit on}" + "\r\n";
            }
        }

        public static string AttrLinkAlways
        {
            get
            {
                return "{attribute 'linkalways'}" + "\r\n";
            }
        }

        public static string AttrProperty
        {
            get
            {
                return "{attribute 'property'}" + "\r\n";
            }
        }

        public static string AttrGet
        {
            get
            {
                return "{attribute 'get'}" + "\r\n";
            }
        }

        public static string AttrMonitoringByCall
        {
            get
            {
                return "{attribute 'monitoring' := 'call'}" + "\r\n";
            }
        }

        public static string SignatureFlagTopLevel
        {
            get
            {
                // Emits the attribute named by CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG with the
                // fixed value 1073741824, written as a decimal literal.
                return "{attribute \'" + CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG + "\' := \'" + 1073741824L + "\'}\r\n";
            }
        }

        #endregion

        #region CmpEventMgr

        /// <summary>
        /// Produces, for example, "CmpEventMgr.EventOpen(E, C, R);" followed by CRLF; the event id
        /// comes before the component id.
        /// </summary>
        public static string SysEventOpenCall(TaskConfig.ISysEvent sysevent, string stResultVariable)
        {
            string statement = CMPEVENTMGR_NAMESPACE + ".";
            statement += "EventOpen";
            statement += "(" + sysevent.EventId;
            statement += ", " + sysevent.ComponentId;
            statement += ", " + stResultVariable;
            statement += ")" + c_szStatementSuffix;
            return statement;
        }

        /// <summary>
        /// The interface argument is inserted as given; FB_INIT passes "this^".
        /// </summary>
        public static string SysEventRegisterCallbackCall(string stHandleVar, string stInterface, string stResultVariable)
        {
            string statement = CMPEVENTMGR_NAMESPACE + ".";
            statement += "EventRegisterCallback";
            statement += "(" + stHandleVar;
            statement += ", " + stInterface;
            statement += ", " + stResultVariable;
            statement += ")" + c_szStatementSuffix;
            return statement;
        }

        /// <summary>
        /// Used by FB_EXIT before EventClose2, taking the same handle and interface variables that
        /// FB_INIT filled.
        /// </summary>
        public static string SysEventUnregisterCallbackCall(string stHandleVar, string stInterface)
        {
            string statement = CMPEVENTMGR_NAMESPACE + ".";
            statement += "EventUnregisterCallback";
            statement += "(" + stHandleVar;
            statement += ", " + stInterface;
            statement += ")" + c_szStatementSuffix;
            return statement;
        }

        public static string SysEventClose2Call(string stHandleVar)
        {
            string statement = CMPEVENTMGR_NAMESPACE + ".";
            statement += "EventClose2";
            statement += "(" + stHandleVar;
            statement += ")" + c_szStatementSuffix;
            return statement;
        }

        #endregion
    }
}
