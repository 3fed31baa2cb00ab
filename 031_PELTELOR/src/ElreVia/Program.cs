/*
 * Starts the application either with windows or as a console process, depending on the noUI
 * switch. Both paths initialize the shared component manager, apply a culture from the command
 * line or the stored startup culture, and set the active profile. They then create the system
 * instances and initialize the engine, and shut the engine down in a finally block. The windowed
 * path shows a wait form, then a splash screen on its own STA thread while instances are created,
 * then runs the frame's form. The console path attaches or allocates a console and routes engine
 * messages to stdout and stderr. The licensing reporters check dongle-protected plug-ins and
 * report missing licenses by dialog or on stderr.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Main;
using Microsoft.Win32.SafeHandles;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Licensing;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace ElreVia
{
	class Program
	{
		/// <summary>
		/// Caption used for the message boxes shown during startup.
		/// </summary>
		public static readonly string application = "ELREVIA";
		/// <summary>
		/// Type GUID handed to CreateInstance to build the main frame; the created object is cast
		/// to IFrame.
		/// </summary>
		private static readonly Guid GUID_FRAME = new Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");
		/// <summary>
		/// Text-severity messages from the category carrying this type GUID go to stdout; all other
		/// messages go to stderr.
		/// </summary>
		private static readonly Guid GUID_SCRIPTMESSAGECATEGORY = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");
		/// <summary>
		/// Names looked up on the command line: profile and culture are options that carry values,
		/// while noUI and textPrompts are switches without a value.
		/// </summary>
		private static readonly string CMDLINE_OPTION_PROFILE = "profile";
		private static readonly string CMDLINE_OPTION_CULTURE = "culture";
		private static readonly string CMDLINE_OPTION_NOUI = "noUI";
		private static readonly string CMDLINE_OPTION_TEXTPROMPTS = "textPrompts";
		/// <summary>
		/// Standard handles captured before a console is attached or allocated, then installed
		/// again afterwards.
		/// </summary>
		private static SafeFileHandle _stdIn;
		private static SafeFileHandle _stdOut;
		private static SafeFileHandle _stdErr;

		/// <summary>
		/// Windows Forms and its dialogs require a single-threaded apartment on the main thread.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.DoEvents();
			Program program = new Program();
			program.Run(args);
			// Environment.Exit ends the process with code 0 even if other foreground threads are
			// still running.
			Environment.Exit(0);
		}

		//**************************************************************************
		private void Run(string[] args)
		{
			// The args array is not consulted; switches and options come from the CommandLine
			// object.
			CommandLine cmdLine = new CommandLine();
			if (cmdLine.ContainsSwitch(Program.CMDLINE_OPTION_NOUI))
				RunNoUI(cmdLine);
			else
				RunUI(cmdLine);
		}

		//**************************************************************************
		private void RunUI(CommandLine cmdLine)
		{
			// Registered first so that exceptions during the rest of startup also reach the crash
			// dialog.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentDomainOnAssemblyLoad);

            PleaseWaitForm pleaseWaitForm = null;
			try
			{
				pleaseWaitForm = new PleaseWaitForm();
				pleaseWaitForm.Show();
				// The component manager is initialized on a worker thread while this thread pumps
				// messages, so the wait form stays responsive. The loop ends when the worker
				// finishes, and the worker may already have relaunched the executable and exited
				// the process.
				Thread workerThread = new Thread(InitializeComponentManager) { Name = "Initialize Component Manager" };
				workerThread.Start();
				while (workerThread.IsAlive)
					Application.DoEvents();
			}
			finally
			{
				if (pleaseWaitForm != null)
					pleaseWaitForm.Close();
			}

			// The culture is applied before the profile dialog so that dialog uses it. An invalid
			// culture name makes CultureInfo throw; the error is shown and Run returns, so Main
			// exits with code 0.
			string stCulture = cmdLine.GetOptionValue(Program.CMDLINE_OPTION_CULTURE);
			if (stCulture != null)
			{
				try
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(stCulture);
					ComponentManager.Singleton.CultureOverride = Thread.CurrentThread.CurrentUICulture;
				}
				catch(Exception exc)
				{
					MessageBox.Show(exc.Message, Program.application, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
			}
			else if (!ComponentManager.Singleton.SameStartupCultureAsOS)
				Thread.CurrentThread.CurrentUICulture = ComponentManager.Singleton.SpecificStartupCulture;

			// Without a profile option the user picks one; cancelling the dialog ends startup.
			string stProfile = cmdLine.GetOptionValue(Program.CMDLINE_OPTION_PROFILE);
			if (stProfile == null)
			{
				SelectProfileDialog dlg = new SelectProfileDialog();
				if (dlg.ShowDialog() != DialogResult.OK)
					return;
				stProfile = dlg.Profile;
			}

			try
			{
				// Any exception from setting the profile name is reported as an invalid profile.
				ComponentManager.Singleton.ActiveProfileName = stProfile;
			}
			catch
			{
				string stMessage = String.Format(Properties.Resources.InvalidProfile, stProfile);
				MessageBox.Show(stMessage, Program.application, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			// The splash is shown first so OnCreateSystemInstances can report progress. Until the
			// splash form's handle exists, status updates are dropped.
			Splasher.Show();
			ComponentManager.Singleton.CreateSystemInstances(new CreateSystemInstancesCallback(OnCreateSystemInstances));

			// This finally shuts the engine down on every exit from here: a failed frame creation,
			// or the normal return after Application.Run.
			try
			{
				Form form = null;
				try
				{
					SystemInstances.Engine.Initialize();
					// The frame is created only after the engine is initialized, and the splash
					// closes only once the frame exists.
					SystemInstances.Engine.Frame = (IFrame)ComponentManager.Singleton.CreateInstance(Program.GUID_FRAME);
					Splasher.Close();
					form = SystemInstances.Engine.Frame.Form;
					form.Activate();
					form.Focus();
					form.BringToFront();
				}
				catch (Exception e)
				{
					String stMessage = String.Format(Properties.Resources.FrameInstantiationFailed, e.Message);
					MessageBox.Show(stMessage, Program.application, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				// Each registered system type is written to standard output as name, GUID and
				// assembly.
				var systemTypes = ComponentManager.Singleton.GetSystemTypes();
				foreach (var sysType in systemTypes)
				{
					Console.WriteLine("System Type: " + sysType.TypeName + ", " + sysType.TypeGuid + ", " +
					                  sysType.AssemblyName);
				}

				// Application.Run blocks until the frame's form is closed.
				if (form != null)
					Application.Run(form);
			}
			finally
			{
				SystemInstances.Engine.Shutdown();
			}
		}

		private static void CurrentDomainOnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			// Only assemblies whose full name contains this marker are logged; other loads are
			// ignored.
			if (args.LoadedAssembly.FullName.Contains("Zallevia"))
				Console.WriteLine("Zallevia Assembly loaded " + args.LoadedAssembly.FullName);
		}

		//**************************************************************************
		private void RunNoUI(CommandLine cmdLine)
		{
			// Console handles are set up before anything writes to Console.
			Program.InitializeConsoleHandles();
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledExceptionNoUI);

			// true selects the console licensing reporter, which writes missing licenses to stderr
			// and exits with code 1.
			bool bNoUi = true;
			this.InitializeComponentManager(bNoUi);

			// Unlike the windowed path, the culture is not stored in CultureOverride, and a bad
			// name exits with code 1.
			string stCulture = cmdLine.GetOptionValue(Program.CMDLINE_OPTION_CULTURE);
			if (stCulture != null)
			{
				try
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(stCulture);
				}
				catch (Exception exc)
				{
					Console.Error.WriteLine(exc.Message);
					System.Environment.Exit(1);
				}
			}
			else if (!ComponentManager.Singleton.SameStartupCultureAsOS)
				Thread.CurrentThread.CurrentUICulture = ComponentManager.Singleton.SpecificStartupCulture;

			// A missing profile is an error here, because there is no dialog to ask for one.
			string stProfile = cmdLine.GetOptionValue(Program.CMDLINE_OPTION_PROFILE);
			if (stProfile == null)
			{
				Console.Error.WriteLine(Properties.Resources.PleaseSpecifyAProfile);
				System.Environment.Exit(1);
			}

			try
			{
				ComponentManager.Singleton.ActiveProfileName = stProfile;
			}
			catch
			{
				string stMessage = String.Format(Properties.Resources.InvalidProfile, stProfile);
				Console.Error.WriteLine(stMessage);
				System.Environment.Exit(1);
				return;
			}

			// A null callback is passed because there is no splash screen to update.
			ComponentManager.Singleton.CreateSystemInstances((CreateSystemInstancesCallback)null);

			try
			{
				// The console message service is installed before Initialize. It receives true
				// unless the textPrompts switch is present.
				try
				{
					((IEngine2)SystemInstances.Engine).SetMessageService((IMessageService)new ConsoleMessageService(!cmdLine.ContainsSwitch(Program.CMDLINE_OPTION_TEXTPROMPTS)));

					// Every message added to storage is echoed to the console by OnMessageAdded.
					SystemInstances.MessageStorage.MessageAdded += OnMessageAdded;

					SystemInstances.Engine.Initialize();

                    Console.CancelKeyPress += Console_CancelKeyPress;
                    try
                    {
                        // Set to false so that Ctrl+C raises CancelKeyPress. Setting this throws
                        // when there is no console input to configure, and the empty catch ignores
                        // that.
                        Console.TreatControlCAsInput = false;
                    }
                    catch
                    {
                    }
                    
                    ((IEngine7)SystemInstances.Engine).ReportConsoleReady();
				}
				catch (Exception e)
				{
					// Any failure is written to stderr, the engine is shut down, and the process
					// exits with code 1.
					string stMessage = String.Format(Properties.Resources.FrameInstantiationFailed, e.Message);
					Console.Error.WriteLine(stMessage);
					SystemInstances.Engine.Shutdown();
					System.Environment.Exit(1);
				}
			}
			finally
			{
				SystemInstances.Engine.Shutdown();
			}
		}

        /// <summary>
        /// The exception thrown here leaves the handler unhandled, so it reaches
        /// OnUnhandledExceptionNoUI, which exits with code 1.
        /// </summary>
        private void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Console.Error.WriteLine("User pressed CTRC-C, shutting down...");

            throw new Exception("User pressed CTRC-C");
        }

        //**************************************************************************
        private static void InitializeConsoleHandles()
		{
			// AttachConsole(-1) joins the parent process's console, and AllocConsole creates one
			// if there is none. The handles captured beforehand are then reinstalled when valid,
			// so redirected streams are not replaced by the console; an invalid captured handle
			// leaves the console's own handle in place.
			Program._stdIn = Kernel32.GetStdHandle(StdHandleType.STD_INPUT_HANDLE);
			Program._stdOut = Kernel32.GetStdHandle(StdHandleType.STD_OUTPUT_HANDLE);
			Program._stdErr = Kernel32.GetStdHandle(StdHandleType.STD_ERROR_HANDLE);
			if (!Kernel32.AttachConsole(-1))
				Kernel32.AllocConsole();

			if (!Program._stdIn.IsInvalid)
				Kernel32.SetStdHandle(StdHandleType.STD_INPUT_HANDLE, Program._stdIn);
			if (!Program._stdOut.IsInvalid)
				Kernel32.SetStdHandle(StdHandleType.STD_OUTPUT_HANDLE, Program._stdOut);
			if (!Program._stdErr.IsInvalid)
				Kernel32.SetStdHandle(StdHandleType.STD_ERROR_HANDLE, Program._stdErr);
		}

		//**************************************************************************
		private void InitializeComponentManager()
		{
			// Parameterless overload so the method fits ThreadStart; it always runs the windowed
			// variant.
			this.InitializeComponentManager(false);
		}

		//**************************************************************************
		private void InitializeComponentManager(bool bNoUi)
		{
			// The new instance is not kept; later code reaches the manager only through
			// ComponentManager.Singleton.
			new ComponentManager5();
			bool bUpdateRequired;

			ILicensingInitializationReporter reporter =
				bNoUi ? (ILicensingInitializationReporter)new NoUiLicensingInitializationReporter()
				      : new LicensingInitializationReporter();

			// The plug-in cache calls the reporter for license checks and sets bUpdateRequired.
			ComponentManager.Singleton.InitializePlugInCache((InitializePlugInCacheCallback)null, reporter, out bUpdateRequired);

			// When an update is required, the command line is rebuilt and the executable is
			// started again, then this process exits with 0. Options come first, then switches,
			// then subjects. For example, profile=Demo plus the noUI switch gives `
			// --profile="Demo" --noUI`. Errors while rebuilding are ignored, so the relaunch may
			// get partial arguments.
			if (bUpdateRequired)
			{
				StringBuilder sb = new StringBuilder();
				try
				{
					CommandLine cmdLine = new CommandLine();
					if (cmdLine.Options != null)
						foreach (string stOption in cmdLine.Options)
							sb.AppendFormat(" --{0}=\"{1}\"", stOption, cmdLine.GetOptionValue(stOption));

					if (cmdLine.Switches != null)
						foreach (string stSwitch in cmdLine.Switches)
							sb.AppendFormat(" --{0}", stSwitch);

					if (cmdLine.Subjects != null)
						foreach (string stSubject in cmdLine.Subjects)
							sb.AppendFormat(" \"{0}\"", stSubject);
				}
				catch (Exception)
				{
				}

				System.Diagnostics.Process.Start(Application.ExecutablePath, sb.ToString());
				Environment.Exit(0);
			}
		}

		//**************************************************************************
		private void OnCreateSystemInstances(PlugInName name, Guid typeGuid, int nCurrentType, int nTotalTypes)
		{
			// Stays empty when no plug-in name is given.
			string stPlugInTitle = String.Empty;
			if (name != null)
			{
				PlugInCache plugInCache = ComponentManager.Singleton.PlugInCache;
				PlugInInformation plugInInfo = plugInCache.GetPlugInInformation(name);
				stPlugInTitle = plugInInfo.Title;
			}

			// For example, 3 and 10 show the third of ten types for the active profile.
			Splasher.SetStatusInfo(
				ComponentManager.Singleton.ActiveProfileName,
				stPlugInTitle,
				nCurrentType,
				nTotalTypes);
		}

		//**************************************************************************
		private void OnUnhandledExceptionNoUI(object sender, UnhandledExceptionEventArgs e)
		{
			// In console mode the manager is notified and the process exits with 1, without any
			// dialog.
			ComponentManager.Singleton.NotifyUnhandledException(e);
			Environment.Exit(1);
		}

		//**************************************************************************
		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ComponentManager.Singleton.NotifyUnhandledException(e);
			Exception exception = (Exception)e.ExceptionObject;

			BugReport bugReport = new BugReport(exception, ComponentManager.Singleton);
			CrashDialog crashDialog = new CrashDialog();
			crashDialog.SetBugReport(bugReport);

			// The bug report is processed only when the dialog returns OK; failures are shown but
			// do not stop the exit.
			if (crashDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					bugReport.Process();
				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.Message, "sySeDoC", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}

			// A restart launches the executing assembly's file with no arguments. The current
			// process still exits with 1 either way.
			if (crashDialog.Restart)
			{
				try
				{
					string stExecutableFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(stExecutableFilePath)
					{
						WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal
					});

				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}

			bugReport.Dispose();
			Environment.Exit(1);
		}

		//**************************************************************************
		private static void OnMessageAdded(IMessageCategory category, IMessage message)
		{
			// For example, a Text message "done" from the script category prints "done" to stdout.
			// A Warning from a category titled "IO" prints "IO: Warning: ..." to stderr.
			if (message.Severity == Severity.Text)
			{
				TypeGuidAttribute attribute;
				if ((attribute = TypeGuidAttribute.FromObject(category)) != null)
					if (Program.GUID_SCRIPTMESSAGECATEGORY.Equals(attribute.Guid))
					{
						Console.WriteLine(message.Text);
						return;
					}
			}
			Console.Error.WriteLine("{0}: {1}: {2}", category.Text, message.Severity, message.Text);
		}
	}

	//*****************************************************************************
	class Splasher
	{
		/// <summary>
		/// Set only once the form's handle exists; until then SetStatusInfo ignores calls.
		/// </summary>
		private static SplashForm _form;
		/// <summary>
		/// Non-null while a splash is running, so a second Show is a no-op and Close without Show
		/// returns at once.
		/// </summary>
		private static Thread _thread;
		// Set once the form's handle exists.
		private static readonly ManualResetEvent _ready = new ManualResetEvent(false);

		//**************************************************************************
		public static void Show()
		{
			if (_thread != null)
				return;

			_thread = new Thread(new ThreadStart(Splasher.ThreadProc));
			// Background so it cannot keep the process alive. STA because it hosts a form.
			_thread.IsBackground = true;
			_thread.SetApartmentState(ApartmentState.STA);
			// Reset before starting so Close waits for this run's form, not an earlier one.
			_ready.Reset();
			_thread.Start();
		}

		//**************************************************************************
		public static void Close()
		{
			if (_thread == null)
				return;
			// Blocks until the form's handle exists, so calling Close right after Show still finds
			// the form.
			_ready.WaitOne();
			try
			{
				// The form belongs to the splash thread, so it must be closed through Invoke.
				// Failures are ignored.
				_form.Invoke(new MethodInvoker(_form.Close));
			}
			catch
			{}
			// Clearing both fields allows Show to start a new splash later.
			_form = null;
			_thread = null;
		}

		//**************************************************************************
		public static void SetStatusInfo(
			string stProfile,
			string stCurrentJob,
			int nCompletedJobs,
			int nTotalJobs)
		{
			if (_form == null)
				return;

			_form.SetStatusInfo(stProfile, stCurrentJob, nCompletedJobs, nTotalJobs);
		}

		//**************************************************************************
		private static void ThreadProc()
		{
			SplashForm form = new SplashForm();
			form.HandleCreated += delegate { _form = form; _ready.Set(); };
			// Runs the splash form's message loop on this thread until Close invokes Close on the
			// form.
			Application.Run(form);
		}
	}

	//*****************************************************************************
	class LicensingInitializationReporter : ILicensingInitializationReporter
	{
		//**************************************************************************
		public bool CheckLicense(PlugInInformation plugInInfo)
		{
			// Returns true only when the first protection field is the dongle marker, fields 1 and
			// 2 parse as firm and product codes, and FindByProductCode returns without throwing.
			// Empty data, parse errors, missing fields and lookup failures all give false. For
			// example, marker, "10", "20" looks up firm 10, product 20.
			if (plugInInfo == null)
				throw new ArgumentNullException("plugInInfo");

			if (plugInInfo.LicenseProtectionData == null)
				throw new ArgumentNullException("plugInInfo.LicenseProtectionData");

			if (plugInInfo.LicenseProtectionData.Length > 0)
			{
				if (plugInInfo.LicenseProtectionData[0] == "CodeMeter")
				{
					try
					{
						uint nFirmCode = UInt32.Parse(plugInInfo.LicenseProtectionData[1]);
						uint nProductCode = UInt32.Parse(plugInInfo.LicenseProtectionData[2]);
						// The found dongle is disposed at once; only a lookup that does not throw
						// counts as licensed.
						using (CodeMeterDongle dongle = CodeMeterDongle.FindByProductCode(nFirmCode, nProductCode, false))
						{
							return true;
						}
					}
					catch
					{
					}
				}
			}

			return false;
		}

		//**************************************************************************
		public bool ReportMissingLicenses(IEnumerable<PlugInInformation> plugInInfos)
		{
			// Dongle entries need five fields: marker, firm code, product code, package label and
			// order code. Entries that are short or unparsable are skipped by the catch. A null
			// sequence still reports an empty list.
			List<RequiredLicenseInfo> missingCodeMeterLicenses = new List<RequiredLicenseInfo>();

			if (plugInInfos != null)
			{
				foreach (PlugInInformation plugInInfo in plugInInfos)
				{
					if (plugInInfo.LicenseProtectionData.Length > 0)
					{
						if (plugInInfo.LicenseProtectionData[0] == "CodeMeter")
						{
							try
							{
								uint nFirmCode = UInt32.Parse(plugInInfo.LicenseProtectionData[1]);
								uint nProductCode = UInt32.Parse(plugInInfo.LicenseProtectionData[2]);
								string stPackageLabel = plugInInfo.LicenseProtectionData[3];
								string stOrderCode = plugInInfo.LicenseProtectionData[4];
								missingCodeMeterLicenses.Add(new RequiredLicenseInfo(
									nFirmCode,
									nProductCode,
									plugInInfo.Title,
									plugInInfo.Description,
									plugInInfo.Company,
									stPackageLabel,
									stOrderCode,
									false));
							}
							catch
							{
							}
						}
					}
				}
			}

			return this.ReportMissingLicences(missingCodeMeterLicenses);
		}

		//**************************************************************************
		protected virtual bool ReportMissingLicences(
			List<RequiredLicenseInfo> missingLicenses)
		{
			// ShowDemo returns true and Continue returns false. Any other result exits the process
			// with code 1.
			MissingLicenseDialog missingLicenseDialog = new MissingLicenseDialog();
			missingLicenseDialog.ShowInTaskbar = true;
			missingLicenseDialog.ShowIcon = true;
			missingLicenseDialog.Initialize(missingLicenses);
			missingLicenseDialog.ShowDialog();
			switch (missingLicenseDialog.Result)
			{
			case MissingLicenseDialogResult.ShowDemo: return true;
			case MissingLicenseDialogResult.Continue: return false;
			default: Environment.Exit(1); return false;
			}
		}
	}

	//*****************************************************************************
	class NoUiLicensingInitializationReporter : LicensingInitializationReporter
	{
		//**************************************************************************
		protected override bool ReportMissingLicences(
			List<RequiredLicenseInfo> missingLicenses)
		{
			// Each license is printed on its own line, and the process exits with code 1 whatever
			// the list holds, even when it is empty.
			foreach (RequiredLicenseInfo mlic in missingLicenses)
				Console.Error.WriteLine(mlic.ToString());

			Environment.Exit(1);
			return false;
		}
	}
}
