/*
 * Starts the application either with a Windows Forms user interface or, when the noUI switch is
 * given, as a console program. Both paths follow the same order. They set up the component manager
 * and its plug-in cache with a licensing reporter, apply the UI culture, activate a profile,
 * create that profile's system instances and then initialize the engine. The engine is shut down
 * in a finally block. The forms path shows progress through a wait form and Splasher and then runs
 * the main frame's message loop. The console path writes engine messages to standard output and
 * standard error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Licensing;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Controls.MessageBoxes;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Utilities;

using Debug = System.Diagnostics.Debug;
using ElreVia;
using Kernel32 = ElreVia.Kernel32;

namespace PELTELOR.ElreVia.Main
{
    class ElreVia
    {
        /// <summary>
        /// Lets ReportError be passed to Engine.InvokeInPrimaryThread, so command-line parse errors
        /// are shown on the engine's primary thread.
        /// </summary>
        private delegate void ReportErrorDelegate(string stError);
        /// <summary>
        /// Standard handles captured before a console is attached or allocated;
        /// InitializeConsoleHandles puts the valid ones back afterwards.
        /// </summary>
        private static SafeFileHandle _stdIn;
        private static SafeFileHandle _stdOut;
        private static SafeFileHandle _stdErr;

        /// <summary>
        /// Entry point.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Runs before any form is created, so the wait form, dialogs and main frame all get
            // visual styles.
            Application.EnableVisualStyles();
            Application.DoEvents();
            ElreVia program = new ElreVia();
            program.Run(args);
            // Reached when Run returns; console-mode failures call Environment.Exit(1) themselves,
            // while forms-mode failures return here and end with code 0.
            Environment.Exit(0);
        }

        static readonly Guid GUID_FRAME = new System.Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");

        static readonly Guid GUID_SCRIPTMESSAGECATEGORY = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        /// <summary>
        /// Names looked up in CommandLine; textPrompts is read only in console mode, where it
        /// changes the ConsoleMessageService argument.
        /// </summary>
        static readonly string CMDLINE_OPTION_PROFILE = "profile";
        static readonly string CMDLINE_OPTION_CULTURE = "culture";
        static readonly string CMDLINE_OPTION_NOUI = "noUI";
        static readonly string CMDLINE_OPTION_TEXTPROMPTS = "textPrompts";

        private void Run(string[] args)
        {
            // Done first, before the component manager or any plug-in is touched.
            AppDomain.CurrentDomain.SetShadowCopyFiles();

            // Parse command line
            CommandLine cmdLine = new CommandLine();
            // The noUI switch alone chooses between console and forms start-up, and both receive
            // the same parsed command line.
            if (cmdLine.ContainsSwitch(CMDLINE_OPTION_NOUI))
            {
                RunNoUI(cmdLine);
            }
            else
            {
                RunUI(cmdLine);
            }
        }

        private void RunUI(CommandLine cmdLine)
        {
            // Installed before initialization starts, so a crash while plug-ins load already
            // reaches the crash dialog.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

            PleaseWaitForm pw = null;
            try
            {
                pw = new PleaseWaitForm();
                pw.Show();

                // Initialization runs on a worker thread while this thread pumps messages with
                // DoEvents to keep the wait form painted; the loop polls IsAlive without sleeping
                // until the worker ends.
                Thread componentManagerInitializationThread = new Thread(new ThreadStart(InitializeComponentManager));
                componentManagerInitializationThread.Name = "Initialize Component Manager";
                componentManagerInitializationThread.Start();
                while (componentManagerInitializationThread.IsAlive)
                {
                    Application.DoEvents();
                }
            }
            finally
            {
                // Closes the wait form even when creating or starting the thread throws.
                if (pw != null)
                {
                    pw.Close();
                }
            }

            // Set ui culture
            string stCulture = cmdLine.GetOptionValue(CMDLINE_OPTION_CULTURE);
            // A culture from the command line wins and is also stored as the manager's
            // CultureOverride. An unknown name makes the CultureInfo constructor throw, the
            // message is shown and start-up stops. Without the option, the manager's
            // SpecificStartupCulture is applied unless SameStartupCultureAsOS is set.
            if (stCulture != null)
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(stCulture);
                    ComponentManager.Singleton.CultureOverride = (CultureInfo)Thread.CurrentThread.CurrentUICulture;
                }
                catch (Exception e)
                {
                    DisplayMessage.Error(e.Message);
                    return;
                }
            }
            else if (!ComponentManager.Singleton.SameStartupCultureAsOS)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = (System.Globalization.CultureInfo)ComponentManager.Singleton.SpecificStartupCulture;
            }

            // Select profile to launch
            string stProfile = cmdLine.GetOptionValue(CMDLINE_OPTION_PROFILE);
            // With no profile option the user picks one; cancelling the dialog ends start-up
            // without an error.
            if (stProfile == null)
            {
                SelectProfileDialog dlg = new SelectProfileDialog();
                DialogResult result = dlg.ShowDialog();
                if (result != DialogResult.OK)
                {
                    return;
                }
                stProfile = dlg.Profile;
            }

            // Enable activation of selected profile
            try
            {
                // Any exception from the setter is reported only as an invalid profile. For
                // example, --profile=Foo shows InvalidProfile formatted with Foo, and the
                // exception detail is dropped.
                ComponentManager.Singleton.ActiveProfileName = stProfile;
            }
            catch
            {
                string stError = string.Format(global::PELTELOR.ElreVia.Main.Properties.Resources.InvalidProfile, stProfile);
                DisplayMessage.Error(stError);
                return;
            }
            // Checked only in debug builds. Next, the splash screen is shown before system
            // instances are created, so OnCreateSystemInstances can report progress on it.
            Debug.Assert(ComponentManager.Singleton.ActiveProfile != null);

            // Startup splasher
            Splasher.Show();

            // Create system instances selected by profile
            ComponentManager.Singleton.CreateSystemInstances(new CreateSystemInstancesCallback(OnCreateSystemInstances));

            // From here on the finally block shuts the engine down, both after a failed frame
            // creation and after the main frame closes normally.
            try
            {
                // Start engine
                Form frame = null;
                try
                {
                    // Engines that implement IEngine9 receive descriptions of the noUI switch and
                    // the culture and profile options. Other engines get the parameterless
                    // Initialize.
                    IEngine9 engine9 = SystemInstances.Engine as IEngine9;
                    if (engine9 != null)
                    {
                        List<ICommandLineSwitchDescription> switches = new List<ICommandLineSwitchDescription>()
                        {
                            new ElreViaSwitchNoUI()
                        };

                        List<ICommandLineOptionDescription> options = new List<ICommandLineOptionDescription>()
                        {
                            new ElreViaOptionCulture(),
                            new ElreViaOptionProfile()
                        };

                        engine9.Initialize(switches, options, null);
                    }
                    else
                    {
                        SystemInstances.Engine.Initialize();
                    }


                    // Instantiate the main frame
                    SystemInstances.Engine.Frame = (IFrame)ComponentManager.Singleton.CreateInstance(GUID_FRAME);

                    // log command line parse errors
                    string msg = "";

                    // Parse errors are joined one per line, so errors "x" and "y" give "x\ny\n". A
                    // null or empty list leaves msg empty, and nothing is reported.
                    if (engine9 != null)
                    {
                        List<string> errors = engine9.CommandLineManager.CreateCommandLineInfoCache();

                        if (errors != null)
                        {
                            foreach (string error in errors)
                            {
                                msg += error + "\n";
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(msg))
                    {
                        // Sent to the engine's primary thread through ReportErrorDelegate; the
                        // frame already exists at this point.
                        SystemInstances.Engine.InvokeInPrimaryThread(new ReportErrorDelegate(ReportError), new object[] { msg }, true);
                    }

                    // Kick splasher
                    Splasher.Close();

                    // Show main frame
                    frame = SystemInstances.Engine.Frame.Form;
                    // Called before Application.Run shows the frame as the main window.
                    frame.Activate();
                    frame.Focus();
                    frame.BringToFront();
                }
                catch (Exception ex)
                {
                    // Any failure while initializing the engine or building the frame is shown as
                    // FrameInstantiationFailed formatted with the exception message, and start-up
                    // ends.
                    string message = Properties.Resources.FrameInstantiationFailed;
                    DisplayMessage.Error(String.Format(message, ex.Message));
                    SystemInstances.Engine.Shutdown();
                    return;
                }
                if (frame != null)
                {
                    // Runs the message loop until the main frame closes; only then does the
                    // finally block shut the engine down.
                    Application.Run(frame);
                }
            }
            finally
            {
                // Shutdown engine
                SystemInstances.Engine.Shutdown();
            }
        }

        private void RunNoUI(CommandLine cmdLine)
        {
            // Console handles are set up first, so every later Console write, including start-up
            // errors, reaches the console or the redirected stream.
            InitializeConsoleHandles();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledExceptionNoUI);

            // Runs on this thread with the console licensing reporter, instead of on a worker
            // thread behind a wait form.
            InitializeComponentManager(true);

            // Set ui culture
            string stCulture = cmdLine.GetOptionValue(CMDLINE_OPTION_CULTURE);
            // Unlike the forms path, the culture is only set on the thread and not stored as
            // CultureOverride. An invalid name prints the error and exits with code 1.
            if (stCulture != null)
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(stCulture);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    Environment.Exit(1);
                }
            }
            else if (!ComponentManager.Singleton.SameStartupCultureAsOS)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = (System.Globalization.CultureInfo)ComponentManager.Singleton.SpecificStartupCulture;
            }

            // Select profile to launch
            string stProfile = cmdLine.GetOptionValue(CMDLINE_OPTION_PROFILE);
            // A profile is required here because no selection dialog can be shown.
            if (stProfile == null)
            {
                Console.Error.WriteLine(Properties.Resources.PleaseSpecifyAProfile);
                Environment.Exit(1);
            }

            // Enable activation of selected profile
            try
            {
                ComponentManager.Singleton.ActiveProfileName = stProfile;
            }
            catch
            {
                string stError = string.Format(global::PELTELOR.ElreVia.Main.Properties.Resources.InvalidProfile, stProfile);
                Console.Error.WriteLine(stError);
                Environment.Exit(1);
                return;
            }
            Debug.Assert(ComponentManager.Singleton.ActiveProfile != null);

            // Create system instances selected by profile
            ComponentManager.Singleton.CreateSystemInstances(null);

            // System instances were created without a progress callback, since console mode has no
            // splash screen.
            try
            {
                // The engine gets a console message service before Initialize; its constructor
                // argument is true unless --textPrompts was given. The casts to IEngine2 and
                // IEngine7 throw for engines lacking those interfaces, and that lands in the catch
                // below.
                try
                {
                    ((IEngine2)(SystemInstances.Engine)).SetMessageService(new ConsoleMessageService(!cmdLine.ContainsSwitch(CMDLINE_OPTION_TEXTPROMPTS)));
                    // Subscribed before Initialize, so messages raised during engine start-up are
                    // already written to the console.
                    SystemInstances.MessageStorage.MessageAdded += new MessageEventHandler(OnMessageAdded);
                    // Start engine
                    IEngine9 engine9 = SystemInstances.Engine as IEngine9;
                    if (engine9 != null)
                    {
                        List<ICommandLineSwitchDescription> switches = new List<ICommandLineSwitchDescription>()
                        {
                            new ElreViaSwitchNoUI()
                        };

                        List<ICommandLineOptionDescription> options = new List<ICommandLineOptionDescription>()
                        {
                            new ElreViaOptionCulture(),
                            new ElreViaOptionProfile()
                        };

                        engine9.Initialize(switches, options, null);
                    }
                    else
                    {
                        SystemInstances.Engine.Initialize();
                    }

                    // Ctrl+C raises CancelKeyPress only while TreatControlCAsInput is false.
                    Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);
                    try
                    {
                        Console.TreatControlCAsInput = false;
                    }
                    catch { } // Ignore this guy because it has been reported to crash on some systems.
                    ((PELTELOR.ElreVia.Core.IEngine7)(SystemInstances.Engine)).ReportConsoleReady();
                }
                catch (Exception ex)
                {
                    string message = Properties.Resources.FrameInstantiationFailed;
                    Console.Error.WriteLine(String.Format(message, ex.Message));
                    SystemInstances.Engine.Shutdown();
                    Environment.Exit(1);
                }
            }
            finally
            {
                // Shutdown engine
                SystemInstances.Engine.Shutdown();
            }
        }

        /// <summary>
        /// Target of ReportErrorDelegate; it runs on the engine's primary thread and shows the text
        /// through the engine's message service.
        /// </summary>
        private void ReportError(string stErrorMessage)
        {
            SystemInstances.Engine.MessageService.Error(stErrorMessage);
        }

        void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // The 'finally' block in RunNoUI will do the Engine.Shutdown()
            Console.Error.WriteLine("User pressed CTRC-C, shutting down...");
            throw new Exception("User pressed CTRC-C");
        }

        /// <summary>
        /// Captures the standard handles before touching the console, because attaching or
        /// allocating a console installs new standard handles. The valid captured handles are then
        /// put back, so a redirected stream keeps its target and an invalid one is left to the
        /// console.
        /// </summary>
        private static void InitializeConsoleHandles()
        {
            // Save the stdio handles
            _stdIn = Kernel32.GetStdHandle(StdHandleType.STD_INPUT_HANDLE);
            _stdOut = Kernel32.GetStdHandle(StdHandleType.STD_OUTPUT_HANDLE);
            _stdErr = Kernel32.GetStdHandle(StdHandleType.STD_ERROR_HANDLE);

            // In case console is redirected, attach the console(this will destroy the redirected one).
            // If console is not redirected, attach will fail, so we can allocate it.
            if (!Kernel32.AttachConsole(-1))
            {
                // The -1 passed to AttachConsole asks for the parent process's console. A new
                // console is allocated only when attaching fails.
                Kernel32.AllocConsole();
            }

            // Restore the console handles
            if (!_stdIn.IsInvalid)
            {
                Kernel32.SetStdHandle(StdHandleType.STD_INPUT_HANDLE, _stdIn);
            }
            if (!_stdOut.IsInvalid)
            {
                Kernel32.SetStdHandle(StdHandleType.STD_OUTPUT_HANDLE, _stdOut);
            }
            if (!_stdErr.IsInvalid)
            {
                Kernel32.SetStdHandle(StdHandleType.STD_ERROR_HANDLE, _stdErr);
            }
        }

        private void InitializeComponentManager()
        {
            InitializeComponentManager(false);
        }

        /// <summary>
        /// Constructs the component manager and then builds the plug-in cache with a reporter that
        /// matches the mode. When the cache sets bExit, the program starts itself again with its
        /// command line rebuilt and exits with code 0.
        /// </summary>
        private void InitializeComponentManager(bool bNoUi)
        {
            // The new object is not stored; everything after this reaches the manager through
            // ComponentManager.Singleton.
            new ComponentManager5();

            bool bExit;
            ILicensingInitializationReporter reporter = (bNoUi ? new NoUiLicensingInitializationReporter() : new LicensingInitializationReporter());
            ComponentManager.Singleton.InitializePlugInCache(null, reporter, out bExit);
            if (bExit)
            {
                // Rebuilt as options, then switches, then subjects, so the original order is not
                // kept. Option profile=Lab, switch noUI and subject a.txt give --profile="Lab"
                // --noUI "a.txt". An exception while rebuilding is ignored, and whatever was
                // appended so far is used.
                StringBuilder args = new StringBuilder();
                try
                {
                    CommandLine cmdLine = new CommandLine();
                    if (cmdLine.Options != null)
                    {
                        foreach (string stOption in cmdLine.Options)
                        {
                            args.AppendFormat(" --{0}=\"{1}\"", stOption, cmdLine.GetOptionValue(stOption));
                        }
                    }
                    if (cmdLine.Switches != null)
                    {
                        foreach (string stSwitch in cmdLine.Switches)
                        {
                            args.AppendFormat(" --{0}", stSwitch);
                        }
                    }
                    if (cmdLine.Subjects != null)
                    {
                        foreach (string stSubject in cmdLine.Subjects)
                        {
                            args.AppendFormat(" \"{0}\"", stSubject);
                        }
                    }
                }
                catch { }

                // Application.ExecutablePath names the running program, so the new process is the
                // same executable with the rebuilt arguments.
                System.Diagnostics.Process.Start(Application.ExecutablePath, args.ToString());
                Environment.Exit(0);
            }
        }


        /// <summary>
        /// Progress callback from CreateSystemInstances; a null plug-in name shows an empty title.
        /// The values go to Splasher, which drops them until the splash form exists.
        /// </summary>
        private void OnCreateSystemInstances(PlugInName name, Guid typeGuid, int nCurrentType, int nTotalTypes)
        {
            string stPlugInTitle = string.Empty;
            if (name != null)
            {
                PlugInInformation plugInInfo = ComponentManager.Singleton.PlugInCache.GetPlugInInformation(name);
                stPlugInTitle = plugInInfo.Title;
            }
            Splasher.SetStatusInfo(ComponentManager.Singleton.ActiveProfileName, stPlugInTitle, nCurrentType, nTotalTypes);
        }

        /// <summary>
        /// Console mode tells the manager and then ends with exit code 1, without any dialog.
        /// </summary>
        private void OnUnhandledExceptionNoUI(object sender, UnhandledExceptionEventArgs e)
        {
            ComponentManager.Singleton.NotifyUnhandledException(e);
            Environment.Exit(1);
        }

        /// <summary>
        /// Tells the manager first, breaks into an attached debugger, then shows the crash dialog.
        /// OK processes the bug report, and a restart request starts the executing assembly again.
        /// Failures of either step are shown in a message box, and the process then ends with exit
        /// code 1.
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ComponentManager.Singleton.NotifyUnhandledException(e);

            if (Debugger.IsAttached)
            {
                // Note: Visual Studio often breaks here and says "A breakpoint has been hit.
                //       This is typically the result of calling Debugger.Break in code."
                //       but the type of exception is normally seen on the line below. If
                //       you press {F5} twice, you then should see the exception dialog.
                Debugger.Break();
            }

            Exception ex = (Exception)e.ExceptionObject;
            BugReport bugReport = new BugReport(ex, ComponentManager.Singleton);
            CrashDialog crashDlg = new CrashDialog();
            crashDlg.SetBugReport(bugReport);
            if (crashDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    bugReport.Process();
                }
                catch (Exception exSubmit)
                {
                    System.Windows.Forms.MessageBox.Show(exSubmit.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            if (crashDlg.Restart)
            {
                try
                {
                    // No command-line arguments are passed to the restarted process.
                    string stFileName = Assembly.GetExecutingAssembly().Location;
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(stFileName) { WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal });
                }
                catch (Exception exRestart)
                {
                    System.Windows.Forms.MessageBox.Show(exRestart.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            bugReport.Dispose();
            Environment.Exit(1);
        }

        /// <summary>
        /// Writes each stored message to the console. A message with an IMessage4 prefix or number
        /// is shown as prefix, number, colon and text, so Prefix "E", Number 42 and text "Bad" give
        /// "E42: Bad". A null prefix counts as empty and a null number as 0, so Number 7 alone
        /// gives "7: Bad".
        /// </summary>
        private static void OnMessageAdded(IMessageCategory category, IMessage message)
        {
            string msgText = message.Text;
            IMessage4 message4 = message as IMessage4;
            if (message4 != null && !(message4.Prefix == null && message4.Number == null))
            {
                msgText = string.Format("{0}{1}: {2}",
                    message4.Prefix ?? "",
                    message4.Number ?? 0,
                    msgText);
            }

            if (message.Severity == Severity.Text)
            {
                TypeGuidAttribute attr = TypeGuidAttribute.FromObject(category);
                // Text messages from the script message category (a script's standard output) go
                // to standard output as bare text; every other message goes to standard error with
                // category and severity.
                if (attr != null && GUID_SCRIPTMESSAGECATEGORY.Equals(attr.Guid))
                {
                    Console.WriteLine(msgText);
                    return;
                }
            }

            // For example, category text "Build", severity Text and text "done" print "Build:
            // Text: done" to standard error.
            Console.Error.WriteLine("{0}: {1}: {2}", category.Text, message.Severity, msgText);
        }
    }
}
