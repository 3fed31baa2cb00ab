/*
 * Entry point of the visual styles editor, which starts up in a fixed order. On a worker thread it
 * creates the component manager and checks the plug-in cache, while a wait window animates; if the
 * cache is out of sync, it restarts the executable with the same command line. It then applies the
 * startup culture and activates the embedded editor profile. Next it creates the system instances
 * behind a splash screen, installs MessageService and initializes the engine. Only if that
 * succeeds does it run MainForm, then saves window and dialog states and shuts the engine down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Common;

namespace PELTELOR.VisualStylesEditor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.SetShadowCopyFiles();

            TD.SandDock.SandDockManager.ActivateProduct("YOUR-SANDDOCK-LICENSE-KEY");
            // Visual styles and text rendering must be set before the first window is created,
            // which happens with the wait window shown next.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            RunVisualStylesEditor();
        }

        private static void RunVisualStylesEditor()
        {
            InitComponentManager();

            // On failure an error has already been shown, and the editor ends without running the
            // main form or shutting the engine down.
            if (!InitProfileAndSystemInstances())
            {
                return;
            }

            RunApplication();

            SystemInstances.Engine.Shutdown();
        }

        private static bool InitProfileAndSystemInstances()
        {
            SplashForm sf = null;
            try
            {
                {
                    // The UI culture is switched before any resources are loaded, so the splash,
                    // messages and forms use the startup culture chosen in the component manager.
                    if (!ComponentManager.Singleton.SameStartupCultureAsOS)
                    {
                        Thread.CurrentThread.CurrentUICulture = ComponentManager.Singleton.SpecificStartupCulture;
                    }

                    using (Stream profileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PELTELOR.VisualStylesEditor.Resources.Visual Styles Editor.profile"))
                    {
                        Profile profile = Profile.FromStream(profileStream);
                        ComponentManager.Singleton.SetActiveProfile("Visual Styles Editor", profile);
                    }

                    sf = new SplashForm();
                    sf.Show();

                    // The splash's ShowProgress is passed as the progress callback while the
                    // system instances are created.
                    ComponentManager.Singleton.CreateSystemInstances(new CreateSystemInstancesCallback(sf.ShowProgress));

                    // The editor's message service is installed only on engines implementing
                    // IEngine2, and before Initialize is called.
                    IEngine2 engine2 = SystemInstances.Engine as IEngine2;
                    if (engine2 != null)
                    {
                        engine2.SetMessageService(new MessageService());
                    }

                    SystemInstances.Engine.Initialize();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in these steps is reported with the exception's message and ends
                // startup; the finally block still closes the splash.
                var msg = string.Format(Properties.Resources.CannotStartVisualStylesEditor, ex.Message);
                MessageBox.Show(msg, "Visual Styles Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // Close the splash
                if (sf != null)
                {
                    // The splash is closed, on both the success and the failure path.
                    sf.Close();
                }
            }
        }

        private static void InitComponentManager()
        {
            PleaseWaitForm pwf = null;
            try
            {
                pwf = new PleaseWaitForm();
                pwf.Show();

                // The manager is created on a worker thread while this thread keeps calling
                // DoEvents, so the wait window stays responsive and its timer animates; the loop
                // ends once the thread has finished.
                Thread initThread = new Thread(InitializeComponentManager);
                initThread.Name = "Initialize Component Manager";
                initThread.Start();

                while (initThread.IsAlive)
                {
                    Application.DoEvents();
                }
            }
            finally
            {
                if (pwf != null)
                {
                    pwf.Close();
                }
            }
        }

        private static void RunApplication()
        {
            MainForm form = new MainForm();

            // Restore dialog states (Common dialog and dockables states)
            OptionsHelper.LoadDialogStates();

            // Restore the main form position
            Guid guidOfFormPosition = new Guid("{DBFCEE75-B0B9-4f77-AF1B-E2E61D244832}");
            // The same GUID is used to store the position after the message loop, so restoring and
            // storing refer to one saved state.
            DialogHelper.RestoreStateWithPosition(form, guidOfFormPosition);

            // Activate the main form when loading
            form.Activate();
            form.BringToFront();

            // This will initiate the message pump
            Application.Run(form);

            // Store main form position
            DialogHelper.StoreState(form, guidOfFormPosition);

            // Store the options that were only stored for the current session
            OptionsHelper.SaveDialogStates();
        }

        private static void InitializeComponentManager()
        {
            // The new instance is not kept here; the following code reaches it through
            // ComponentManager.Singleton.
            new ComponentManager();

            // This call checks whether the plugin cache and the current installation are in sync.
            bool instancesNeedsRecreating;
            ComponentManager.Singleton.InitializePlugInCache(null, out instancesNeedsRecreating);
            if (instancesNeedsRecreating)
            {
                // Rebuilds the command line from the parsed options, then switches, then subjects,
                // e.g. option lang=de, switch verbose and subject a.xml give --lang="de" --verbose
                // "a.xml".
                StringBuilder buffer = new StringBuilder();
                // If reading the command line fails, the restart still happens with whatever
                // arguments were collected so far.
                try
                {
                    CommandLine commandLine = new CommandLine();
                    if (commandLine.Options != null)
                        foreach (string key in commandLine.Options)
                            buffer.AppendFormat(" --{0}=\"{1}\"", key, commandLine.GetOptionValue(key));
                    if (commandLine.Switches != null)
                        foreach (string key in commandLine.Switches)
                            buffer.AppendFormat(" --{0}", key);
                    if (commandLine.Subjects != null)
                        foreach (string subject in commandLine.Subjects)
                            buffer.AppendFormat(" \"{0}\"", subject);
                }
                // Intentionally eating any exceptions
                catch
                {
                }

                // A new instance of the executable starts with the rebuilt arguments, and this
                // process ends with exit code 0. Because Exit ends the whole process, the wait
                // loop in InitComponentManager never completes.
                Process.Start(Application.ExecutablePath, buffer.ToString());
                Environment.Exit(0);
            }
        }
    }
}
