using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.TraceObject
{
    /// <summary>
    /// The places of the generated trace code that messages point to. A variable's places are its
    /// index times 100 plus the offset, so the offsets stay below 100 (GetPositionText splits them so).
    /// The trace editor (part 143) reports its messages at the same places under its own names.
    /// </summary>
    public enum InputPosition
    {
        VARIABLE_DECLARATION_BASE = 0,
        BODY_BASE = 0,
        BODY_CONDITION = 1,
        TRACE_VARIBALE_NAME = 2,
        VARIABLE_DECLARATION = 2,
        TRACEFB_DECLARATION = 2,
        TRACEFB_VARIABLE = 2,
        TRACEFB_VALUES = 3,
        TRACEFB_INIT = 4,
        TRACESTATE = 4,
        TRACESTATE_CYCLE_GAP = 4,
        BUFFER_SIZE = 5,
        TRACEFB_BUFFER_SIZE = 5,
        TRACEFB_VARIABLE_SIZE = 5,
        TRACEFB_VALUES_AFTER_TRIGGER = 6,
        TRACESTATE_POST_TRIGGER = 6,
        TRACEFB_TIMESTAMPS = 7,
        TRACEFB_TRIGGER = 8,
        TRACESTATE_TRIGGER = 8,
        TRACEFB_CYCLES_TO_LEAVE = 9,
        POS_COND = BODY_CONDITION,
        Config = TRACE_VARIBALE_NAME,
        POS_PARAM = TRACE_VARIBALE_NAME,
        POS_TASK = TRACESTATE,
        RecordBufferSize = BUFFER_SIZE,
        POS_TRIGVAR = TRACEFB_TRIGGER
    }

    /// <summary>What the compiler knows of a traced expression: its type and variable.</summary>
    internal class IECExprInfo : IIECExprInfo
    {
        public IType Type { get; set; }

        public IVariable Var { get; set; }

        public bool IsBitAccess { get; set; }

        public bool IsProperty { get; set; }

        /// <summary>The monitoring name of a property; empty where the expression is none.</summary>
        public string PropertyMonitor { get; set; }
    }

    /// <summary>The trace object's helpers: compiler version, expressions and their pointer dereferences.</summary>
    internal static class TOU
    {
        public static ICompilerVersionManager CompilerVersionManager
        {
            get { return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName); }
        }

        public static Version CompilerVersionToUse
        {
            get { return CompilerVersionManager.CompilerVersionToUse(); }
        }

        /// <summary>The type of the expression in the application's last code generation; null where the
        /// application has no such variable.</summary>
        public static IECExprInfo GetIECExprInfo(string stExpression, Guid gdApp)
        {
            if (string.IsNullOrEmpty(stExpression))
                return null;
            IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(gdApp, stExpression.Trim());
            if (varRef == null || varRef.WatchExpression == null || varRef.WatchExpression.Type == null)
                return null;
            IECExprInfo info = new IECExprInfo();
            info.Type = varRef.WatchExpression.Type;
            info.Var = FindVariable(SystemInstances.LanguageModelMgr.GetCompileContext(gdApp), stExpression.Trim());
            info.PropertyMonitor = string.Empty;
            return info;
        }

        /// <summary>The declared variable that the expression ("POU.var", "GVL.fb.var") names: each
        /// component in the signature of the one before.</summary>
        private static IVariable FindVariable(ICompileContext compileContext, string stExpression)
        {
            string[] components = stExpression.Split('.');
            ISignature signature = compileContext == null ? null : compileContext.GetSignature(components[0]);
            IVariable variable = null;
            for (int i = 1; i < components.Length && signature != null; i++)
            {
                variable = signature.All.FirstOrDefault(v => string.Equals(v.Name, components[i], StringComparison.OrdinalIgnoreCase));
                IUserdefType type = variable == null ? null : variable.Type as IUserdefType;
                signature = i + 1 < components.Length && type != null ? compileContext.GetSignatureById(type.SignatureId) : null;
                if (i + 1 < components.Length && signature == null)
                    variable = null;
            }
            return variable;
        }

        /// <summary>True where the expression is a dereferenced pointer ("p^"); the pointer is given out.</summary>
        public static bool IsPointerDeref(string stExp, out string stPointerExp)
        {
            string st = (stExp ?? string.Empty).Trim();
            if (st.EndsWith("^") && st.IndexOf('^') == st.Length - 1)
            {
                stPointerExp = st.Substring(0, st.Length - 1);
                return true;
            }
            stPointerExp = null;
            return false;
        }

        public static bool ContainsPointerDeref(string stExp)
        {
            return stExp != null && stExp.IndexOf('^') >= 0;
        }

        /// <summary>Each pointer that the expression dereferences, outermost first ("a^.b^": "a", "a^.b").</summary>
        public static IEnumerable<string> GetPointerDerefs(string stExp)
        {
            List<string> list = new List<string>();
            string st = (stExp ?? string.Empty).Trim();
            for (int i = st.IndexOf('^'); i >= 0; i = st.IndexOf('^', i + 1))
                list.Add(st.Substring(0, i));
            return list;
        }

        /// <summary>
        /// The conditions under which a sample is recorded: from compiler version 3.5.1.0 (and 3.4.4.50 up to
        /// 3.5) first that each pointer of the record condition is set, then the condition itself.
        /// </summary>
        public static List<string> GetRecordGuards(string stCondition, ITraceVariableList vars, Version version)
        {
            List<string> guards = new List<string>();
            string st = (stCondition ?? string.Empty).Trim();
            if (st == string.Empty)
                return guards;
            if (version >= new Version(3, 5, 1, 0) || (version >= new Version(3, 4, 4, 50) && version < new Version(3, 5, 0, 0)))
            {
                foreach (string stPointer in GetPointerDerefs(st))
                    guards.Add("(" + stPointer + " <> 0)");
            }
            guards.Add("(" + st + ")");
            return guards;
        }

        /// <summary>The conditions joined with AND; TRUE where there are none.</summary>
        public static string Conjunction(List<string> conditions)
        {
            if (conditions.Count == 0)
                return "TRUE";
            return string.Join(" AND ", conditions.ToArray());
        }
    }
}
