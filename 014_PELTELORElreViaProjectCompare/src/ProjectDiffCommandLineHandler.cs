/*
 * Runs a project comparison requested on the command line once the engine's UI is ready.
 * Construction subscribes to the component manager's all-instances-created event, whose handler
 * swaps itself for a one-shot subscription to the engine's UIReady event, and only then is the
 * command line read. With the compare switch and at least two subjects, it opens the first subject
 * as the primary project, with version selection forced and some open-time messages routed through
 * a filtering message service. It then runs the compare command against the second subject with
 * three ignore flags. Switches and options come from the engine's command line manager when the
 * engine offers one, otherwise from a new CommandLine.
 */
namespace PELTELOR.ElreVia.ProjectCompare
{
    using System;
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Commands;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Utilities;

    /// <summary>
    /// Handles command line of project compare.
    /// </summary>
    [TypeGuidAttribute("{95365FC1-129A-4d26-8695-1B65EB086B70}")]
    [SystemInterface("PELTELOR.ElreVia.ProjectCompare.ProjectDiffCommandLineHandler")]
    public class ProjectDiffCommandLineHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectDiffCommandLineHandler"/> class.
        /// </summary>
        public ProjectDiffCommandLineHandler()
        {
            // Nothing engine-related is touched here; the work waits until every system instance
            // exists, so SystemInstances.Engine is read only later.
            ComponentManager.Singleton.AllSystemInstancesCreated += new EventHandler(this.OnAllSystemInstancesCreated);
        }

        /// <summary>
        /// Called after all system instances have been created.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Ignored.</param>
        private void OnAllSystemInstancesCreated(object sender, EventArgs e)
        {
            // Removing a newly created delegate works because delegates with the same target and
            // method compare equal; this makes the handler run only once.
            ComponentManager.Singleton.AllSystemInstancesCreated -= new EventHandler(this.OnAllSystemInstancesCreated);
            SystemInstances.Engine.UIReady += this.OnEngineUIReady;
        }

        /// <summary>
        /// Handles the command line switch compare by opening the first given project and comparing it with the second one.
        /// </summary>
        private void OnEngineUIReady()
        {
            try
            {
                // Unsubscribing first keeps this handler one-shot even if a later step throws into
                // the catch below.
                SystemInstances.Engine.UIReady -= this.OnEngineUIReady;

                // Without the compare switch nothing else happens, so these defaults make a start
                // without that switch do nothing here.
                bool compare = false;
                string[] subjects = new string[0];
                // Engines implementing IEngine9 supply already parsed switches and subjects;
                // otherwise a new CommandLine instance is asked for them.
                if (SystemInstances.Engine is IEngine9)
                {
                    IEngine9 engine = SystemInstances.Engine as IEngine9;
                    compare = engine.CommandLineManager.HasSwitch("compare");
                    subjects = engine.CommandLineManager.Subjects;
                }
                else
                {
                    CommandLine commandLine = new CommandLine();
                    compare = commandLine.ContainsSwitch("compare");
                    subjects = commandLine.Subjects;
                }

                if (compare)
                {
                    // subjects[0] is the project to open and subjects[1] is what it is compared
                    // with; any further subjects are ignored.
                    if (subjects.Length >= 2)
                    {
                        // Suppress CompatibilitySelectionDialog here:
                        if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.VersionCompatibilityManager.IVersionCompatibilityManager).FullName))
                        {
                            PELTELOR.ElreVia.VersionCompatibilityManager.IVersionCompatibilityManager versionCompatibilityManager = (PELTELOR.ElreVia.VersionCompatibilityManager.IVersionCompatibilityManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.VersionCompatibilityManager.IVersionCompatibilityManager).FullName);
                            versionCompatibilityManager.SetVersionSelectionMode(PELTELOR.ElreVia.VersionCompatibilityManager.VersionSelectionMode.Always);
                        }

                        // Suppress message boxes of OpenProject method:
                        IEngine2 engine2 = (IEngine2)SystemInstances.Engine;
                        // The current service is handed to the filter together with the message
                        // names, and the filter is then installed on the engine in its place.
                        IMessageService messageService = engine2.MessageService;
                        List<string> methodNames = new List<string>();
                        methodNames.Add("OneOrMoreLibrariesFailedToLoad");
                        methodNames.Add("LossOfDataWarning");
                        methodNames.Add("LossOfDataWarning2");
                        methodNames.Add("UnserializableDataError");
                        methodNames.Add("UnserializableDataError2");
                        methodNames.Add("ProjectAlreadyReleased");
                        engine2.SetMessageService(new FilteringMessageService(messageService, methodNames));

                        // Open project:
                        SystemInstances.Engine.Projects.OpenProject(subjects[0], new Guid[] { ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel });

                        // The same GUID both creates the command instance and identifies the
                        // command for ICommandManager2.ExecuteCommand.
                        Guid commandGuid = new Guid("{2ACA1CFD-C5B0-420f-904E-96EE3754D8F4}");
                        IStandardCommand cmd = (IStandardCommand)ComponentManager.Singleton.CreateInstance(commandGuid);
                        // Flags travel as text and are not validated here; an option absent from
                        // the command line (GetOption returns null) keeps "false". For example,
                        // with only ignorecomments given the value "true", the arguments become
                        // FILE, subjects[1], "false", "true", "false".
                        string ignoreWhitespace = "false";
                        string ignoreComments = "false";
                        string ignoreProperties = "false";
                        string value = GetOption(SystemInstances.Engine, "ignorewhitespace");
                        if (value != null)
                        {
                            ignoreWhitespace = value;
                        }

                        value = GetOption(SystemInstances.Engine, "ignorecomments");
                        if (value != null)
                        {
                            ignoreComments = value;
                        }

                        value = GetOption(SystemInstances.Engine, "ignoreproperties");
                        if (value != null)
                        {
                            ignoreProperties = value;
                        }

                        // Both branches pass the same five arguments in the same order: the
                        // literal FILE, the second subject, then the whitespace, comment and
                        // property flags.
                        if (SystemInstances.Engine.CommandManager is ICommandManager2)
                        {
                            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(commandGuid, "FILE", subjects[1], ignoreWhitespace, ignoreComments, ignoreProperties);
                        }
                        else
                        {
                            cmd.ExecuteBatch(new[] { "FILE", subjects[1], ignoreWhitespace, ignoreComments, ignoreProperties });
                        }
                    }
                    else
                    {
                        // Reached when compare is given with fewer than two subjects; nothing is
                        // opened.
                        SystemInstances.Engine.MessageService.Error(Properties.Resources.CompareCmdLineSwitchNeedsTwoSubjects);
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure from reading the command line, opening the project or running the
                // compare command is reported by its message only and is not rethrown.
                SystemInstances.Engine.MessageService.Error(exception.Message);
            }
        }

        /// <summary>
        /// Gets the value of a command line option.
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <param name="stOptionName">Name of the command line option.</param>
        /// <returns>Its value or null.</returns>
        private string GetOption(IEngine engine, string stOptionName)
        {
            // With IEngine9 the option comes from its command line manager; otherwise each call
            // builds a new CommandLine to look it up.
            IEngine9 engine9 = engine as IEngine9;
            if (engine9 != null)
            {
                return engine9.CommandLineManager.GetOption(stOptionName);
            }

            // Support of older engine versions.
            CommandLine commandLine = new CommandLine();
            return commandLine.GetOptionValue(stOptionName);
        }
    }
}
