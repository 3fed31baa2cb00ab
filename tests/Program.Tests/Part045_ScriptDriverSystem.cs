/*
 * Tests the script `system` object in two ways. Some scripts run in a separate program started by
 * Platform.RunProgram with --noUI and --runscript, and are checked through its exit code and
 * captured output. Others run inside the test process through RunInProcess, which starts the
 * platform, creates an executor with its drivers loaded, and collects the texts of messages whose
 * category carries ScriptCategoryGuid. In that path, print output arrives as such messages, as the
 * in-process assertions show. Script writes each source to its own temporary .py file, which is
 * left in place afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 045, the `system` object of scripts: messages, commands by batch words and GUID, prompts
    /// (answered by the script's prompt_answers, or with defaults by the silent console), exit codes.
    /// </summary>
    public class Part045_ScriptDriverSystem
    {
        /// <summary>
        /// RunInProcess compares this with the TypeGuidAttribute of each message's category, and
        /// keeps only the messages that match, so other messages raised during the run are not
        /// collected.
        /// </summary>
        private static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        private static string Script(string stSource)
        {
            // The "N" format gives the GUID as 32 hex digits without dashes, so every call gets a
            // distinct file name and tests running side by side do not overwrite each other's
            // scripts.
            string stPath = Path.Combine(Path.GetTempPath(), "part045_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stPath, stSource);
            return stPath;
        }

        /// <summary>Runs the script in an executor of the engine with all drivers; the texts of its script messages.</summary>
        private static List<string> RunInProcess(string stSource)
        {
            // The platform is started first so that SystemInstances can hand out the script engine
            // that is looked up on the next line.
            Platform.Start();
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            // Drivers are loaded before execution so that names such as system, Severity and
            // PromptHandling exist when the script runs.
            executor.LoadDrivers();
            List<string> texts = new List<string>();
            // Categories without a TypeGuidAttribute give null from FromObject, and the null check
            // skips them instead of failing inside the event.
            MessageEventHandler handler = (category, message) =>
            {
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    texts.Add(message.Text);
            };
            // The handler is attached before the script runs, so messages raised at any point of
            // the run are caught.
            SystemInstances.MessageStorage.MessageAdded += handler;
            try
            {
                executor.ExecuteFile(Script(stSource));
            }
            finally
            {
                // Detaching in finally keeps a failing script from leaving the handler on the
                // shared message storage, where it would keep filling this list during later
                // tests.
                SystemInstances.MessageStorage.MessageAdded -= handler;
            }
            return texts;
        }

        [Fact]
        public void ConsoleScriptWritesMessageRunsCommandByBatchWordsAndExits()
        {
            // The inner script path is embedded through an r'...' literal, so backslashes in a
            // Windows temporary path are not read as Python escapes.
            string stInner = Script("print('inner script ran')\n");
            string stScript = Script(
                "import sys\n" +
                "system.write_message(Severity.Information, 'hello from system')\n" +
                "cmd = system.commands[system.search_command_guid('script', 'execute')]\n" +
                "print('command', cmd.guid, ' '.join(cmd.tokens))\n" +
                "cmd.execute(r'" + stInner + "')\n" +
                "sys.exit(3)\n");

            // The script runs in a separate process, so sys.exit(3) becomes that process's exit
            // code rather than ending the test run.
            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript);

            // The failure text joins output and error, so a wrong exit code shows whatever the
            // program reported.
            Assert.True(run.ExitCode == 3, run.Output + run.Error);
            Assert.Contains("hello from system", run.Output + run.Error);
            // The line joins cmd.guid with the command's batch words separated by spaces, so the
            // words 'script' and 'execute' used in the search come back as its tokens.
            Assert.Contains("command 974e36d0-d2ed-4dcc-9505-2e4f2fb9c70d script execute", run.Output);
            Assert.Contains("inner script ran", run.Output);
        }

        [Fact]
        public void SilentConsoleAnswersPromptsWithTheirDefaults()
        {
            string stScript = Script(
                "print('handling', system.prompt_handling)\n" +
                "print('answer', system.ui.prompt('Go on?', PromptChoice.YesNo, PromptResult.No))\n" +
                "print('choice', system.ui.choose('Pick', ['a', 'b', 'c'], 2))\n");

            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript);

            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            // No prompt_handling is set in this script, so this line shows the value that the
            // silent console starts with.
            Assert.Contains("handling Log", run.Output);
            Assert.Contains("answer No", run.Output);
            // choose answers with a tuple of the default index and its item, so default 2 of ['a',
            // 'b', 'c'] gives (2, 'c').
            Assert.Contains("choice (2, 'c')", run.Output);
            // The prompt is answered with its default without its text appearing on standard
            // output.
            Assert.DoesNotContain("Go on?", run.Output);
        }

        [Fact]
        public void DelayOfZeroReturnsAtOnce()
        {
            // Only the message from print is expected, so delay(0) neither blocks nor raises a
            // message of its own.
            Assert.Equal(new[] { "after" }, RunInProcess("system.delay(0)\nprint('after')\n").ToArray());
        }

        [Fact]
        public void UnknownCommandIsAnErrorTheScriptSees()
        {
            List<string> texts = RunInProcess(
                "g = system.search_command_guid('no', 'such', 'command')\n" +
                "print('guid', g)\n" +
                "try:\n" +
                "    system.commands[g]\n" +
                "except KeyError:\n" +
                "    print('KeyError')\n" +
                "try:\n" +
                "    system.commands[system.search_command_guid('script', 'execute')].execute()\n" +
                "except Exception as e:\n" +
                "    print('too few', type(e).__name__)\n");

            // Unknown batch words give Guid.Empty rather than an error, indexing commands with
            // that GUID raises KeyError, and execute without its file argument raises ValueError.
            Assert.Equal(new[] { "guid " + Guid.Empty, "KeyError", "too few ValueError" }, texts.ToArray());
        }

        [Fact]
        public void PromptAnswersOfTheScriptAnswerKeyedPromptsAndWrongOnesAreRefused()
        {
            // The keyed prompt takes its answer from prompt_answers through the key in the sixth
            // argument. A prompt offering only OK is answered OK although its default is Cancel,
            // and its text is logged. A stored answer that is not a PromptResult makes the prompt
            // raise an error that names the key.
            string stScript = Script(
                "system.prompt_handling = PromptHandling.Log | PromptHandling.MessageServiceOrNothing\n" +
                "system.prompt_answers['Part045.Key'] = PromptResult.Yes\n" +
                "print('keyed', system.ui.prompt('Keyed?', PromptChoice.YesNo, PromptResult.No, None, None, 'Part045.Key') == PromptResult.Yes)\n" +
                "print('ok', system.ui.prompt('Only OK', PromptChoice.OK, PromptResult.Cancel) == PromptResult.OK)\n" +
                "system.prompt_answers['Part045.Bad'] = 'maybe'\n" +
                "try:\n" +
                "    system.ui.prompt('Bad?', PromptChoice.YesNo, PromptResult.No, None, None, 'Part045.Bad')\n" +
                "except Exception as e:\n" +
                "    print('bad', 'Part045.Bad' in str(e))\n");

            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript);

            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Contains("keyed True", run.Output);
            // With Log in the handling, the prompt text appears in the program's output or error.
            Assert.Contains("Only OK", run.Output + run.Error);
            Assert.Contains("ok True", run.Output);
            Assert.Contains("bad True", run.Output);
        }

        [Fact]
        public void PromptHandlingAndStoreKeyAreChecked()
        {
            // NoUi | ConsoleOutput is accepted and reads back as 40, while PromptHandling(0x400)
            // is refused with ValueError. A string in the fifth prompt argument, where the keyed
            // prompt above passes None, is refused too.
            List<string> texts = RunInProcess(
                "for value in (PromptHandling.NoUi | PromptHandling.ConsoleOutput, PromptHandling(0x400)):\n" +
                "    try:\n" +
                "        system.prompt_handling = value\n" +
                "        print('set', int(system.prompt_handling))\n" +
                "    except ValueError:\n" +
                "        print('refused')\n" +
                "try:\n" +
                "    system.ui.prompt('Store?', PromptChoice.YesNo, PromptResult.No, None, 'only.key')\n" +
                "except ValueError:\n" +
                "    print('store refused')\n");

            Assert.Equal(new[] { "set 40", "refused", "store refused" }, texts.ToArray());
        }
    }
}
