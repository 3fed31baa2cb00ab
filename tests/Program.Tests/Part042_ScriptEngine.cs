/*
 * Runs small Python sources through the script engine and checks what comes out: printed output,
 * errors with their line, exit codes, tracing defaults and argument parsing. Each source is first
 * written to a uniquely named temp file, or given as text, and then run through an executor, a
 * command, or a separate console process started with --runscript. Printed output is caught by
 * subscribing to the message storage's MessageAdded event and keeping only messages of the script
 * category. Errors are checked on the thrown exception, on the text stored in its Data under the
 * Formatted key, on the Executed event, on compile notifications, or on a recording message
 * service swapped into the engine and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 042, the script engine service: scripts run with IronPython through the executors of
    /// the system instance; their output becomes script messages, their errors carry their line;
    /// the window's "script execute" command and the console start (--runscript) run script files.
    /// </summary>
    public class Part042_ScriptEngine
    {
        /// <summary>
        /// ScriptCategoryGuid is compared with a category's TypeGuidAttribute. The two command
        /// guids are passed to the component manager to create the command components.
        /// </summary>
        private static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");
        private static readonly Guid ExecuteScriptCommandGuid = new Guid("{974E36D0-D2ED-4dcc-9505-2E4F2FB9C70D}");
        private static readonly Guid ScriptTracingCommandGuid = new Guid("{016DE37C-8107-4b72-AD6B-F84775A45D44}");
        /// <summary>
        /// Key in Exception.Data where the engine stores the formatted error text; tests look in it
        /// for "line N".
        /// </summary>
        private const string Formatted = "PELTELOR.ElreVia.ScriptEngine.Formatted";

        /// <summary>
        /// Starts the platform on every access before looking up the engine. Tests can therefore
        /// use Engine first without setup of their own. The cast assumes the registered
        /// IScriptEngine instance also implements IScriptEngine2.
        /// </summary>
        private static IScriptEngine2 Engine
        {
            get
            {
                Platform.Start();
                return (IScriptEngine2)SystemInstances.Get(typeof(IScriptEngine).FullName);
            }
        }

        /// <summary>
        /// The "N" guid format has no braces or dashes, so each call yields a plain, distinct file
        /// name such as part042_&lt;32 hex digits&gt;.py.
        /// </summary>
        private static string Script(string stSource)
        {
            string stPath = Path.Combine(Path.GetTempPath(), "part042_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stPath, stSource);
            return stPath;
        }

        /// <summary>The texts of the script messages added while the action runs.</summary>
        private static List<IMessage> ScriptMessages(Action action)
        {
            // Collected in the order the storage raises MessageAdded.
            List<IMessage> messages = new List<IMessage>();
            MessageEventHandler handler = (category, message) =>
            {
                // FromObject can return null for a category without the attribute, so null is
                // checked before the guid is compared; other categories are dropped.
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    messages.Add(message);
            };
            SystemInstances.MessageStorage.MessageAdded += handler;
            // The finally removes the handler even when the action throws, so a failing script
            // leaves no handler on the shared storage for later tests.
            try
            {
                action();
            }
            finally
            {
                SystemInstances.MessageStorage.MessageAdded -= handler;
            }
            return messages;
        }

        [Fact]
        public void ScriptFilePrintsWhatItComputes()
        {
            IScriptExecutor executor = Engine.CreateScriptExecutor();
            // Drivers are loaded as for a full run. Each print then becomes one message holding
            // its text, here "42" from 6*7 and then "done".
            executor.LoadDrivers();
            string stScript = Script("x = 6*7\nprint(x)\nprint('done')\n");

            List<IMessage> messages = ScriptMessages(() => executor.ExecuteFile(stScript));

            Assert.Equal(new[] { "42", "done" }, messages.Select(m => m.Text).ToArray());
            Assert.All(messages, m => Assert.Equal(Severity.Text, m.Severity));
        }

        [Fact]
        public void RuntimeErrorIsReportedWithItsLine()
        {
            IScriptExecutor executor = Engine.CreateScriptExecutor();
            Exception seen = null;
            // Records the exception handed to Executed, so the test can check that the event gets
            // the same object that is thrown.
            executor.Executed += (s, e) => seen = e.Exception;

            Exception error = Assert.Throws<DivideByZeroException>(() => executor.ExecuteFile(Script("a = 1\nb = a / 0\n")));

            Assert.Same(error, seen);
            Assert.Contains("line 2", (string)error.Data[Formatted]);
        }

        [Fact]
        public void SyntaxErrorIsReportedWithLineAndColumn()
        {
            // The overload taking null is cast to IScriptExecutor3 for CompileFile. CompileFile
            // compiles without running and passes diagnostics to the callback.
            IScriptExecutor3 executor = (IScriptExecutor3)Engine.CreateScriptExecutor(null);
            List<ScriptNotificationEventArgs> notes = new List<ScriptNotificationEventArgs>();

            SyntaxErrorException error = Assert.Throws<SyntaxErrorException>(
                () => executor.CompileFile(Script("a = 1\nif a\n    a = 2\n"), (s, e) => notes.Add(e)));

            Assert.Equal(2, error.Line);
            Assert.True(error.Column > 0);
            Assert.Contains("line 2", (string)error.Data[Formatted]);
            Assert.Contains(notes, n => (n.Severity == Severity.Error || n.Severity == Severity.FatalError) && n.StartLine == 2);
        }

        [Fact]
        public void SysExitEndsTheScriptWithItsExitCode()
        {
            IScriptExecutor executor = Engine.CreateScriptExecutor();
            ScriptExecutionEventArgs3 result = null;
            // The event arguments are cast to ScriptExecutionEventArgs3 to read ExitCode.
            executor.Executed += (s, e) => result = (ScriptExecutionEventArgs3)e;

            // sys.exit(3) ends the run without an exception reaching the test. Only "before" is
            // printed, and ExitCode carries 3.
            List<IMessage> messages = ScriptMessages(() => executor.ExecuteSource("import sys\nprint('before')\nsys.exit(3)\nprint('after')\n"));

            Assert.Equal(3, result.ExitCode);
            Assert.Equal(new[] { "before" }, messages.Select(m => m.Text).ToArray());
        }

        [Fact]
        public void ScriptCommandReportsTheErrorLine()
        {
            Platform.Start();
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(ExecuteScriptCommandGuid);
            RecordingMessageService service = new RecordingMessageService();
            // The original service is kept so the finally can put it back for other tests.
            IMessageService original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(service);
            try
            {
                command.ExecuteBatch(new[] { Script("print(1)\n\nundefined_name + 1\n") });
                // An empty argument list throws instead of reporting through the message service.
                Assert.Throws<BatchTooFewArgumentsException>(() => command.ExecuteBatch(new string[0]));
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(original);
            }

            // Exactly one Error call is expected: the script failure from the first batch.
            string stError = Assert.Single(service.Errors);
            Assert.Contains("line 3", stError);
            Assert.Contains("undefined_name", stError);
        }

        [Fact]
        public void TracingToggleTakesEffectForNewExecutors()
        {
            IScriptEngine2 engine = Engine;
            IToggleCommand toggle = (IToggleCommand)ComponentManager.Singleton.CreateInstance(ScriptTracingCommandGuid);
            bool bBefore = engine.TracingEnabledByDefault;
            // This executor is created before the toggle, so it keeps the old setting.
            IScriptExecutor older = engine.CreateScriptExecutor();
            try
            {
                // Running the toggle flips TracingEnabledByDefault. Only executors created
                // afterwards pick up the new value.
                toggle.ExecuteBatch(toggle.CreateBatchArguments());
                Assert.Equal(!bBefore, toggle.Checked);
                Assert.Equal(!bBefore, engine.CreateScriptExecutor().TraceActive);
                Assert.Equal(bBefore, older.TraceActive);
            }
            finally
            {
                // The default is set back on the engine directly, so it is restored even when an
                // assertion fails.
                engine.TracingEnabledByDefault = bBefore;
            }
        }

        [Fact]
        public void ConsoleStartRunsTheScriptWithItsArguments()
        {
            string stScript = Script("import sys\nprint(6*7)\nprint(len(sys.argv), sys.argv[1], sys.argv[2])\n");

            // The whole --scriptargs option is quoted, with escaped inner quotes, so "b c" reaches
            // the script as one argument. argv holds one entry before a and b c, which makes len
            // print 3. The timeout is 60000 ms.
            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript, "\"--scriptargs=a \\\"b c\\\"\"");

            // On failure the message shows both output streams.
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Contains("42", run.Output);
            Assert.Contains("3 a b c", run.Output);
        }

        [Fact]
        public void ScriptArgumentsSeparatedBySeveralSpacesAreNoEmptyArguments()
        {
            IScriptEngine2 engine = Engine;
            List<object> args = new List<object>();

            // CommandLinetoArgs is non-public, so it is called through reflection. It appends the
            // parsed arguments to the given list.
            engine.GetType().GetMethod("CommandLinetoArgs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(engine, new object[] { args, " a  \"b c\"   d" });

            // Leading, doubled and tripled spaces add no empty entries, and the quotes keep "b c"
            // together.
            Assert.Equal(new object[] { "a", "b c", "d" }, args.ToArray());
        }

        [Fact]
        public void ConsoleStartReportsTheScriptErrorWithItsLineAndFails()
        {
            string stScript = Script("x = 1\ny = [1, 2]\nz = y[5]\n");

            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript);

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("line 3", run.Error);
            Assert.Contains("IndexError", run.Error);
        }

        [Fact]
        public void PythonListAndFunctionAreTakenAsTheEnumerableAndDelegateArguments()
        {
            IScriptExecutor executor = Engine.CreateScriptExecutor();
            executor.LoadDrivers();
            string stFolder = Path.Combine(Path.GetTempPath(), "part042_" + Guid.NewGuid().ToString("N"));
            string stExport = Path.Combine(stFolder, "info.export");
            // A Python list is passed where an enumerable is expected, and a lambda where a
            // delegate is expected. list.append returns None, so "names.append(n) or False"
            // records the name and returns False.
            string stScript = Script("p = projects.create(r'" + Path.Combine(stFolder, "P.project") + "', True)\n" +
                "p.export_native([p.find('Project Information', False)[0]], r'" + stExport + "', False, False, None, None)\n" +
                "names = []\np.import_native(r'" + stExport + "', lambda n, g, t, path: names.append(n) or False, None)\n" +
                "p.close()\nprint(names)\n");

            List<IMessage> messages = ScriptMessages(() => executor.ExecuteFile(stScript));

            // The project folder is deleted before the assertion. The last message is the printed
            // list of imported names.
            Directory.Delete(stFolder, true);
            Assert.Equal("['Project Information']", messages.Last().Text);
        }

        /// <summary>
        /// Keeps only error texts. Each prompt returns its default result, and the item prompt
        /// returns an all-false selection sized to the items.
        /// </summary>
        private class RecordingMessageService : IMessageService
        {
            public readonly List<string> Errors = new List<string>();

            public void Error(string stMessage) { Errors.Add(stMessage); }
            public void Warning(string stMessage) { }
            public void Information(string stMessage) { }
            public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult) { return defaultResult; }
            public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection) { selection = new bool[items.Length]; return defaultResult; }
            public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey) { return defaultResult; }
            public void ResetStoredResult(string stStoredResultKey) { }
        }
    }
}
