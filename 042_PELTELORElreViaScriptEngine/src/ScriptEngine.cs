/*
  * @brief This file contains the whole engine.
  */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.OnlineHelp;

using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Controls.Common;

using Microsoft.Scripting;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using Microsoft.Scripting.Runtime;

namespace PELTELOR.ElreVia.ScriptEngine
{
	/// <summary>
	/// Class <c>ScriptEngine</c>
	/// 
	/// Core script interpreter class used to create script runtimes based on IronPython and provide
	/// function to compile and execute script. 
	/// Public class which is exported to the outer world
	/// </summary>
	[TypeGuid("{372346D1-0A33-4cba-9C90-8C9733BD2DE0}")]
	[SystemInterface("PELTELOR.ElreVia.ScriptEngine.IScriptEngine")]
	public sealed class ScriptEngine : IScriptEngine2
	{
        /// <summary>
        /// Folders which are added to import path for scripts (relative to root directory)
        /// </summary>
        private static readonly string SCRIPT_LIB_FOLDER = System.IO.Path.Combine(
            "ScriptLib",
            "3.5.0.0");

        /// <summary>
        /// The folders which are added to import path for scripts
        /// </summary>
        internal static readonly string SCRIPT_LIB_SEARCH_PATH = System.IO.Path.GetFullPath(
            System.IO.Path.Combine(ComponentManager.Singleton.RootFolder, SCRIPT_LIB_FOLDER));

        /// <summary>
        /// Script driver modules interface
        /// </summary>
        private static readonly IList<IScriptDriver> SCRIPT_DRIVERS =
            new List<IScriptDriver>();

        /// <summary>
        /// Object extenders interface
        /// </summary>
        private static readonly IList<IObjectExtender> OBJECT_EXTENDERS =
            new List<IObjectExtender>();

        /// <summary>
        /// Encoding markers by script editors
        /// </summary>
        private static readonly Regex ENCODING_MATCHER =
           new Regex("coding[:=]\\s*([-\\w.]+)");

        /// <summary>
        /// The instance created by the component manager
        /// </summary>
        internal static ScriptEngine s_Singleton;

        /// <summary>
        /// This constructor is part of the component private API.
        /// Do NOT use from your code.
        /// </summary>
        public ScriptEngine()
        {
            // Initialization needs the IEngine system instance, which may not exist yet while the
            // component manager constructs this object. So the constructor only records itself and
            // waits for AllSystemInstancesCreated.
            s_Singleton = this;
            ComponentManager.Singleton.AllSystemInstancesCreated +=
                OnAllSystemInstancesCreated;
        }

        #region IScriptEngine interface

        /// <summary>
        /// Global tracing switch, when set to true is used as default value for all newly created 
        /// executors.
        /// </summary>
        internal static bool s_bTracingEnabledByDefault = false;
        internal static bool s_bInitialized = false;

        /// <summary>
        /// Executes a script file.
        /// </summary>
        /// <param name="stScript">Path to the script file.</param>
        /// <remarks>Executes the script file. Any errors are reported via message boxes. 
        /// Failed executions (syntax or unhandled exceptions) throw exceptions.</remarks>
        public void Execute(String stScript)
        {
            IScriptExecutor executor = CreateScriptExecutor();
            executor.LoadDrivers();
            // TraceActive is a bool copied from the global default at this point, so toggling the
            // default later does not affect this executor.
            executor.TraceActive = s_bTracingEnabledByDefault;
            executor.Execute(stScript);
        }

        /// <summary>
        /// Creates and initializes a script executor including IronPython Runtime.
        /// </summary>
        public IScriptExecutor CreateScriptExecutor()
        { return CreateScriptExecutor(null); }
        
        /// <summary>
        /// Provides a Python type that a CLR type is associated with.
        /// </summary>
        /// <param name="classOrEnum">The CLR type to convert.</param>
        /// <returns>The Python type representing this type.</returns>
        public object PrepareType(Type classOrEnum)
        {
            return DynamicHelpers.GetPythonTypeFromType(classOrEnum);
        }

        /// <summary>
        /// Creates an extended object with a base object
        /// </summary>
        public IExtendedObject<T> CreateExtendedObject<T>(T baseObject)
            where T : IBaseObject<T>
        { return ExtendedObject<T>.Create(baseObject); }

        /// <summary>
        /// PythonDictionary implements IDictionary&lt;object, object&gt;, so the result can be
        /// filled from C# and handed to scripts as a dict.
        /// </summary>
        public IDictionary<object, object> CreatePythonDictionary()
        {
            PythonDictionary pyDict = new PythonDictionary();
            pyDict.__init__();
            return pyDict;
        }

        public IList<object> CreatePythonList()
        {
            PythonList pyList = new PythonList();
            pyList.__init__();
            return pyList;
        }

        /// <summary>
        /// Tuples are immutable, so the returned list cannot be modified through
        /// IList&lt;object&gt;.
        /// </summary>
        public IList<object> CreatePythonTuple(params object[] contents)
        { return new PythonTuple(contents); }

        public IList<object> CreatePythonTuple(IEnumerable<object> contents)
        { return new PythonTuple(contents); }

        #endregion

        #region Public Properties

        /// <summary>
        /// Both accessors initialize first. Otherwise a value written here could later be
        /// overridden when initialization applies the enablescripttracing switch.
        /// </summary>
        public bool TracingEnabledByDefault
		{
			get
            {
                InitializeIfNecessary();
                return s_bTracingEnabledByDefault; 
            }
			set
            {
                InitializeIfNecessary();
                ScriptEngine.s_bTracingEnabledByDefault = value;
            }
		}

		#endregion
        
        #region Internal helper methods and properties

        internal static IEnumerable<IScriptDriver> ScriptDrivers
        {
            get
            {
                // An empty list is treated as not loaded yet. If no plug-in provides the
                // interface, the plug-in lookup therefore runs again on every access.
                if (SCRIPT_DRIVERS.Count == 0)
                    LoadInterface(SCRIPT_DRIVERS);
                return SCRIPT_DRIVERS;
            }
        }

        internal static IEnumerable<IObjectExtender> ObjectExtenders
        {
            get
            {
                if (OBJECT_EXTENDERS.Count == 0)
                    LoadInterface(OBJECT_EXTENDERS);
                return OBJECT_EXTENDERS;
            }
        }

        private static void LoadInterface<T>(ICollection<T> destination)
        {
            T interfaceImplementation;
            // One instance is created per registered type and cast to T. A type registered under
            // the interface name that does not implement it throws InvalidCastException.
            foreach (Guid typeGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(T).FullName, null))
            {
                interfaceImplementation =
                    (T)ComponentManager.Singleton.InstanceFactory.CreateInstance(typeGuid, null);
                destination.Add(interfaceImplementation);
            }
        }

        private void OnAllSystemInstancesCreated(object ignored, EventArgs alwaysEmpty)
        {
            // The handler unsubscribes before doing any work, so only the first notification
            // triggers initialization from here.
            ComponentManager.Singleton.AllSystemInstancesCreated -= OnAllSystemInstancesCreated;
            InitializeIfNecessary();
        }

        private void InitializeIfNecessary()
        {
            // no need to care for multithreading because this method will be executed in main thread only
            if (s_bInitialized)
                return;

            // This throws while IEngine is still missing, which is why the constructor defers
            // initialization instead of calling this directly.
            if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
                throw new InvalidOperationException("IEngine not yet available!");
            s_bInitialized = true;

            // Both branches read the same switch and option. IEngine9 offers a command-line
            // manager, and other engines fall back to parsing the process command line with
            // CommandLine.
            string stScriptFile = null;
            // check whether script tracing shall be enabled by default
            if (SystemInstances.Engine is IEngine9)
            {
                IEngine9 engine = SystemInstances.Engine as IEngine9;
                // The switch can only turn tracing on. Without it, the current default is left
                // unchanged.
                if (engine.CommandLineManager.HasSwitch("enablescripttracing"))
                    s_bTracingEnabledByDefault = true;

                // check if a script shall be executed after the ide has started
                stScriptFile = engine.CommandLineManager.GetOption("runscript");
            }
            else
            {
                CommandLine cmd = new CommandLine();
                if (cmd.ContainsSwitch("enablescripttracing"))
                    s_bTracingEnabledByDefault = true;

                // check if a script shall be executed after the ide has started
                stScriptFile = cmd.GetOptionValue("runscript");
            }

            // The script does not run now. Both ready events are hooked so the run starts whether
            // the application comes up with a UI or as a console.
            if (!String.IsNullOrEmpty(stScriptFile))
            {
                SystemInstances.Engine.UIReady += OnApplicationReady;
                ((IEngine7)SystemInstances.Engine).ConsoleReady += OnApplicationReady;
            }
        }

        private void OnApplicationReady()
        {
            // Both handlers are removed on the first call. Whichever of UIReady or ConsoleReady
            // fires first starts the script, and the other one does not start it again.
            SystemInstances.Engine.UIReady -= OnApplicationReady;
            ((IEngine7)SystemInstances.Engine).ConsoleReady -= OnApplicationReady;

            string stScriptFile, stParameters;
            if (SystemInstances.Engine is IEngine9)
            {
                IEngine9 engine = SystemInstances.Engine as IEngine9;
                stScriptFile = engine.CommandLineManager.GetOption("runscript");
                stParameters = engine.CommandLineManager.GetOption("scriptargs");
            }
            else
            {
                CommandLine cmd = new CommandLine();
                stScriptFile = cmd.GetOptionValue("runscript");
                stParameters = cmd.GetOptionValue("scriptargs");
            }

            try
            {
                IScriptExecutor executor = CreateScriptExecutor();
                // With no main frame, a script's sys.exit ends the whole process with its exit
                // code. With a frame, CheckExitCode is not attached and the application keeps
                // running.
                if (SystemInstances.Engine.Frame == null)
                    executor.Executed += new EventHandler<ScriptExecutionEventArgs>(CheckExitCode);
                // Arguments must be in place before ExecuteFile so the script sees them. Element 0
                // becomes the script path.
                TrySetCommandLineArguments(executor, stParameters, stScriptFile);
                executor.LoadDrivers();
                executor.TraceActive = s_bTracingEnabledByDefault;
                executor.ExecuteFile(stScriptFile);
            }
            catch (Exception exception)
            {
                string stExceptionMessage = "";

                // Preformatted text stored in Data by the engine takes precedence over the plain
                // exception message.
                if (exception.Data.Contains("PELTELOR.ElreVia.ScriptEngine.Formatted"))
                    stExceptionMessage += exception.Data["PELTELOR.ElreVia.ScriptEngine.Formatted"];
                else
                    stExceptionMessage += exception.Message;

                Common.Error(
                    String.Format(
                        Resources.ScriptRunCausedException,
                        stScriptFile,
                        exception.GetType().FullName,
                        stExceptionMessage),
                    "ScriptRunCausedException",
                    stScriptFile,
                    exception);

                // closing the IDE, since we are probably still in the constructor of the 
                // ComponentManager
                if (SystemInstances.Engine.Frame == null)
                {
                    // Without a frame, a script that failed with an exception ends the process
                    // with exit code 1.
                    SystemInstances.Engine.Shutdown();
                    System.Environment.Exit(1);
                }
            }
        }

        private static void CheckExitCode(Object s, ScriptExecutionEventArgs args)
        {
            // Only a SystemExitException, which a script raises through sys.exit, ends the process
            // here. Every other outcome is left alone. Example: sys.exit(3) gives process exit
            // code 3. The exit argument is read but not used.
            if (args.Exception is IronPython.Runtime.Exceptions.SystemExitException)
            {
                object exitArg;
                int exitCode = ((IronPython.Runtime.Exceptions.SystemExitException)args.Exception).GetExitCode(out exitArg);

                SystemInstances.Engine.Shutdown();
                System.Environment.Exit(exitCode);
            }
        }

        private void TrySetCommandLineArguments(
            IScriptExecutor executor,
            String stParameters,
            String stScript)
        {
            // Index 0 is overwritten, so the list must already hold at least one element. Parsed
            // parameters are appended after it.
            IList<object> arguments = ((IScriptExecutor3)executor).ScriptArguments;
            arguments[0] = stScript;
            if (String.IsNullOrEmpty(stParameters))
                return;
            CommandLinetoArgs(arguments, stParameters);
        }

        /// <summary>
        /// Splits the string at spaces outside double quotes and appends each piece to args.
        /// Backslashes are counted and written only once the next character is known. Example: a "b
        /// c" x\\"y" gives a, then b c, then x\y.
        /// </summary>
        private void CommandLinetoArgs(IList<object> args, string parameters)
        {
            int slashCount = 0;
            StringBuilder currentArg = new StringBuilder(parameters.Length);
            bool bInSeparator = false;

            foreach (char c in parameters)
            {
                switch (c)
                {
                    case '\\':
                        {
                            slashCount++;
                            break;
                        }

                    case ' ':
                        {
                            AddSlashes(currentArg, ref slashCount);

                            if (bInSeparator)
                                currentArg.Append(' ');
                            else if (currentArg.Length > 0)
                            {
                                args.Add(currentArg.ToString());
                                currentArg.Clear();
                            }
                            break;
                        }

                    case '"':
                        {
                            // An odd count marks the quote as escaped. Inside a quoted section an
                            // escaped quote appends a literal quote, and in every other case the
                            // quote toggles the quoted state. Either way, half the backslashes,
                            // rounded down, are written.
                            bool shouldAppend = (slashCount % 2 == 1);
                            slashCount /= 2;
                            AddSlashes(currentArg, ref slashCount);
                            if (!bInSeparator || !shouldAppend)
                                bInSeparator = !bInSeparator;
                            else
                                currentArg.Append('"');

                            break;
                        }
                    default:
                        {
                            AddSlashes(currentArg, ref slashCount);
                            currentArg.Append(c);
                            break;
                        }

                }
            }

            // Backslashes still pending at the end are flushed. The last piece is added only if it
            // is non-empty, so a trailing space adds nothing extra.
            AddSlashes(currentArg, ref slashCount);

            if (currentArg.Length > 0)
                args.Add(currentArg.ToString());
        }

        private void AddSlashes(StringBuilder sb, ref int slashCount)
        {
            while (slashCount > 0)
            {
                sb.Append('\\');
                slashCount--;
            }
        }

        /// <summary>
        /// Creates and initializes a script executor including IronPython Runtime with an option
        /// dictionary.
        /// </summary>
        public IScriptExecutor2 CreateScriptExecutor(IDictionary<string, object> options)
        {
            // Initializing first puts the command-line tracing default in place. This throws
            // InvalidOperationException while IEngine is not yet available.
            InitializeIfNecessary();
            return new ScriptExecutor(options);
        }

        /// <summary>
        /// Scans input for encoding markers the same way CPython does.
        /// See here link:http://www.python.org/dev/peps/pep-0263/[PEP 0263].
        /// </summary>
        /// <param name="stSource">the input to parse</param>
        /// <param name="defaultEncoding">a default value which shall be used when no encoding marker is present</param>
        /// <returns>Encoding found or <em>defaultEncoding</em> if no encoding was found.</returns>
        /// <remarks>Will throw <c>System.ArgumentException</c> when invalid encoding name is found. Make sure the marker
        /// uses the exact python encoding name.</remarks>
        public System.Text.Encoding ParseEncodingMarkers(string stSource, System.Text.Encoding defaultEncoding = null)
        {
            // Only the first two lines are examined, so a marker further down is ignored. ReadLine
            // returns null past the end, which EncodingFromLine treats as no marker.
            using (StringReader reader = new StringReader(stSource))
            { // reader gets closed disposed off here
                for (int i = 0; i < 2; i++)
                {
                    Encoding newEncoding = EncodingFromLine(reader.ReadLine());
                    if (newEncoding != null)
                        return newEncoding;
                }
            }

            return defaultEncoding;
        }

        /// <summary>
        /// Scans input given as a seekable Stream instance the same way CPython does.
        /// See here link:http://www.python.org/dev/peps/pep-0263/[PEP 0263].
        /// </summary>
        /// <param name="stream">a seekable Stream instance to parse the encoding from</param>
        /// <param name="defaultEncoding">a default value which shall be used when no encoding marker is present</param>
        /// <returns>Encoding found or <em>defaultEncoding</em> if no encoding was found. Position of the stream
        /// is preserved.</returns>
        /// <exception cref="System.ArgumentNullException">stream == null</exception>
        /// <exception cref="System.ArgumentException">stream is not seekable</exception>
        /// <exception cref="System.IO.IOException">BOM does not match explicitly declared encoding</exception> 
        /// <exception cref="System.ArgumentException">Invalid encoding name is found. Make sure the marker uses the exact Python encoding name.</exception>
        public System.Text.Encoding ParseEncodingMarkers(System.IO.Stream stream, System.Text.Encoding defaultEncoding = null)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (!stream.CanRead || !stream.CanSeek)
                throw new ArgumentException("Stream is not seekable!");

            // The finally block restores this position, so the caller reads from the same place
            // whatever the result, including when an exception is thrown.
            long start = stream.Position;
            try
            {
                // This skips a UTF-8 BOM (EF BB BF). Because the check short-circuits, a partial
                // match leaves the stream advanced, which is why the position is reset. After a
                // matched BOM, a declared encoding other than UTF-8 raises IOException.
                bool preambleMatched =
                    (stream.ReadByte() == 0xEF)
                    && (stream.ReadByte() == 0xBB)
                    && (stream.ReadByte() == 0xBF);
                if (!preambleMatched)
                    stream.Position = start;

                for (int i = 0; i < 2; i++)
                {
                    Encoding newEncoding = EncodingFromLine(ReadLineFrom(stream));
                    if (newEncoding != null)
                    {
                        // PEP 0263 #3
                        if (preambleMatched && newEncoding.EncodingName != Encoding.UTF8.EncodingName)
                            throw new IOException(String.Format(
                                Resources.EncodingConflictBOMandPEP,
                                newEncoding.EncodingName));
                    
                        return newEncoding;
                    }
                }

                return defaultEncoding;
            }
            finally
            {
                // reset the stream;
                stream.Position = start;
            }
        }

        /// <summary>
        /// Creates an IComparable instance from Start, Stop, and Step objects
        /// </summary>
        public object CreateSlice(object start, object stop, object step)
        { return new Slice(start, stop, step); }

        /// <summary>
        /// Takes an slice object and tries to obtain start, stop and step
        /// </summary>
        public bool ParseSlice(object candidate, out object start, out object stop, out object step)
        {
            ISlice slice = candidate as ISlice;
            if (slice != null)
            {
                start = slice.Start;
                stop = slice.Stop;
                step = slice.Step;
                return true;
            }

            start = stop = step = null;
            return false;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Each byte becomes one char, which is enough because the marker pattern only matches
        /// ASCII characters.
        /// </summary>
        private String ReadLineFrom(Stream stream)
        {
            StringBuilder builder = new StringBuilder();
            while (true)
            {
                int chrByte = stream.ReadByte();
                if (chrByte < 0)
                    break;

                // check for Windows newline
                if (chrByte == '\r')
                {
                    // A lone CR also ends the line. The next byte is examined, and the position
                    // steps back when it is not LF, so CRLF, CR and LF each end exactly one line.
                    long position = stream.Position;
                    if (stream.ReadByte() == '\n')
                        break;
                    stream.Position = position;
                    break;
                }

                // check for Unix newline
                if (chrByte == '\n')
                    break;

                builder.Append((Char)chrByte);
            }

            return builder.ToString();
        }

        private static Encoding EncodingFromLine(String line)
        {
            if (String.IsNullOrWhiteSpace(line))
                return null;

            // The pattern may match anywhere in the line, not only inside a comment. Example: "#
            // -*- coding: utf-8 -*-" captures "utf-8".
            Match m = ENCODING_MATCHER.Match(line);
            if (!m.Success)
                return null;

            string stEncodingName = m.Groups[1].Captures[0].Value;
            return FindEncoding(stEncodingName);
        }

        private static Encoding FindEncoding(String stName)
        {
            if (String.IsNullOrWhiteSpace(stName))
                return null;

            stName = NormalizeEncodingName(stName);
            // The table is built on the first lookup and reused afterwards.
            if (CODECS == null)
                CODECS = MakeCodecsDict();

            // A name missing from the table raises ArgumentException rather than returning null.
            EncodingInfo info;
            if (!CODECS.TryGetValue(stName, out info))
                throw new ArgumentException("Unknown encoding name: " + stName);
            return info.GetEncoding();
        }

        private static String NormalizeEncodingName(String stName)
        {
            // Casing uses the invariant culture so results do not depend on the user's locale.
            // Example: " UTF-8 " becomes "utf_8".
            return stName.Trim().
                ToLower(CultureInfo.InvariantCulture).
                Replace('-', '_').
                Replace(' ', '_');
        }

        private static Dictionary<String, EncodingInfo> CODECS;
        private static Dictionary<String, EncodingInfo> MakeCodecsDict()
        {
            Dictionary<String, EncodingInfo> res = new Dictionary<String, EncodingInfo>();
            foreach (EncodingInfo ei in Encoding.GetEncodings())
            {
                // Each encoding is keyed by its normalized name and by its code page, both bare
                // and with "cp". Example: 1252 gives keys "1252" and "cp1252". A later encoding
                // with the same key replaces the earlier one.
                String name = NormalizeEncodingName(ei.Name);
                res[name] = ei;
                res["windows-" + ei.GetEncoding().WindowsCodePage] = ei;

                string stID = ei.CodePage.ToString();
                res["cp" + stID] = res[stID] = ei; // useful for ACP support
                // These add Python codec aliases to the matching .NET encodings. For example,
                // utf_8_sig maps to the same UTF-8 entry.
                switch (name)
                {
                    case "us_ascii":
                        res[name] = res["us"] = res["ascii"] = res["646"] = res["us_ascii"] = ei;
                        break;
                    case "iso_8859_1":
                        res["8859"] = res["latin_1"] = res["latin1"] = res["iso8859_1"] = res["cp819"] = res["819"] = res["latin"] = res["l1"] = ei;
                        break;
                    case "utf_7":
                        res["u7"] = res["unicode-1-1-utf-7"] = ei;
                        break;
                    case "utf_8":
                        res["utf_8_sig"] = ei;
                        res["utf_8"] = res["utf8"] = res["u8"] = ei;
                        break;
                    case "utf_16":
                        res["utf16"] = res["u16"] = ei;
                        break;
                    // This is the normalized .NET name for big-endian UTF-16, which is given the
                    // alias utf_16_be.
                    case "unicodefffe":
                        res["utf_16_be"] = ei;
                        break;
                    case "utf_32":
                        res["utf32"] = res["u32"] = ei;
                        break;
                }
            }

            return res;
        }

        #endregion
	}
}
