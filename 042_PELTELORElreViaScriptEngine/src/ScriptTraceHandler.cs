/*
  * @brief This file contains the handler of the trace of a running script.
  */

using System;
using System.Collections.Generic;
using IronPython.Runtime;
using IronPython.Runtime.Exceptions;
using IronPython.Runtime.Types;
using Microsoft.Scripting.Hosting;
using PELTELOR.ElreVia.Core;
using Severity = PELTELOR.ElreVia.Core.Messages.Severity;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// Replaces warnings.showwarning of the scripts (see ScriptExecutor.ShowWarning).
    /// </summary>
    internal delegate void ShowWarning(CodeContext context, object message, PythonType category, string filename, int lineno, object file, string line);

    /// <summary>
    /// With tracing on, each line that a script runs is shown as progress and added as a script
    /// message ("file(line): code").
    /// </summary>
    internal static class ScriptTraceHandler
    {
        internal static void HandleTraceback(
            TraceBackFrame stackFrame,
            string stEvent,
            object payload,
            ScriptSource source,
            IProgressCallback progressCallback,
            ScriptExecutor executor)
        {
            if (stEvent != "line" || stackFrame == null)
                return;

            int iLine = Convert.ToInt32(stackFrame.f_lineno);
            string stFile = stackFrame.f_code.co_filename;
            string stCode = "";
            if (source != null && String.Equals(stFile, source.Path, StringComparison.OrdinalIgnoreCase))
            {
                IList<string> lines = SourceLineCache.GetSource(source);
                if (iLine > 0 && iLine <= lines.Count)
                    stCode = lines[iLine - 1].Trim();
            }

            string stMessage = String.Format(Resources.TraceLine, stFile, iLine, stCode);
            if (progressCallback != null)
                progressCallback.TaskProgress(stMessage);
            executor.AddScriptMessage(Severity.Info, stMessage);
        }
    }
}
