/*
 * Hosts an IronPython engine that compiles Python code, from a file or a string, into wrapped
 * sources and runs them all in one shared main scope. Compile raises Compiling and Compiled around
 * compilation, adds a warning for old-style print statements, and returns a wrapper. Execute then
 * raises Executing, sets the search path, tracing and implicit imports through PrepareExecution,
 * runs the code and raises Executed. The engine's standard output and error, and all script
 * messages, go into the message storage. The clr module's AddReference functions are replaced, so
 * assemblies loaded through them, or reported by the domain manager, pass CheckAssemblyAccess
 * while ImportFilterActive is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using IronPython;
using IronPython.Compiler;
using IronPython.Hosting;
using IronPython.Modules;
using IronPython.Runtime;
using IronPython.Runtime.Exceptions;
using IronPython.Runtime.Operations;
using IronPython.Runtime.Types;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Hosting.Providers;
using Microsoft.Scripting.Runtime;
using Microsoft.Scripting.Utils;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using Severity = PELTELOR.ElreVia.Core.Messages.Severity;

namespace PELTELOR.ElreVia.ScriptEngine
{
	internal class ScriptExecutor : IScriptExecutor3
	{
		/// <summary>
		/// Platform path-list separator used to split PYTHONPATH in CalculateSearchPath, for
		/// example ';' on Windows.
		/// </summary>
		private static readonly char[] PATH_SEPERATORS = new char[] { System.IO.Path.PathSeparator };


		private const string PYTHONPATH = "PYTHONPATH";

		/// <summary>
		/// Splits formatted warning text into single messages; a "\r\n" pair yields an empty piece
		/// that RemoveEmptyEntries drops.
		/// </summary>
		private static readonly char[] LINE_SEPARATORS = new char[] { '\r', '\n', '\u0085', '\u2028' };

		/// <summary>
		/// Matches a line whose first words, after optional whitespace, are from __future__ import
		/// print_function; CheckPrintStatement stops scanning at such a line.
		/// </summary>
		private static Regex MATCH_IMPORT = new Regex(@"^\s*from\s+__future__\s+import\s+print_function", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Matches a Python 2 print statement: bare "print", or "print x", where the first
        /// character after print is neither '(' nor whitespace; "print(x)" and "print (x)" do not
        /// match because '(' is left before the end anchor.
        /// </summary>
        private static Regex MATCH_OLD_PRINT = new Regex(@"^\s*print\s*([^(\s].*)?$", RegexOptions.Multiline | RegexOptions.Compiled);

		/// <summary>
		/// Defaults when tracing is on by default: py3k and bytes warnings, all warning filters,
		/// and detailed CLR and exception output.
		/// </summary>
		private static readonly Dictionary<string, object> DEBUGGING_EXECUTION_OPTIONS =
			new Dictionary<string, object>
				{
					{"WarnPy3k", ScriptingRuntimeHelpers.True},
					{"BytesWarning", ScriptingRuntimeHelpers.True},
					{"IndentationInconsistencySeverity", Microsoft.Scripting.Severity.Warning},
					{"WarningFilters", new string[]{"all"}},
					{"LightweightScopes", ScriptingRuntimeHelpers.True},
					{"ExceptionDetail", ScriptingRuntimeHelpers.True},
					{"ShowClrExceptions", ScriptingRuntimeHelpers.True},
				};

		/// <summary>
		/// Defaults when tracing is off by default: the same warnings and indentation severity,
		/// without the filter and exception-detail entries.
		/// </summary>
		private static readonly Dictionary<string, object> NODEBUG_EXECUTION_OPTIONS =
			new Dictionary<string, object>
				{
					{"WarnPy3k", ScriptingRuntimeHelpers.True},
					{"BytesWarning", ScriptingRuntimeHelpers.True},
					{"IndentationInconsistencySeverity", Microsoft.Scripting.Severity.Warning},
                    {"LightweightScopes", ScriptingRuntimeHelpers.True},
				};


		/// <summary>
		/// Base search path, starting with SCRIPT_LIB_SEARCH_PATH; exposed through SearchPath and
		/// copied afresh on each run by CalculateSearchPath.
		/// </summary>
		private readonly IList<string> _searchPath = new List<string> ();

		private bool _respectPathEnvVar = true;

		private bool _implicitImport = true;

		private IMessageCategory _messageCategory = PELTELOR.ElreVia.ScriptEngine.ScriptMessageCategory.SINGLETON;

		/// <summary>
		/// Starts from the engine-wide default and is changed through TraceActive; PrepareExecution
		/// installs or clears the trace according to it.
		/// </summary>
		private bool _bTraceActive = ScriptEngine.s_bTracingEnabledByDefault;

		private bool _addScriptDirectoryToPath = true;

		/// <summary>
		/// Counter shared by all instances; CreateScriptSourceName increments it atomically to give
		/// each unnamed source a distinct name.
		/// </summary>
		private static long s_lScriptSourceId;

		private readonly Microsoft.Scripting.Hosting.ScriptEngine _engine;

		private readonly ScriptScope _mainScope;

		/// <summary>
		/// One trace delegate is pushed per Execute; TraceActive re-installs the top one when
		/// tracing is switched on during a run.
		/// </summary>
		private readonly Stack<TracebackDelegate> _tracebackDelegates = new Stack<TracebackDelegate>();

		/// <summary>
		/// The "scriptengine" module that holds objects from ProvideObjectForScript;
		/// PrepareExecution copies them into the main scope when ImplicitImport is set.
		/// </summary>
		private readonly ScriptScope _providedModule;

		private readonly ScriptScope _builtinModule;

		/// <summary>
		/// Imported lazily on the first traced run; reset to null when the import fails, so the
		/// next traced run tries again.
		/// </summary>
		private ScriptScope _warningModule;

		/// <summary>
		/// The merged options given to the engine; CheckPrintStatement reads WarnPy3k from here and
		/// PythonOptions exposes them.
		/// </summary>
		private readonly IDictionary<string, object> _engineOptions;
		/// <summary>
		/// Starts from the debugging or non-debugging defaults, chosen by
		/// ScriptEngine.s_bTracingEnabledByDefault, and lets caller entries replace equal keys. For
		/// example, {"WarnPy3k": false} with tracing off by default gives the four defaults with
		/// WarnPy3k false. A null or empty input returns the static default dictionary itself.
		/// </summary>
		private IDictionary<string, object> MergeOptions(IDictionary<string, object> options)
		{
			var defaultSettings = ScriptEngine.s_bTracingEnabledByDefault ? DEBUGGING_EXECUTION_OPTIONS : NODEBUG_EXECUTION_OPTIONS;
			if (options == null || options.Count == 0)
				return defaultSettings;
			// Copies the defaults, so the static dictionaries are never changed by caller options.
			var result = new Dictionary<string, object>(defaultSettings);
			foreach (var option in options)
			{
				result[option.Key] = option.Value;
			}
			return result;
		}

		internal ScriptExecutor (IDictionary<string, object> options)
		{
			_engineOptions = MergeOptions(options);
			// The options are merged before the engine exists, because they can only be passed at
			// creation.
			_engine = Python.CreateEngine(_engineOptions);
			_searchPath.Add (ScriptEngine.SCRIPT_LIB_SEARCH_PATH);
			SetVersionStrings ();
			_mainScope = _engine.CreateScope ();
			_providedModule = _engine.CreateModule ("scriptengine");
			_builtinModule = _engine.GetBuiltinModule();
			// Every assembly the runtime loads raises AssemblyLoaded, so assemblies reached by any
			// route also go through CheckAssemblyAccess.
			HostingHelpers.GetDomainManager (_engine.Runtime).AssemblyLoaded += new System.EventHandler<Microsoft.Scripting.AssemblyLoadedEventArgs>(this.ScriptExecutor_AssemblyLoaded);
			// Installs the checked AddReference variants before the filter is switched on and
			// before any script can run.
			PatchAddReferenceFunctions (_engine.GetClrModule());
			// Set only after engine setup, so the host assemblies added below are loaded through
			// AddAssemblyReference, which turns the filter off for each load.
			ImportFilterActive = true;
			// we simply overwrite stdout and stderr with our own
			{
				// Stderr text becomes Error messages and stdout text becomes Text messages in the
				// message storage.
				MessageStorageWriter standardError = new MessageStorageWriter (this, Severity.Error);
				_engine.Runtime.IO.SetErrorOutput (standardError.CreateStream (), standardError);
				MessageStorageWriter standardOut = new MessageStorageWriter (this, Severity.Text);
				_engine.Runtime.IO.SetOutput (standardOut.CreateStream (), standardOut);
			}
			AddAssemblyReference (typeof(PythonNT).Assembly);
			AddAssemblyReference (typeof(System.Xml.XmlDocument).Assembly);
			// CheckFileDates of SourceLineCache runs as the first Executing handler before every
			// execution.
			Executing += SourceLineCache.CheckFileDates;
		}

        public IScriptEngine Engine
        {
            get { return ScriptEngine.s_Singleton; }
        }

		/// <summary>
		/// Chooses between a path and source text. For example, "run.py" is executed as a file,
		/// while "print('a')" does not end in .py and is compiled as source.
		/// </summary>
		public void Execute(string stFileOrPath)
		{
			if (LooksLikeValidScriptFilePath(stFileOrPath))
				ExecuteFile(stFileOrPath);
			else
				ExecuteSource(stFileOrPath);
		}

		public void ExecuteFile(string stFilePath)
		{
			Execute (CompileFile (stFilePath, null));
		}

		public void ExecuteSource(string stScriptSource)
		{
            ExecuteSource(stScriptSource, null);
		}

        /// <summary>
        /// A blank module path is replaced by a generated name such as "__INTERNAL1__", so each
        /// unnamed source gets its own name.
        /// </summary>
        public void ExecuteSource(string stScriptSource, string stModulePath)
        {
            if (string.IsNullOrWhiteSpace(stModulePath))
                stModulePath = CreateScriptSourceName();
            Execute ( CompileSource (stScriptSource, stModulePath));
        }

        /// <summary>
        /// A string counts as a path only if it has no Environment.NewLine sequence, ends in .py in
        /// any case, and FileInfo accepts it. Whether the file exists is not checked here.
        /// </summary>
        private static bool LooksLikeValidScriptFilePath(string stFileOrPath)
        {
            if (stFileOrPath.Contains(Environment.NewLine))
                return false;
            if (!stFileOrPath.EndsWith(".py", StringComparison.InvariantCultureIgnoreCase))
                return false;
            try
            {
                new FileInfo(stFileOrPath);
                // IOException implies that it's not a valid file pathname but something else is wrong as well
                // NotSupportedException will be thrown if the pathname refers to a "volume"
                // OverflowException, SecurityException, IndexOutOfRangeException any exceptions thrown indicate other problems
            }
            catch (Exception)
            {
                // Any exception from FileInfo means the string is treated as source text rather
                // than a path.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the source in execution event args and runs it through the private Execute.
        /// </summary>
        public void Execute(IScriptSource source, EventHandler<ScriptNotificationEventArgs> handler = null)
		{
			Execute (new ScriptExecutionEventargImpl(source));
		}

		/// <summary>
		/// Raises Executing, runs the code and always raises Executed, with the result or exception
		/// stored in the event args. The source must have been created by this executor. Syntax
		/// errors are rethrown wrapped, and other exceptions are rethrown as they are. A
		/// SystemExitException ends the run without an exception and records the exit code and
		/// argument instead.
		/// </summary>
		private void Execute (ScriptExecutionEventargImpl eventArgs)
		{
			if (eventArgs == null)
				throw new System.ArgumentNullException ("eventargs");
			if (eventArgs.Source.Executor != this)
				throw new System.ArgumentException ("ScriptSource was not created by this ScriptExecutor instance!");
			// The compiled code is fetched before the try block, so a failure here raises neither
			// Executing nor Executed.
			CompiledCode compiled = eventArgs.Source.GetCompiled ();

			// save number of TracingDelegates pushed on the stack, we will later need to pop them
			// until there are as many in there as at the time so that we can remove all delegates that might be orphaned
			// if the script script uses gui methods
			int iDelegateCountBackup = _tracebackDelegates.Count;

			IProgressCallback progressCallback = null;
			try
			{
				OnExecuting (eventArgs);
				// The progress operation is not abortable and is finished in the finally block,
				// even when the script throws.
				progressCallback = SystemInstances.Engine.StartLengthyOperation ();
				progressCallback.Abortable = false;
				progressCallback.NextTask (string.Format (Resources.ExecutingScript, eventArgs.Source.Path), -1, string.Empty);
				// Must run after the Executing handlers and before execution, so the search path,
				// trace delegate and implicit imports apply to this run.
				PrepareExecution (progressCallback, eventArgs.Source.GetSource ());
				// Runs in the shared main scope, so variables set by earlier executions stay
				// visible.
				var result = compiled.Execute (_mainScope);
				eventArgs.ReturnValueMember = result;
			}
			catch(Microsoft.Scripting.SyntaxErrorException e)
			{
				//SyntaxErrorException for the user
				var syntaxError = new SyntaxErrorException (e.Message, e, e.Line, e.Column);
				// The formatted traceback and stack frames come from the original error but are
				// stored on the wrapper that callers receive.
				AddExceptionInformation (e, syntaxError);
				eventArgs.ExceptionMember = syntaxError;
				throw syntaxError;
			}
			catch(SystemExitException exit)
			{
				// sys.exit from a script ends the run normally; the exit code is read from the
				// exception and the run is not rethrown.
				AddExceptionInformation (exit, exit);
				eventArgs.ExceptionMember = exit;
				eventArgs.ExitCodeMember = exit.GetExitCode(out eventArgs.ExitArgMember);
			}
			catch(System.Exception e)
			{
				//Any exception
				AddExceptionInformation (e, e);
				eventArgs.ExceptionMember = e;
				throw;
			}
			finally
			{
				// restore TracebackDelegate stack to value at invocation of this method
				if (iDelegateCountBackup < _tracebackDelegates.Count)
					_tracebackDelegates.Pop();

				if (progressCallback != null)
				{
					// Reports completion before Executed, so the handlers see a finished progress
					// operation.
					progressCallback.TaskProgress (Resources.ScriptFinished);
					progressCallback.Finish ();
				}

				OnExecuted (eventArgs);
			}			
		}

		/// <summary>
		/// Formats the script exception with the engine's ExceptionOperations and stores the text
		/// and stack frames in the Data of the destination. For most errors the two arguments are
		/// the same object.
		/// </summary>
		private void AddExceptionInformation (System.Exception scriptException, System.Exception destination)
		{
			ExceptionOperations operations = _engine.GetService<ExceptionOperations> ();
		    string stFormat = operations.FormatException( scriptException );
			destination.Data["PELTELOR.ElreVia.ScriptEngine.Formatted"] = stFormat;
			destination.Data["PELTELOR.ElreVia.ScriptEngine.StackFrames"] = operations.GetStackFrames (scriptException);
		}

		private void PrepareExecution (IProgressCallback progressCallback, ScriptSource source)
		{
			// The warnings hook is installed only while tracing is on.
			if (_bTraceActive && _warningModule == null)
			{
				try
				{
					_warningModule = _engine.ImportModule ("warnings");
					// Replaces warnings.showwarning, so Python warnings reach ShowWarning and
					// become warning messages.
					_warningModule.SetVariable ("showwarning", new ShowWarning (ShowWarning));
				}
				catch (Exception e)
				{
					AddScriptMessage (Severity.Warning, string.Format ("Error loading warnings module: {0}", e));
					_warningModule = null;
				}
			}
			// Recomputed on each run, because the script directory and PYTHONPATH can differ
			// between runs.
			_engine.SetSearchPaths (CalculateSearchPath (source));
			TracebackDelegate tracebackDelegate = CreateTracebackDelegate (source, progressCallback);
			// Pushed even when tracing is off, so TraceActive can turn tracing on mid-run by
			// peeking at this delegate.
			_tracebackDelegates.Push (tracebackDelegate);
			if (_bTraceActive)
				_engine.SetTrace (tracebackDelegate);
			else
				_engine.SetTrace (null);

			// Copies provided objects into the main scope. Names starting with '_' are skipped,
			// and names already in the main scope keep their value; for example, a script that
			// assigned x keeps its own x after ProvideObjectForScript("x", ...).
			if (ImplicitImport)
			{
                foreach (KeyValuePair<string, object> keyAndValue in _providedModule.GetItems ())
                {
					// underscore prefix means: don't import!
					if (!keyAndValue.Key.StartsWith("_") && !_mainScope.ContainsVariable(keyAndValue.Key))
                        _mainScope.SetVariable(keyAndValue.Key, keyAndValue.Value);
                }
            }
		}

		/// <summary>
		/// Builds a trace function tied to this source and progress callback. It returns itself to
		/// keep tracing the frame and returns null once tracing has been switched off. Handler
		/// exceptions become warning messages, so they do not stop the script.
		/// </summary>
		private TracebackDelegate CreateTracebackDelegate (ScriptSource source, IProgressCallback progressCallback)
		{
			// Declared first so the anonymous method can return a reference to itself.
			TracebackDelegate tracebackDelegate = null;
			tracebackDelegate = delegate (TraceBackFrame stackFrame, string stEvent, object payload)
			{
				if (_bTraceActive)
				{
					try
					{
						ScriptTraceHandler.HandleTraceback (stackFrame, stEvent, payload, source, progressCallback, this);
					}
					catch (Exception e)
					{
						AddScriptMessage (Severity.Warning, string.Format ("Exception in trace handler: {0}, {1}", e, e.StackTrace));
					}
					return tracebackDelegate;
				}
				return null;
			};
			return tracebackDelegate;
		}

		/// <summary>
		/// Order is the configured paths, then the script directory, then the PYTHONPATH entries.
		/// For example, ["lib"], a source "C:\s\a.py" and PYTHONPATH "D:\p;;E:\q" on Windows give
		/// ["lib", "C:\s", "D:\p", "E:\q"], with the empty entry dropped.
		/// </summary>
		private List<string> CalculateSearchPath (ScriptSource source)
		{
			var pathLst = new List<string> (_searchPath);
			if (AddScriptDirectoryToPath)
			{
				if (!string.IsNullOrEmpty (source.Path))
				{
					// A path that GetFullPath or GetDirectoryName rejects just leaves out the
					// script directory.
					try
					{
						string filename = System.IO.Path.GetFullPath (source.Path);
						string scriptdir = System.IO.Path.GetDirectoryName (filename);
						pathLst.Add (scriptdir);
					}
					catch (System.SystemException) { }
				}
			}
			if (RespectPathEnvironmentVariable)
			{	
				string envpath = null;
				
				if (!string.IsNullOrEmpty (envpath = Environment.GetEnvironmentVariable (PYTHONPATH)))
					pathLst.AddRange (envpath.Split (PATH_SEPERATORS, StringSplitOptions.RemoveEmptyEntries));
			}
			return pathLst;
		}

		/// <summary>
		/// The handler is copied to a local before the null check, so an unsubscribe between the
		/// check and the call cannot cause a null call; the other On methods follow the same
		/// pattern.
		/// </summary>
		private void OnExecuting (ScriptExecutionEventArgs e)
		{
			EventHandler<ScriptExecutionEventArgs> handler = this.Executing;
			if (handler != null)
				handler (this, e);
		}

		private void OnExecuted (ScriptExecutionEventArgs e)
		{
			EventHandler<ScriptExecutionEventArgs> handler = this.Executed;
			if (handler != null)
				handler (this, e);
		}

		private void OnCompiling (ScriptCompilationEventArgs e)
		{
			EventHandler<ScriptCompilationEventArgs> handler = this.Compiling;
			if (handler != null)
				handler (this, e);
		}

		private void OnCompiled (ScriptCompilationEventArgs e)
		{
			EventHandler<ScriptCompilationEventArgs> handler = this.Compiled;
			if (handler != null)
				handler (this, e);
		}

		public void LoadDrivers()
		{
			// Loads every registered driver.
			LoadDrivers(delegate { return true; });
		}

		/// <summary>
		/// Calls OnDriverLoad with this executor for each driver from ScriptEngine.ScriptDrivers
		/// that the filter accepts, in enumeration order.
		/// </summary>
		public void LoadDrivers(DriverFilter accepted)
		{
			foreach (IScriptDriver driver in ScriptEngine.ScriptDrivers)
			{
 				if(accepted(driver))
					driver.OnDriverLoad (this);
			}
		}

		/// <summary>
		/// When true, CheckAssemblyAccess rejects assemblies under the common or plug-ins folder;
		/// AddAssemblyReference clears it only for the duration of one load.
		/// </summary>
		public bool ImportFilterActive { get; set; }

		/// <summary>
		/// Replacement for clr.AddReference. Null gives a Python TypeError and an empty list gives
		/// a ValueError. Each item must be an Assembly or a non-empty name, which is tried by full
		/// name and then by partial name. Items are checked and loaded one at a time, so a rejected
		/// item stops the loop after earlier ones have loaded.
		/// </summary>
		public void AddReference(CodeContext/*!*/ context, params object[] references)
		{
			if (references == null)
			{
				throw PythonOps.TypeError("Expected string or Assembly, got NoneType");
			}

			if (references.Length == 0)
			{
				throw PythonOps.ValueError("Expected at least one name, got none");
			}

			ContractUtils.RequiresNotNull(context, "context");
			foreach (object r in references)
			{
				Assembly asmReference = r as Assembly;

				if (asmReference == null)
				{
					string strReference = r as string;
					if (String.IsNullOrEmpty(strReference))
						throw PythonOps.TypeError("You must pass Assembly objects or strings containing valid assembly names!");

					try
					{
						asmReference = ClrModule.LoadAssemblyByName(context, strReference);
					}
					catch (Exception first)
					{
						try
						{
							asmReference = ClrModule.LoadAssemblyByPartialName(strReference);
						}
						catch (Exception)
						{
							// When both lookups fail, the error carries the full-name failure as
							// its inner exception.
							throw new IOException(String.Format("Could not load assembly {0}", strReference), first);
						}
					}

					// A null result from a loader is also reported as a failed load.
					if (asmReference == null)
					{
						throw new IOException(String.Format("Could not load assembly {0}", strReference));
					}
				}

				CheckAssemblyAccess(asmReference);
				context.LanguageContext.DomainManager.LoadAssembly(asmReference);
			}
		}

		/// <summary>
		/// Same argument rules as AddReference, but each entry is loaded from a file, with no
		/// fallback, before the access check.
		/// </summary>
		public void AddReferenceToFile(CodeContext/*!*/ context, params string[] files)
		{
			if (files == null)
			{
				throw PythonOps.TypeError("Expected string, got NoneType");
			}

			if (files.Length == 0)
			{
				throw PythonOps.ValueError("Expected at least one name, got none");
			}

			ContractUtils.RequiresNotNull(context, "context");
			foreach (string strRef in files)
			{
				Assembly asmRef = ClrModule.LoadAssemblyFromFile(context, strRef);
				CheckAssemblyAccess(asmRef);
				context.LanguageContext.DomainManager.LoadAssembly(asmRef);
			}
		}

		/// <summary>
		/// Loads each name by full assembly name only; the access check runs before the domain
		/// manager sees the assembly.
		/// </summary>
		public void AddReferenceByName(CodeContext/*!*/ context, params string[] names)
		{
			if (names == null)
			{
				throw PythonOps.TypeError("Expected string, got NoneType");
			}

			if (names.Length == 0)
			{
				throw PythonOps.ValueError("Expected at least one name, got none");
			}

			ContractUtils.RequiresNotNull(context, "context");
			foreach (string strRef in names)
			{
				Assembly asmRef = ClrModule.LoadAssemblyByName(context, strRef);
				CheckAssemblyAccess(asmRef);
				context.LanguageContext.DomainManager.LoadAssembly(asmRef);
			}
		}

		/// <summary>
		/// Loads each name by partial name only, then applies the same check and registration.
		/// </summary>
		public void AddReferenceByPartialName(CodeContext/*!*/ context, params string[] names)
		{
			if (names == null)
			{
				throw PythonOps.TypeError("Expected string, got NoneType");
			}

			if (names.Length == 0)
			{
				throw PythonOps.ValueError("Expected at least one name, got none");
			}

			ContractUtils.RequiresNotNull(context, "context");
			foreach (string strRef in names)
			{
				Assembly asmRef = ClrModule.LoadAssemblyByPartialName(strRef);
				CheckAssemblyAccess(asmRef);
				context.LanguageContext.DomainManager.LoadAssembly(asmRef);
			}
		}

		/// <summary>
		/// Replaces the four clr module entries with delegates bound to this instance, so script
		/// calls to them go through CheckAssemblyAccess.
		/// </summary>
		private void PatchAddReferenceFunctions (ScriptScope module)
		{
			module.SetVariable ("AddReference", new AddReferenceDelegate (AddReference));
			module.SetVariable ("AddReferenceToFile", new AddReferenceToFileDelegate (AddReferenceToFile));
			module.SetVariable ("AddReferenceByName", new AddReferenceByNameDelegate (AddReferenceByName));
			module.SetVariable ("AddReferenceByPartialName", new AddReferenceByPartialNameDelegate (AddReferenceByPartialName));
		}

		/// <summary>
		/// Called for every assembly the runtime loads; the check throws when the filter rejects
		/// the assembly.
		/// </summary>
		private void ScriptExecutor_AssemblyLoaded (object sender, AssemblyLoadedEventArgs e)
		{
			Assembly asmCurrent = e.Assembly;
			CheckAssemblyAccess(asmCurrent);
		}

		/// <summary>
		/// Compares lower-cased full paths by prefix. For example, with a common folder
		/// "C:\App\Common", an assembly at "c:\app\common\x.dll" raises a Python ImportError naming
		/// its location. Nothing is checked while the filter is off.
		/// </summary>
		private void CheckAssemblyAccess (Assembly assembly)
		{
			if (!ImportFilterActive)
				return;
			string assemblyPath = Path.GetFullPath (assembly.Location).ToLowerInvariant ();
			//our root folder
			string rootFolder = Path.GetFullPath (ComponentManager.Singleton.CommonFolder).ToLowerInvariant ();
			//and client application folder
			string clientFolder = Path.GetFullPath (ComponentManager.Singleton.PlugInsFolder).ToLowerInvariant ();
			if (StringOps.startswith (assemblyPath, rootFolder) || StringOps.startswith (assemblyPath, clientFolder))
				throw PythonOps.ImportError (Resources.AccessToModuleX0NotPermitted, assembly.Location);
		}

		/// <summary>
		/// Turns the filter off for this single load and restores the previous state in finally,
		/// even when loading throws.
		/// </summary>
		public void AddAssemblyReference (Assembly assembly)
		{
			bool importFilterState = ImportFilterActive;
			try
			{
				ImportFilterActive = false;
				_engine.Runtime.LoadAssembly (assembly);
			}
			finally
			{
				ImportFilterActive = importFilterState;
			}
		}

		/// <summary>
		/// During a run, the stack is non-empty, so switching installs the top delegate or clears
		/// the trace at once. Otherwise only the flag changes, and the next PrepareExecution
		/// applies it.
		/// </summary>
		public bool TraceActive
		{
			get { return _bTraceActive; }
			set
			{
				if (_bTraceActive != value && _tracebackDelegates.Count > 0)
					_engine.SetTrace (value ? _tracebackDelegates.Peek () : null);
				_bTraceActive = value;
			}
		}

		public bool AddScriptDirectoryToPath
		{
			get { return _addScriptDirectoryToPath; }
			set { _addScriptDirectoryToPath = value; }
		}

		/// <summary>
		/// Returns the live list; changes take effect at the next Execute.
		/// </summary>
		public IList<string> SearchPath
		{
			get { return _searchPath; }
		}

		/// <summary>
		/// The object is visible to scripts at the next run through implicit import, unless its
		/// name starts with '_' or already exists in the main scope.
		/// </summary>
		public void ProvideObjectForScript(string name, object value)
		{
			_providedModule.SetVariable (name, value);
		}

		/// <summary>
		/// Delegate types used to install the checked AddReference variants into the clr module.
		/// </summary>
		public delegate void AddReferenceByNameDelegate (CodeContext context, params string[] references);

		public delegate void AddReferenceByPartialNameDelegate (CodeContext context, params string[] references);

		public delegate void AddReferenceDelegate (CodeContext context, params object[] references);

		public delegate void AddReferenceToFileDelegate (CodeContext context, params string[] references);

        public event EventHandler<ScriptCompilationEventArgs> Compiling;

        public event EventHandler<ScriptCompilationEventArgs> Compiled;

        /// <summary>
        /// Exposes the merged engine options, including the defaults.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> PythonOptions
        {
            get { return _engineOptions; }
        }

        public event EventHandler<ScriptExecutionEventArgs> Executing;

        public event EventHandler<ScriptExecutionEventArgs> Executed;

	    /// <summary>
	    /// Calls sys.exit, which raises SystemExitException; inside Execute this is caught and
	    /// recorded as the exit code.
	    /// </summary>
	    public void Exit()
	    {
	        SysModule.exit();
	    }

		public void Exit(object exitArgs)
		{
			SysModule.exit(exitArgs);
		}

		public IMessageCategory ScriptMessageCategory
		{
			get { return _messageCategory; }
			set {
				// Null restores the default script message category.
				_messageCategory = value ?? PELTELOR.ElreVia.ScriptEngine.ScriptMessageCategory.SINGLETON;
			}
		}

		/// <summary>
		/// Each public overload builds its message, stores it through the private overload and
		/// returns it.
		/// </summary>
		public IMessage AddScriptMessage(Severity sev, string stText)
		{
			IMessage result = new ScriptMessage(sev, stText);
		    AddScriptMessage(result);
		    return result;
		}

		public IMessage AddScriptMessage(Severity sev, string stText, Color messageColor)
		{
			IMessage result = new ScriptColorMessage (sev, stText, messageColor);
            AddScriptMessage(result);
		    return result;
		}

	    public IMessage AddScriptMessage(Severity sev, string stText, int iProject, Guid obj, long lPosition, short sLength)
	    {
	        IMessage result = new ScriptMessage(sev, stText, iProject, obj, lPosition, sLength);
            AddScriptMessage(result);
	        return result;
	    }

	    /// <summary>
	    /// Stores the message under the current category. While tracing with an engine frame
	    /// present, it pumps Windows Forms messages so the UI can update during a long script.
	    /// </summary>
	    private void AddScriptMessage(IMessage result)
	    {
		    SystemInstances.MessageStorage.AddMessage (ScriptMessageCategory, result);
	        if (_bTraceActive && SystemInstances.Engine.Frame != null)
	            System.Windows.Forms.Application.DoEvents();
	    }

		/// <summary>
		/// Gives the engine the library path, the executable file name and a version string. For
		/// example, an executable App.exe with profile P gives "App.exe P, &lt;assembly name&gt;
		/// &lt;assembly version&gt;".
		/// </summary>
		private void SetVersionStrings ()
		{
			string stAppName = Path.GetFileName (System.Windows.Forms.Application.ExecutablePath);
			_engine.SetHostVariables (ScriptEngine.SCRIPT_LIB_SEARCH_PATH,
									  stAppName,
										String.Format ("{0} {1}, {2} {3}", stAppName, ComponentManager.Singleton.ActiveProfileName,
												   typeof(ScriptExecutor).Assembly.GetName ().Name, typeof(ScriptExecutor).Assembly.GetName ().Version));
		}



		private string CreateScriptSourceName ()
		{
			// Interlocked increment keeps names distinct across instances and threads; the first
			// call gives "__INTERNAL1__".
			long sourceId = System.Threading.Interlocked.Increment (ref s_lScriptSourceId);
			return string.Format (System.Globalization.CultureInfo.InvariantCulture, "__INTERNAL{0}__", sourceId);
		}

        private void ShowWarning (CodeContext context, object message, PythonType category, string filename, int lineno, [DefaultParameterValue(null)] object file, [DefaultParameterValue (null)] string line)
        {
            try
            {
				// we still pass PythonType, PythonType doesn't derive from Exception
				string msg;
                Func<object, PythonType, string, int, string, string> format;
                try
                {
                    format = _warningModule.GetVariable<Func<object, PythonType, string, int, string, string>>("formatwarning");
                    msg = format(message, category, filename, lineno, line);
                }
                catch (Exception)
                {
                    msg = string.Format("{0}:{1}: {2}: {3}\n", filename, lineno, PythonType.Get__name__(category), message);
                }
                
                string[] lines = msg.Split(LINE_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                foreach (string textline in lines)
                {
                    if (!string.IsNullOrWhiteSpace(textline))
                        AddScriptMessage(Severity.Warning, textline);
                }
            }
            catch (System.Exception)
            {
                // Any failure while formatting or splitting falls back to the bare message text; a
                // null message is dropped.
                if (message != null)
                    AddScriptMessage(Severity.Warning, string.Format("{0}", message));
            }
        }

        /// <summary>
        /// Each access returns a new wrapper around the same main scope.
        /// </summary>
        public IScriptScope ScriptScope
        {
            get
            {
                return new ScriptScopeWrapper (_mainScope);
            }
        }

        /// <summary>
        /// Compiles the source as __main__, with options taken from the main scope, into a listener
        /// that collects errors. The print check runs after compilation and reports into the same
        /// listener. Any error raises the most severe exception. Compiled is always raised, with
        /// the exception set on failure.
        /// </summary>
        private IScriptSource Compile(ScriptSource scriptSource, object origin, EventHandler<ScriptNotificationEventArgs> handler)
        {
            var listener = new ErrorListenerImpl (handler, this);
            var eventArgs = new ScriptCompilationEventArgImpl(origin, scriptSource.Path, listener);
            try
            {
                OnCompiling (eventArgs);
                var compilerOptions = (PythonCompilerOptions) _engine.GetCompilerOptions (_mainScope);
                compilerOptions.ModuleName = "__main__";
                var compiled = scriptSource.Compile(compilerOptions, listener);
                CheckPrintStatement(scriptSource, listener);
                if (listener.HadErrors)
                    throw listener.MostSevereException;
                eventArgs.SourceMember = new ScriptSourceWrapper(scriptSource, compiled, this, listener);
                return eventArgs.Source;
            }
            catch (Exception e)
            {
                eventArgs.ExceptionMember = e;
                throw;
            }
            finally
            {
                OnCompiled (eventArgs);
            }
        }

        private void CheckPrintStatement(ScriptSource scriptSource, ErrorListenerImpl listener)
        {
            object value;
            // Runs only when WarnPy3k is set and is true or converts to true; for example, the
            // string "True" converts and enables the check.
            if (!_engineOptions.TryGetValue ("WarnPy3k", out value) || value == null || value.Equals(false))
                return;
            if (!value.Equals(true))
            {
                var convertedValue = Convert.ChangeType(value, typeof(bool), System.Threading.Thread.CurrentThread.CurrentCulture);
                if (!true.Equals(convertedValue))
                    return;
            }
            IList<string> source = SourceLineCache.GetSource(scriptSource);
            int index = 0;
            // Stops at the first future import or at the first old print, so at most one warning
            // is reported.
            for (int lineNo = 0; lineNo < source.Count; lineNo++)
            {
                string line = source[lineNo];
                if (MATCH_IMPORT.IsMatch(line))
                    // we found an import of print_function before the first print statement; return silently
                    return;
                if (MATCH_OLD_PRINT.IsMatch(line))
                {
                    // old fashioned print statement
                    int printIndex = line.IndexOf('p');
                    listener.OnScriptEvent(scriptSource, Resources.OldPrintStatementWarning, new SourceSpan(new SourceLocation(index, lineNo + 1, printIndex + 1), new SourceLocation(index, lineNo + 1, line.Length)), 0, Severity.Warning);
                    break;
                }
                // Adds one character for the line break when advancing the offset.
                index += line.Length + 1;
            }
        }

		public IScriptSource CompileSource(string stSource, string stModulePath, EventHandler<ScriptNotificationEventArgs> handler = null)
        {
            // AutoDetect lets the engine choose the source kind; the source text itself is passed
            // as the compilation origin.
            ScriptSource scriptSource = _engine.CreateScriptSourceFromString(stSource, stModulePath, Microsoft.Scripting.SourceCodeKind.AutoDetect);
            return Compile(scriptSource, stSource, handler);
        }

        public IScriptSource CompileFile(string stFilePath, EventHandler<ScriptNotificationEventArgs> handler = null)
		{
            // The file path is passed as the compilation origin.
            ScriptSource scriptSource = _engine.CreateScriptSourceFromFile(stFilePath);
            return Compile(scriptSource, stFilePath, handler);
		}

		/// <summary>
		/// When true, CalculateSearchPath appends the PYTHONPATH entries after the other paths.
		/// </summary>
		public bool RespectPathEnvironmentVariable
		{
			get { return _respectPathEnvVar; }
			set { _respectPathEnvVar = value; }
		}

		/// <summary>
		/// When true, PrepareExecution copies provided objects into the main scope before each run.
		/// </summary>
		public bool ImplicitImport
		{
			get { return _implicitImport; }
			set { _implicitImport = value; }
		}

		public IList<object> ScriptArguments
		{
            // Read from the engine's sys module on each access.
            get { return _engine.GetSysModule().GetVariable<IList<object>>("argv"); }
		}
	}
}
