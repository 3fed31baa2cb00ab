/*
 * Runs a console tool that accepts one action option plus an optional GAC search path. Each action
 * installs or uninstalls plug-ins, or edits, checks or dumps profiles and type information held by
 * the component manager. InnerMain parses and validates the options and takes a system-wide named
 * mutex so that instances run one at a time. It then initializes a ComponentManager3 and
 * dispatches to at most one action method. Every action reaches shared state through
 * ComponentManager.Singleton, and several change its settings or its active profile. Exit codes
 * are 0 for success, 1 for usage errors and most failures, and 2 mainly for initialization or
 * type-load failures.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using System.Resources;
using System.Xml;




namespace PELTELOR.ElreVia.IPMCLI
{

    /// <summary>
    /// Holds only static members; the static mutex field is shared between InnerMain's setup and
    /// its finally block.
    /// </summary>
    class CommandLineFrontEnd
    {
        /// <summary>
        /// Stays null until every option has been accepted, so returns during parsing skip the
        /// ReleaseMutex call in the finally block.
        /// </summary>
        private static Mutex s_mutex;

        /// <summary>
        /// Supplies the message texts (usage text and error templates), looked up by key from the
        /// Strings resources.
        /// </summary>
        static ResourceManager s_resourceMgr = new ResourceManager(typeof(Strings));

        /// <summary>
        /// The action chosen by the single action option; Unknown remains when no action option was
        /// given, and the dispatch then prints the usage text.
        /// </summary>
        enum Action
        {
            Install,
            Install_DisableReferenceChecks,
            Uninstall,
            File,
            DumpTypes,
            DumpTypesXml,
            DumpPrelim,
            DumpSerializationInfo,
            CleanupProfile,
            CheckRTProt,
            SetStartupCulture,
            AddExtension,
            RemoveExtension,
            AddPlugIn,
            RemovePlugIn,
            CheckProfile,
            ResolveGacReferences,
            Unknown
        }

        /// <summary>
        /// Returns the exit code of the whole run; all parsing finishes before locking and
        /// initialization, so bad options fail at once without waiting on another running instance.
        /// </summary>
        internal static int InnerMain(string[] args)
        {
            Console.WriteLine("Installation and Profile Manager");
            Console.WriteLine("Copyright © 1994-2013 by Northwind Controls. All rights reserved.");
            Console.WriteLine();
            // With no arguments at all the usage text is printed and 1 returned, before any
            // locking or initialization.
            if (args == null || args.Length <= 0)
            {
                Console.WriteLine(s_resourceMgr.GetString("CommandLineUsage"));
                return 1;
            }
            try
            {
                // evaluate command line...
                CommandLine commandLine = new CommandLine();
                // Parse errors reported by CommandLine end the run with exit code 1.
                if (commandLine.HasError)
                {
                    Console.WriteLine(commandLine.Error);
                    return 1;
                }
                string[] switches = commandLine.Switches;
                string[] subjects = commandLine.Subjects;
                string[] options = commandLine.Options;

                // No action accepts subjects; the first one is named in the error and 1 is
                // returned.
                if (subjects != null && subjects.Length > 0 )
                {
                    Console.WriteLine(s_resourceMgr.GetString("UnrecognizedSubject"), subjects[0]);
                    return 1;
                }

                // Value of the single action option, handed unchanged to the chosen action method;
                // whether it is a path, a profile name or a separated list depends on the action.
                string stValue = null;
                Action action = Action.Unknown;
                bool bActionSpecified = false;
                // Only setstartupculture clears this, so every other action runs with a rebuilt
                // plug-in cache.
                bool bEnableInitializePlugInCache = true;
                // Set only by install, idrc, file and resolvegacreferences; these are the only
                // actions that accept gacsearchpath, which is checked after initialization.
                bool bNeedFileCreation = false;
                // Null until gacsearchpath is parsed; a second gacsearchpath option is rejected
                // because this is then non-null.
                string[] gacSearchPathes = null;
                // Options are handled in order; an unrecognized or duplicate option later in the
                // list still returns 1 before any lock is taken.
                foreach (string stOption in options)
                {
                    // Starts true and is cleared only for gacsearchpath, so in practice it marks
                    // an action option; unrecognized options return before it is read.
                    bool bActionIsDisabled = true;

                    // The switch compares the option text exactly as CommandLine returns it; some
                    // actions also have a short alias such as "i", "u", "idrc" or "f".
                    switch (stOption)
                    {
                        // check the known options...
                        // install a plug-in from the specified directory
                        case "i":
                        case "install":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.Install;
                            // disable reference checks when installing < 3.4 plug-ins
                            // this also has the consequence that the compatibility table is updated correctly
                            if (Assembly.GetEntryAssembly().GetName().Version < new Version(3, 4, 0, 0))
                            {
                                action = Action.Install_DisableReferenceChecks;
                            }

                            // Marks install as an action that may be combined with additional GAC
                            // search paths.
                            bNeedFileCreation = true;
                            break;
                        // uninstall a plug-in
                        case "u":
                        case "uninstall":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.Uninstall;
                            break;
                        // force install without checking references
                        case "idrc":
                        case "installdisablereferencechecks":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.Install_DisableReferenceChecks;
                            bNeedFileCreation = true;
                            break;
                        // installation order in the given file
                        case "f":
                        case "file":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.File;
                            bNeedFileCreation = true;
                            break;
                        // dump installed types
                        case "dumptypes":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.DumpTypes;
                            break;
                        case "dumptypesxml":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.DumpTypesXml;
                            break;
                        // check released interfaces and serializable types
                        case "dumpprelim":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.DumpPrelim;
                            break;
                        // check that all released interfaces are implemented by attributing them with a version number
                        case "dumpserializationinfo":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.DumpSerializationInfo;
                            break;
                        case "cleanupprofile":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.CleanupProfile;
                            break;
                        // check that all released plug-ins are built according to runtime protection guidelines
                        case "checkrtprot":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.CheckRTProt;
                            break;
                        // set the startup culture either to same charset as operating system or to a specific culture
                        case "setstartupculture":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.SetStartupCulture;
                            // no need to initialize the plug-in cache!
                            bEnableInitializePlugInCache = false;
                            break;
                        // activate an extension in a profile
                        case "addextension":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.AddExtension;
                            break;
                        // deactivate an extension in a profile
                        case "removeextension":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.RemoveExtension;
                            break;
                        // activate a plug-in in a profile
                        case "addplugin":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.AddPlugIn;
                            break;
                        // deactivate a plug-in in a profile
                        case "removeplugin":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.RemovePlugIn;
                            break;
                        case "checkprofile":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.CheckProfile;
                            break;
                        case "resolvegacreferences":
                            stValue = commandLine.GetOptionValue(stOption);
                            action = Action.ResolveGacReferences;
                            bNeedFileCreation = true;
                            break;
                        // gacsearchpath modifies an action and is not one itself, so it may be
                        // combined with one action option.
                        case "gacsearchpath":
                            if (gacSearchPathes != null)
                            {
                                Console.WriteLine(s_resourceMgr.GetString("MoreThanOneOption"));
                                return 1;
                            }
                            string szAdditionalGacSearchPath = commandLine.GetOptionValue("gacsearchpath");
                            // A missing, empty or whitespace-only value is rejected with exit code
                            // 1.
                            if (String.IsNullOrWhiteSpace(szAdditionalGacSearchPath))
                            {
                                Console.WriteLine(String.Format(s_resourceMgr.GetString("InvalidGACSearchPath"), szAdditionalGacSearchPath));
                                return 1;
                            }
                            // Example: "C:\lib;D:\ext" gives two directories; empty segments from
                            // ";;" or a trailing ";" are kept as empty strings.
                            gacSearchPathes = szAdditionalGacSearchPath.Split(';');
                            bActionIsDisabled = false;
                            break;
                        // Any option not listed above stops parsing immediately with exit code 1.
                        default:
                            // error, unrecognized option...
                            Console.WriteLine(s_resourceMgr.GetString("UnrecognizedOption"), stOption);
                            return 1;
                    }

                    // Example: with install and uninstall given together, install sets
                    // bActionSpecified, then uninstall finds it true and the run ends with 1;
                    // install plus gacsearchpath passes because gacsearchpath contributes false.
                    if (bActionIsDisabled)
                    {
                        if (bActionSpecified)
                        {
                            Console.WriteLine(s_resourceMgr.GetString("MoreThanOneOption"));
                            return 1;
                        }
                    }
                    // OR-ing keeps the flag set once any action option has been seen.
                    bActionSpecified |= bActionIsDisabled;
                }

                // The Global prefix shares the mutex across all sessions on the machine. The
                // creating instance owns it at once, while a later instance blocks in WaitOne
                // until the owner releases it, so instances run one after another.
                s_mutex = new Mutex( true ,"Global\\TorreLorIpm", out bool createdNew);
                if( !createdNew )
                    s_mutex.WaitOne();

                // from here on ip manager behaves more or less like a synchronous dll
                int nResult = InitializeComponentManager(bEnableInitializePlugInCache);
                // A non-zero result (2) from initialization is returned unchanged and no action
                // runs.
                if (nResult != 0)
                {
                    return nResult;
                }

                // add plug-in search path after initializing the component manager
                if (gacSearchPathes != null)
                {
                    // we need an action here that creates file objects
                    // currently we don't see a use case for other actions so we check this here for
                    // robustness
                    if( bNeedFileCreation )
                    {
                        // Added only now because the component manager must already be
                        // initialized; the directories are appended in the given order to the
                        // singleton's install-time GAC search list.
                        foreach (string szDirectory in gacSearchPathes)
                        {
                            ComponentManager.Singleton.AdditionalGacSearchPathesDuringInstall.Add(szDirectory);
                        }
                    }
                    else
                    {
                        // Example: gacsearchpath with uninstall, or with no action at all, ends
                        // here with exit code 1, after initialization has already run.
                        Console.WriteLine(s_resourceMgr.GetString("GacSearchPathInvalidForCommand"));
                        return 1;
                    }
                }
                // Exactly one branch runs and its exit code becomes the result of the run; Unknown
                // means no action option was given and prints the usage text.
                switch (action)
                {
                    case Action.Install:
                        return Install(stValue, false);
                    case Action.Install_DisableReferenceChecks:
                        return Install(stValue, true);
                    case Action.Uninstall:
                        return Uninstall(stValue);
                    case Action.File:
                        return File(stValue);
                    case Action.DumpTypes:
                        return DumpTypes(stValue);
                    case Action.DumpTypesXml:
                        return DumpTypesXml(stValue);
                    case Action.DumpPrelim:
                        return DumpPrelim(stValue);
                    case Action.DumpSerializationInfo:
                        return DumpSerializationInfo(stValue);
                    case Action.CleanupProfile:
                        return CleanupProfile(stValue);
                    case Action.CheckRTProt:
                        return CheckRuntimeProtection(stValue);
                    case Action.SetStartupCulture:
                        return SetStartupCulture(stValue);
                    case Action.AddExtension:
                        return AddExtension(stValue);
                    case Action.RemoveExtension:
                        return RemoveExtension(stValue);
                    case Action.AddPlugIn:
                        return AddPlugIn(stValue);
                    case Action.RemovePlugIn:
                        return RemovePlugIn(stValue);
                    case Action.CheckProfile:
                        return CheckProfile(stValue);
                    case Action.ResolveGacReferences:
                        return ResolveGacReferences(stValue);
                    default:
                        Console.WriteLine(s_resourceMgr.GetString("CommandLineUsage"));
                        return 1;
                }
            }
            finally
            {
                // Runs on every path once the mutex exists, including exceptions thrown by an
                // action, so a waiting instance can continue.
                if( s_mutex != null )
                    s_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Creates a ComponentManager3 and, unless the caller opts out, rebuilds its plug-in cache
        /// with a null callback. Returns 0 on success and 2 on any exception. For a
        /// ReflectionTypeLoadException it also prints, after a blank line, the message of every
        /// loader exception. Later steps reach the manager through ComponentManager.Singleton, not
        /// through this local.
        /// </summary>
        private static int InitializeComponentManager(bool bNeedPlugInCacheInitialization)
        {
            // to initialize...
            ComponentManager3 componentManager = new ComponentManager3();
            // initialize component manager...
            InitializePlugInCacheCallback callback = null;

            try
            {
                // Only setstartupculture clears this flag, so that action runs against a manager
                // whose plug-in cache was not rebuilt.
                if (bNeedPlugInCacheInitialization)
                {
                    // initialize plug-in cache. We need to reinitialize the plug-in cache, because
                    // some of the functions in command line require it (e.g. install)
                    componentManager.InitializePlugInCache(callback );
                }

                return 0;
            }
            catch (ReflectionTypeLoadException ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine();
                foreach (Exception ex1 in ex.LoaderExceptions)
                {
                    Console.WriteLine(ex1.Message);
                }
                return 2;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 2;
            }
        }

        /// <summary>
        /// Asks the singleton to resolve every assembly the plug-in at stValue depends on. The
        /// results are printed in five groups by resolution type: the plug-in itself, extra
        /// interfaces, GAC binaries, failures that exist in the GAC and failures that do not exist.
        /// Any exception gives exit code 2; failures listed in the groups still give 0.
        /// </summary>
        private static int ResolveGacReferences(string stValue)
        {
            string stMainPlugin = stValue;

            ICollection<string> interfaces;
            try
            {
                ICollection<ComponentManager.ReferencedAssembly> referencedAssemblies = ComponentManager.Singleton.ResolvePluginDependencies(stMainPlugin, out interfaces);

                // Each call scans the whole collection again and prints only entries of its own
                // type; entries whose type is none of these five are not printed at all.
                PrintReferences("Main Plugin: {0}", referencedAssemblies, ComponentManager.ReferencedAssembly.AssemblyResolutionType.CurrentPlugIn);
                PrintReferences("Interfaces: {0}", referencedAssemblies, ComponentManager.ReferencedAssembly.AssemblyResolutionType.ExtraInterface);
                PrintReferences("GAC Binaries: {0}", referencedAssemblies, ComponentManager.ReferencedAssembly.AssemblyResolutionType.Gac);
                PrintFailedReferences("Failed (but exist in GAC): {0}", referencedAssemblies, ComponentManager.ReferencedAssembly.AssemblyResolutionType.ResolveFailed_ExistsInGAC);
                PrintFailedReferences("Failed: {0}", referencedAssemblies, ComponentManager.ReferencedAssembly.AssemblyResolutionType.ResolveFailed_DoesNotExist);

                return 0;
            }
            catch( Exception ex )
            {
                Console.WriteLine(ex.Message);
                return 2;
            }
        }

        /// <summary>
        /// Prints the count line, then each matching entry as its full name and its Explanation
        /// text, not the location and related files.
        /// </summary>
        private static void PrintFailedReferences(string stTitle, ICollection<ComponentManager.ReferencedAssembly> references, ComponentManager.ReferencedAssembly.AssemblyResolutionType type)
        {
            PrintCount(stTitle, references, type);
            foreach (ComponentManager.ReferencedAssembly reference in references)
            {
                if (reference.ResolutionType != type)
                    continue;
                Console.WriteLine(String.Format("{0}: {1}", reference.FullName, reference.Explanation));
            }
        }

        /// <summary>
        /// Counts entries whose ResolutionType equals type and writes stTitle as a format string
        /// with that count; example: three GAC entries and "GAC Binaries: {0}" print "GAC Binaries:
        /// 3".
        /// </summary>
        private static void PrintCount(string stTitle, ICollection<ComponentManager.ReferencedAssembly> references, ComponentManager.ReferencedAssembly.AssemblyResolutionType type)
        {
            int n = 0;
            foreach (ComponentManager.ReferencedAssembly reference in references)
            {
                if (reference.ResolutionType != type)
                    continue;
                n++;
            }

            // stTitle needs a {0} placeholder for the count to appear.
            Console.WriteLine(stTitle, n);
        }

        /// <summary>
        /// Prints the count line, then each matching entry as full name and location. Its related
        /// files follow, each indented by three spaces and shown as file type and relative path.
        /// </summary>
        private static void PrintReferences(string stTitle, ICollection<ComponentManager.ReferencedAssembly> references, ComponentManager.ReferencedAssembly.AssemblyResolutionType type)
        {
            PrintCount(stTitle, references, type);

            foreach (ComponentManager.ReferencedAssembly reference in references)
            {
                if (reference.ResolutionType != type)
                    continue;

                Console.WriteLine(String.Format("{0}: {1}", reference.FullName, reference.Location));

                // print additional files like pdb, xml, cmp.config etc
                foreach (ComponentManager.RelatedFile file in reference.RelatedFiles)
                {
                    Console.WriteLine(string.Format("   {0}: {1}", file.Type, file.RelPath));
                }
            }
        }

        /// <summary>
        /// Installs the plug-in at the path in stValue through the singleton. Unresolved assemblies
        /// are allowed when they exist in the GAC, and reference checks are switched off if
        /// requested. Trace output goes through CMTraceListener for the length of the call. Returns
        /// 0 when InstallPlugIn yields plug-in information, 1 when it yields null or throws, and 2
        /// on a ReflectionTypeLoadException.
        /// </summary>
        private static int Install(string stValue, bool bDisableReferenceChecks)
        {
            try
            {
                // Set on every call and reset in finally, so the relaxed mode never outlives a
                // single installation.
                ComponentManager.Singleton.PermitUnresolvedAssembliesIfPresentInGAC = true;

                if (bDisableReferenceChecks)
                {
                    ComponentManager.Singleton.DisableReferenceChecksDuringInstall = true;
                }

                // add log listener
                System.Diagnostics.Trace.Listeners.Add(CMTraceListener.SINGLETON);

                // install the plug-in
                PlugInInformation pii = ComponentManager.Singleton.InstallPlugIn(stValue);
                if (pii != null)
                {
                    Console.WriteLine(s_resourceMgr.GetString("InstallPlugInSucceeded"));
                    return 0;
                }
                else
                {
                    Console.WriteLine(s_resourceMgr.GetString("InstallPlugInFailed"));
                    return 1;
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine();
                foreach (Exception ex1 in ex.LoaderExceptions)
                {
                    Console.WriteLine(ex1.Message);
                }
                return 2;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // restore startup mode
                ComponentManager.Singleton.PermitUnresolvedAssembliesIfPresentInGAC = false;
                // Both flags are reset to false, not to saved earlier values. File calls Install
                // once per line, so without this reset a later plug-in would inherit the previous
                // call's settings. Removing the listener keeps repeated calls from registering it
                // twice.
                ComponentManager.Singleton.DisableReferenceChecksDuringInstall = false;

                // remove log listener
                System.Diagnostics.Trace.Listeners.Remove(CMTraceListener.SINGLETON);
            }
        }
        private static int Uninstall(string stValue)
        {
            try
            {
                PlugInName plg = null;
                // Version strings use dots, so a valid value splits into exactly two parts; a
                // third comma makes the input invalid.
                string[] values = stValue.Split(new char[] { ',' });
                if (values != null && values.Length == 2)
                {
                    try
                    {
                        // Parse errors from Guid or Version are swallowed so they share the single
                        // invalid-name path below.
                        plg = new PlugInName(new Guid(values[0]), new Version(values[1]));
                    }
                    catch
                    {
                    }
                }
                if (plg == null)
                {
                    Console.WriteLine(s_resourceMgr.GetString("InvalidPlugInName"));
                    return 1;
                }

                ComponentManager.Singleton.UninstallPlugIn(plg);
                Console.WriteLine(s_resourceMgr.GetString("UninstallPlugInSucceeded"));
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>The file must be a text file that has to contain a list
        /// of one plug-in installation path per line.</summary>
        private static int File(string stValue)
        {
            // Ends false if any single install failed, but the loop still works through the whole
            // list.
            bool bResult = true;
            // There is no catch here; an exception from opening or reading the list file
            // propagates to the caller.
            using (StreamReader inputReader = new StreamReader(stValue))
            {
                string stInstallPath = inputReader.ReadLine();
                // Every line, including an empty one, is handed to Install as a path; only the end
                // of the stream stops the loop.
                while (stInstallPath != null)
                {
                    Console.WriteLine();
                    Console.WriteLine("{0}...", stInstallPath);
                    // Install is called before && so a previous failure cannot skip it. Example:
                    // results 0, 1, 0 give true, false, false and exit code 1, with all three
                    // installations attempted.
                    bResult = (Install(stInstallPath, false) == 0) && bResult;
                    stInstallPath = inputReader.ReadLine();
                }
            }

            return (bResult ? 0 : 1);
        }
        /// <summary>
        /// Writes a text report of every type in the plug-in cache, each at its newest version, to
        /// the file at stValue, sorted by type name. Types are first gathered into a hashtable
        /// keyed by name, so two type GUIDs with the same name yield one entry, and the one read
        /// later wins. Returns 0, or 1 with the message on any exception; the writer is closed in
        /// finally.
        /// </summary>
        private static int DumpTypes(string stValue)
        {
            // <SUMMARY>
            // - dumps information about all plug-ins in storage folder.
            // - if absolute path exists:
            //   - dumps given information into file
            //   - dumps given information to console
            // </SUMMARY>

            TextWriter tw = null;
            try
            {
                // StreamWriter creates the file at stValue, or overwrites it if it exists.
                tw = new StreamWriter(stValue);
                Debug.Assert(tw != null);

                Hashtable ht = new Hashtable();
                {
                    foreach (Guid type in ComponentManager.Singleton.PlugInCache.GetTypesFast())
                    {
                        // A null result leaves that type out of the report.
                        TypeInformation ti = ComponentManager.Singleton.PlugInCache.GetTypeInformation(type, new NewestVersionConstraint());
                        if (ti != null)
                        {
                            ht[ti.TypeName] = ti;
                        }
                    }
                }
                ArrayList types = new ArrayList(ht.Keys);
                // ArrayList.Sort uses the default comparer, so names come out in culture-sensitive
                // string order.
                types.Sort();

                {
                    foreach (string typeName in types)
                    {
                        // plug-in information...
                        TypeInformation ti = (TypeInformation)ht[typeName];
                        Debug.Assert(ti != null);

                        // first places the first interface on the "Interfaces:" line; each later
                        // one is prefixed with 18 spaces so it lines up under it.
                        bool first = true;
                        ArrayList itfs;

                        tw.WriteLine();
                        tw.WriteLine("--------------------------------------------------------------------------------");
                        tw.WriteLine("Type name:        " + typeName);
                        tw.WriteLine("Type GUID:        " + ti.TypeGuid.ToString("B"));
                        tw.Write("Interfaces:       ");
                        itfs = new ArrayList(ti.ItfTypes);
                        itfs.Sort();
                        foreach (string itf in itfs)
                        {
                            if (first)
                            {
                                tw.WriteLine(itf);
                                first = false;
                            }
                            else
                            {
                                tw.WriteLine("                  " + itf);
                            }
                        }
                        if (ti.SystemItf != null)
                        {
                            tw.WriteLine("System interface: " + ti.SystemItf);
                        }
                        else
                        {
                            tw.WriteLine("System interface: (none)");
                        }
                        // Types not owned by an OwningPlugInComponent get Guid.Empty and no title
                        // or company lines.
                        Guid pigu = ti.OwningComponent is OwningPlugInComponent ? ((OwningPlugInComponent)ti.OwningComponent).PlugInName.Guid : Guid.Empty;
                        tw.WriteLine("PlugIn GUID:      " + pigu.ToString("B"));
                        if (pigu != Guid.Empty)
                        {
                            // Looks up the newest cached version of the owning plug-in, matching
                            // the NewestVersionConstraint used for the type itself.
                            PlugInInformation pi = ComponentManager.Singleton.PlugInCache.GetPlugInInformation(new PlugInName(pigu, new NewestVersionConstraint().FindVersionFast(ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(pigu))));
                            tw.WriteLine("PlugIn title:     " + pi.Title);
                            tw.WriteLine("PlugIn company:   " + pi.Company);
                        }
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                if (tw != null)
                {
                    // Closing in finally flushes whatever was written, so an exception halfway
                    // still leaves a partial report on disk.
                    tw.Close();
                }
            }
        }
        // dumps the types in xml format
        static int DumpTypesXml(string stValue)
        {
            // Uses the same selection and ordering as DumpTypes, written as an indented UTF-8 XML
            // document with a Types root and one Type element per name. Unlike DumpTypes there is
            // no catch, so a write or lookup failure propagates to the caller. A missing system
            // interface leaves out the SystemInterface element instead of writing "(none)".
            using (XmlTextWriter writer = new XmlTextWriter(stValue, System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                // Keyed by type name, so duplicate names collapse to the type information read
                // last.
                Dictionary<string, TypeInformation> types = new Dictionary<string, TypeInformation>();
                foreach (Guid type in ComponentManager.Singleton.PlugInCache.GetTypesFast())
                {
                    TypeInformation ti = ComponentManager.Singleton.PlugInCache.GetTypeInformation(type, new NewestVersionConstraint());
                    if (ti != null)
                    {
                        types[ti.TypeName] = ti;
                    }
                }
                List<string> namesOfTypes = new List<string>(types.Keys);
                // List<string>.Sort also uses the default culture-sensitive comparer, giving the
                // same order as DumpTypes.
                namesOfTypes.Sort();

                writer.WriteStartDocument();
                writer.WriteStartElement("Types");
                foreach (string typeName in namesOfTypes)
                {
                    // plug-in information...
                    writer.WriteStartElement("Type");
                    writer.WriteElementString("Name", typeName);
                    writer.WriteElementString("TypeGUID", types[typeName].TypeGuid.ToString("B"));


                    writer.WriteStartElement("Interfaces");
                    // Reads ItfTypesFast, while DumpTypes reads ItfTypes.
                    List<string> itfs = new List<string>(types[typeName].ItfTypesFast);
                    itfs.Sort();
                    foreach (string itf in itfs)
                    {
                        writer.WriteElementString("Interface", itf);
                    }
                    // Closes Interfaces; a type without interfaces still gets an empty Interfaces
                    // element.
                    writer.WriteEndElement();

                    if (types[typeName].SystemItf != null)
                    {
                        writer.WriteElementString("SystemInterface", types[typeName].SystemItf);
                    }


                    Guid pigu = types[typeName].OwningComponent is OwningPlugInComponent ? ((OwningPlugInComponent)types[typeName].OwningComponent).PlugInName.Guid : Guid.Empty;
                    writer.WriteElementString("PlugInGUID", pigu.ToString("B"));

                    if (pigu != Guid.Empty)
                    {
                        PlugInInformation pi = ComponentManager.Singleton.PlugInCache.GetPlugInInformation(new PlugInName(pigu, new NewestVersionConstraint().FindVersionFast(ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(pigu))));
                        writer.WriteElementString("PlugInTitle", pi.Title);
                        writer.WriteElementString("PlugInCompany", pi.Company);
                    }
                    // Closes the Type element opened for this name.
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return 0;
        }
        /// <summary>
        /// For each profile, makes it active and gathers the public interfaces, enum members,
        /// delegates and classes or structs. These come from the assemblies referenced by the
        /// profile's selected plug-ins. Counts go to the console, and the sorted names lacking the
        /// matching Released attribute go to the file at stValue, one section per profile. The
        /// singleton is left with the last profile active.
        /// </summary>
        private static int DumpPrelim(string stValue)
        {
            TextWriter tw = null;
            try
            {
                tw = new StreamWriter(stValue);
                Debug.Assert(tw != null);

                ProfileList pfl = ComponentManager.Singleton.ProfileList;
                Debug.Assert(pfl != null);

                string[] plfs = pfl.GetProfiles();
                Debug.Assert(plfs != null);

                foreach (string plf in plfs)
                {
                    // Needed because the version constraints below are read from ActiveProfile.
                    ComponentManager.Singleton.ActiveProfileName = plf;

                    tw.WriteLine();
                    tw.WriteLine("--------------------------------------------------------------------------------");
                    tw.WriteLine("Preliminary types in profile '{0}'", plf);
                    tw.WriteLine("--------------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("Checking profile '{0}'...", plf);

                    // initialize hashtables for finding preliminary entities...
                    Hashtable intf = new Hashtable();
                    // The hashtables act as sets, with Types or FieldInfos as keys and null as
                    // values, so an assembly referenced by several plug-ins adds each entity once.
                    // They are recreated for every profile.
                    Hashtable enmb = new Hashtable();
                    Hashtable deles = new Hashtable();
                    Hashtable clss = new Hashtable();
                    // check all types in the types cache and check for undocumented (= not released) types...
                    Guid[] plis = ComponentManager.Singleton.PlugInCache.GetPlugIns();
                    Debug.Assert(plis != null);
                    Console.WriteLine("   {0} plug-ins", plis.Length);
                    foreach (Guid plg in plis)
                    {
                        IEnumerable<Version> plv = ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(plg);
                        Debug.Assert(plv != null);
                        // Plug-ins without a constraint in the active profile are skipped, as are
                        // those with no cached version meeting it.
                        VersionConstraint cns = ComponentManager.Singleton.ActiveProfile.GetVersionConstraint(plg);
                        if (cns != null)
                        {
                            Version ver = cns.FindVersionFast(plv);
                            {
                                if (ver != null)
                                {
                                    PlugInName pin = new PlugInName(plg, ver);
                                    PlugInInformation pii = ComponentManager.Singleton.PlugInCache.GetPlugInInformation(pin);
                                    Debug.Assert(pii != null);
                                    TypeInformation[] tpis = pii.TypeInfos;
                                    Type tp = null;
                                    if (tpis != null)
                                    {
                                        // Takes the first type that GetPlugInType can load and
                                        // stops; its assembly stands for the plug-in's assembly.
                                        // Types that throw are skipped.
                                        foreach (TypeInformation tpi in tpis)
                                        {
                                            try
                                            {
                                                tp = ComponentManager.Singleton.GetPlugInType(tpi.TypeGuid, false);
                                                break;
                                            }
                                            catch { }
                                        }
                                    }
                                    if (tp != null)
                                    {
                                        Assembly tpass = tp.Assembly;
                                        Debug.Assert(tpass != null);
                                        AssemblyName[] tprefs = tpass.GetReferencedAssemblies();
                                        if (tprefs != null)
                                        {
                                            // OK, now check ALL assemblies referenced by the current assembly...
                                            foreach (AssemblyName tpref in tprefs)
                                            {
                                                // Only references without a public key token, that
                                                // is unsigned assemblies, are scanned; signed
                                                // references such as framework assemblies are
                                                // skipped. The plug-in assembly itself is not
                                                // scanned, only what it references.
                                                byte[] pktk = tpref.GetPublicKeyToken();
                                                if (pktk == null || pktk.Length <= 0)
                                                {
                                                    // Assembly.Load or GetTypes can throw, for example a
                                                    // ReflectionTypeLoadException; that ends the whole
                                                    // dump through the outer catch with exit code 1.
                                                    Assembly assm = Assembly.Load(tpref);
                                                    Type[] types = assm != null ? assm.GetTypes() : null;
                                                    if (types != null)
                                                    {
                                                        foreach (Type tptf in types)
                                                        {
                                                            // only public types need to be checked...
                                                            if (tptf.IsPublic)
                                                            {
                                                                if (tptf.IsInterface)
                                                                {
                                                                    intf[tptf] = null;
                                                                }
                                                                else if (tptf.IsEnum)
                                                                {
                                                                    // Each named constant becomes its own entry keyed by
                                                                    // its FieldInfo, so members are checked one by one.
                                                                    string[] names = tptf.GetEnumNames();
                                                                    foreach (string name in names)
                                                                    {
                                                                        FieldInfo field = tptf.GetField(name);
                                                                        enmb[field] = null;
                                                                    }
                                                                }
                                                                else if (typeof(Delegate).IsAssignableFrom(tptf))
                                                                {
                                                                    // The delegate test comes before the class test
                                                                    // because delegate types are also classes and would
                                                                    // otherwise be counted as classes.
                                                                    deles[tptf] = null;
                                                                }
                                                                else if (tptf.IsClass || IsStruct(tptf))
                                                                {
                                                                    // IsStruct adds non-enum, non-primitive value types,
                                                                    // so a public struct is counted among the classes.
                                                                    clss[tptf] = null;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Console.WriteLine("   {0} interfaces total", intf.Count);
                    Console.WriteLine("   {0} enum members total", enmb.Count);
                    Console.WriteLine("   {0} classes total", clss.Count);
                    Console.WriteLine("   {0} delegates total", deles.Count);

                    ArrayList intfr = new ArrayList();
                    ArrayList enmbr = new ArrayList();
                    ArrayList clssr = new ArrayList();
                    ArrayList delesr = new ArrayList();
                    // Only attributes declared directly on the type count, since inherit is false.
                    foreach (Type type in intf.Keys)
                    {
                        object[] comp = type.GetCustomAttributes(typeof(ReleasedInterfaceAttribute), false);
                        if (comp == null || comp.Length == 0)
                        {
                            intfr.Add(type.FullName);
                        }
                    }
                    foreach (FieldInfo fi in enmb.Keys)
                    {
                        object[] comp = fi.GetCustomAttributes(typeof(ReleasedEnumMemberAttribute), false);
                        if (comp == null || comp.Length == 0)
                        {
                            // Example of the name format: an enum Color in namespace N with member
                            // Red is listed as N.Color.Red.
                            enmbr.Add(fi.DeclaringType.FullName + "." + fi.Name);
                        }
                    }
                    foreach (Type type in clss.Keys)
                    {
                        object[] comp = type.GetCustomAttributes(typeof(ReleasedClassAttribute), false);
                        if (comp == null || comp.Length == 0)
                        {
                            clssr.Add(type.FullName);
                        }
                    }
                    foreach (Type type in deles.Keys)
                    {
                        object[] comp = type.GetCustomAttributes(typeof(ReleasedDelegateAttribute), false);
                        if (comp == null || comp.Length == 0)
                        {
                            delesr.Add(type.FullName);
                        }
                    }
                    Console.WriteLine("   {0} interfaces not released", intfr.Count);
                    Console.WriteLine("   {0} enum members not released", enmbr.Count);
                    Console.WriteLine("   {0} classes not released", clssr.Count);
                    Console.WriteLine("   {0} delegates not released", delesr.Count);
                    // Sorting the string names keeps the file order independent of hashtable
                    // order.
                    intfr.Sort();
                    enmbr.Sort();
                    clssr.Sort();
                    delesr.Sort();
                    foreach (string tpnm in intfr)
                    {
                        tw.WriteLine("Interface:   " + tpnm);
                    }
                    foreach (string tpnm in enmbr)
                    {
                        tw.WriteLine("Enum member: " + tpnm);
                    }
                    foreach (string tpnm in clssr)
                    {
                        tw.WriteLine("Class:       " + tpnm);
                    }
                    foreach (string tpnm in delesr)
                    {
                        tw.WriteLine("Delegate:    " + tpnm);
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                if (tw != null)
                {
                    tw.Close();
                }
            }
        }
        /// <summary>
        /// Example: DateTime gives true, while int (primitive) and any enum give false.
        /// </summary>
        private static bool IsStruct(Type type)
        {
            return type.IsValueType && (!type.IsEnum) && (!type.IsPrimitive);
        }

        /// <summary>
        /// For each profile, makes it active and checks every type GUID in the plug-in cache. Types
        /// that load, are neither interface nor enum and implement IArchivable are written to the
        /// file at stValue with their storage versions. A missing IArchivable2, a missing
        /// type-level StorageVersionAttribute, and DefaultSerialization members without their own
        /// StorageVersionAttribute are written as ERROR lines. Returns 0 even when ERROR lines were
        /// written; 1 only on an exception.
        /// </summary>
        private static int DumpSerializationInfo(string stValue)
        {
            TextWriter tw = null;
            try
            {
                tw = new StreamWriter(stValue);
                Debug.Assert(tw != null);

                ProfileList pfl = ComponentManager.Singleton.ProfileList;
                Debug.Assert(pfl != null);

                string[] plfs = pfl.GetProfiles();
                Debug.Assert(plfs != null);

                foreach (string plf in plfs)
                {
                    ComponentManager.Singleton.ActiveProfileName = plf;

                    tw.WriteLine();
                    tw.WriteLine("--------------------------------------------------------------------------------");
                    tw.WriteLine("Serialization information in profile '{0}'", plf);
                    tw.WriteLine("--------------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("Checking profile '{0}'...", plf);

                    // The array holds type GUIDs, each checked below.
                    Guid[] plis = ComponentManager.Singleton.PlugInCache.GetTypes();
                    Debug.Assert(plis != null);
                    Console.WriteLine("   {0} types", plis.Length);
                    foreach (Guid typ in plis)
                    {
                        // get type...
                        Type tp = null;
                        // Any failure to resolve or inspect the type is swallowed by the catch
                        // below, and that GUID is skipped without a line in the file.
                        try
                        {
                            tp = ComponentManager.Singleton.InstanceFactory.GetPlugInType(typ, null, true);
                            if (tp == null)
                            {
                                continue;
                            }
                            // interfaces and enums can't be checked Don't do it...
                            if (tp.IsInterface || tp.IsEnum)
                            {
                                continue;
                            }
                            // A type lacking IArchivable2 is reported only if it still implements
                            // IArchivable.
                            if (!typeof(IArchivable).IsAssignableFrom(tp))
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }

                        tw.WriteLine();
                        tw.WriteLine("Type: {0} ({1})", typ, tp.FullName);

                        // check IArchivable2...
                        if (!typeof(IArchivable2).IsAssignableFrom(tp))
                        {
                            tw.WriteLine("   ERROR: This type does not implement IArchivable2!");
                        }

                        // check StorageVersion attribute...
                        object[] ca = tp.GetCustomAttributes(typeof(StorageVersionAttribute), false);
                        // Takes the first StorageVersionAttribute declared directly on the type,
                        // since inherit is false.
                        StorageVersionAttribute sa = ca != null && ca.Length > 0 ? ca[0] as StorageVersionAttribute : null;
                        if (sa != null)
                        {
                            tw.WriteLine("   StorageVersion: {0}", sa.VersionRangeList);
                        }
                        else
                        {
                            tw.WriteLine("   ERROR: This type does not have the StorageVersionAttribute!");
                        }

                        // now check all the serializable members of this type...
                        MemberInfo[] members = tp.GetMembers(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                        // The list holds the type's own public and non-public instance members
                        // plus inherited public and protected ones, but not private members
                        // declared in base classes.
                        foreach (MemberInfo member in members)
                        {
                            object[] dsa = member.GetCustomAttributes(typeof(DefaultSerializationAttribute), false);
                            DefaultSerializationAttribute d = dsa != null && dsa.Length > 0 ? dsa[0] as DefaultSerializationAttribute : null;
                            if (d != null)
                            {
                                // Prints the serialized value name from the attribute, with the
                                // member name in parentheses.
                                tw.WriteLine("      Element: {0} ({1})", d.ValueName, member.Name);

                                object[] mca = member.GetCustomAttributes(typeof(StorageVersionAttribute), false);
                                StorageVersionAttribute msa = mca != null && mca.Length > 0 ? mca[0] as StorageVersionAttribute : null;
                                if (msa != null)
                                {
                                    tw.WriteLine("         StorageVersion: {0}", msa.VersionRangeList);
                                }
                                else
                                {
                                    tw.WriteLine("         ERROR: This member does not have the StorageVersionAttribute!");
                                }
                            }
                        }
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                if (tw != null)
                {
                    tw.Close();
                }
            }
        }
        /// <summary>
        /// Runs the ComponentManager3 profile check on the profile named stValue, with a
        /// CleanupProfileReporter built for that same profile, then saves the profile back under
        /// the same name. Any other manager type is refused with exit code 1 before the profile is
        /// read.
        /// </summary>
        private static int CleanupProfile(string stValue)
        {
            if (!(ComponentManager.Singleton is ComponentManager3))
            {
                Console.WriteLine("This operation can only be performed with ComponentManager3");
                return(1);
            }

            try
            {
                Profile profile = ComponentManager.Singleton.ProfileList.GetProfile(stValue );
                Debug.Assert(profile != null);
                ((ComponentManager3)ComponentManager.Singleton).CheckProfile(profile, new CleanupProfileReporter(profile));
                // Writes the profile object as it stands after the check.
                ComponentManager.Singleton.ProfileList.SaveProfile(stValue, profile);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// For every cached plug-in of which the profile named stValue selects a version, loads the
        /// plug-in assembly from its code base. It then checks two assembly attributes: a
        /// DebuggableAttribute whose DebuggingFlags equal None, and a SuppressIldasmAttribute. Each
        /// missing attribute prints a line and sets the result to 1, but checking goes on over all
        /// plug-ins; an exception stops it with 1.
        /// </summary>
        static int CheckRuntimeProtection(string stValue)
        {
            try
            {
                Profile profile = ComponentManager.Singleton.ProfileList.GetProfile(stValue);
                Debug.Assert(profile != null);
                bool bError = false;
                foreach (Guid plgGuid in ComponentManager.Singleton.PlugInCache.GetPlugInsFast())
                {
                    VersionConstraint constraint = profile.GetVersionConstraint(plgGuid);
                    if (constraint != null)
                    {
                        IEnumerable<Version> available = ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(plgGuid);
                        // The version is chosen by the named profile passed in, not by the active
                        // profile.
                        Version version = constraint.FindVersionFast(available);
                        if (version != null)
                        {
                            PlugInName plgName = new PlugInName(plgGuid, version);
                            PlugInInformation pii = ComponentManager.Singleton.PlugInCache.GetPlugInInformation(plgName);
                            Debug.Assert(pii != null);
                            // we need to use reflection for retrieving the path to the plug-in assembly...
                            FieldInfo field = pii.GetType().GetField("_stCodeBase", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            Debug.Assert(field != null);
                            string stCodeBase = (string)field.GetValue(pii);
                            // now we can load the plug-in assembly...
                            Assembly assembly = Assembly.LoadFrom(stCodeBase);
                            object[] acas = assembly.GetCustomAttributes(false);
                            bool bCheckDebuggableAttribute = false, bCheckSuppressIldasmAttribute = false;
                            foreach (object ca in acas)
                            {
                                if (ca is DebuggableAttribute)
                                {
                                    // A DebuggableAttribute with any debugging mode set, or no
                                    // such attribute at all, counts as missing; example:
                                    // DebuggingModes.Default leaves the flag false.
                                    if (((DebuggableAttribute)ca).DebuggingFlags == DebuggableAttribute.DebuggingModes.None)
                                    {
                                        bCheckDebuggableAttribute = true; // ok
                                        continue;
                                    }
                                }
                                else if (ca is SuppressIldasmAttribute)
                                {
                                    bCheckSuppressIldasmAttribute = true; // ok
                                    continue;
                                }
                            }
                            if (!bCheckDebuggableAttribute)
                            {
                                Console.WriteLine("The plug-in assembly '{0}' does not contain the correct DebuggableAttribute", assembly.FullName);
                                bError = true;
                            }
                            if (!bCheckSuppressIldasmAttribute)
                            {
                                Console.WriteLine("The plug-in assembly '{0}' does not contain a SuppressIldasmAttribute", assembly.FullName);
                                bError = true;
                            }
                        }
                    }
                }
                // Exit code 1 when any plug-in lacked either attribute.
                return bError ? 1 : 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Stores the startup culture setting on the singleton: "default" selects the operating
        /// system culture, and any other value is taken as a culture name such as de-DE. This is
        /// the one action that runs without a rebuilt plug-in cache.
        /// </summary>
        private static int SetStartupCulture(string stValue)
        {
            try
            {
                // The comparison is exact and case-sensitive; "default" only sets
                // SameStartupCultureAsOS and leaves SpecificStartupCulture as it was.
                if (stValue == "default")
                {
                    // same charset as operating system
                    ComponentManager.Singleton.SameStartupCultureAsOS = true;
                }
                else
                {
                    // fixed language and culture
                    CultureInfo ci = new CultureInfo(stValue);
                    // The CultureInfo is built before either setting changes, so an unknown
                    // culture name throws, leaves both settings untouched and returns 1.
                    ComponentManager.Singleton.SameStartupCultureAsOS = false;
                    ComponentManager.Singleton.SpecificStartupCulture = ci;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
        /// <summary>
        /// Expects stValue as profile name, plug-in GUID and version separated by semicolons, for
        /// example a profile name, a braced GUID and 2.1.0.0. Pins the plug-in to exactly that
        /// version in the profile, marks it as an extension and saves the profile. Fewer than three
        /// parts, an unparsable GUID or version, or any failure in the profile list prints the
        /// message and returns 1; extra parts are ignored.
        /// </summary>
        static int AddExtension(string stValue)
        {
            try
            {
                string[] splitted = stValue.Split(new char[] { ';' });
                string stPfName = splitted[0];
                Guid plgGuid = new Guid(splitted[1]);
                Version plgVer = new Version(splitted[2]);
                Profile pf = ComponentManager.Singleton.ProfileList.GetProfile(stPfName);
                pf.SetVersionConstraint(plgGuid, new ExactVersionConstraint(plgVer));
                pf.SetExtension(plgGuid, true);
                ComponentManager.Singleton.ProfileList.SaveProfile(stPfName, pf);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
        /// <summary>
        /// Expects the profile name and plug-in GUID separated by a semicolon. Clears the plug-in's
        /// version constraint by setting it to null, turns off its extension flag and saves.
        /// Missing parts or a bad GUID give exit code 1.
        /// </summary>
        static int RemoveExtension(string stValue)
        {
            try
            {
                string[] splitted = stValue.Split(new char[] { ';' });
                string stPfName = splitted[0];
                Guid plgGuid = new Guid(splitted[1]);
                Profile pf = ComponentManager.Singleton.ProfileList.GetProfile(stPfName);
                pf.SetVersionConstraint(plgGuid, null);
                pf.SetExtension(plgGuid, false);
                ComponentManager.Singleton.ProfileList.SaveProfile(stPfName, pf);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
        /// <summary>
        /// Same input and steps as AddExtension, but the extension flag is left untouched, so the
        /// plug-in is pinned to exactly that version without being marked as an extension.
        /// </summary>
        static int AddPlugIn(string stValue)
        {
            try
            {
                string[] splitted = stValue.Split(new char[] { ';' });
                string stPfName = splitted[0];
                Guid plgGuid = new Guid(splitted[1]);
                Version plgVer = new Version(splitted[2]);
                Profile pf = ComponentManager.Singleton.ProfileList.GetProfile(stPfName);
                pf.SetVersionConstraint(plgGuid, new ExactVersionConstraint(plgVer));
                ComponentManager.Singleton.ProfileList.SaveProfile(stPfName, pf);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
        /// <summary>
        /// Same input as RemoveExtension, but only the version constraint is cleared; the extension
        /// flag is left as it is.
        /// </summary>
        static int RemovePlugIn(string stValue)
        {
            try
            {
                string[] splitted = stValue.Split(new char[] { ';' });
                string stPfName = splitted[0];
                Guid plgGuid = new Guid(splitted[1]);
                Profile pf = ComponentManager.Singleton.ProfileList.GetProfile(stPfName);
                pf.SetVersionConstraint(plgGuid, null);
                ComponentManager.Singleton.ProfileList.SaveProfile(stPfName, pf);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
        /// <summary>
        /// Lists each plug-in GUID entry of the profile named stValue as OK or MISSING, followed by
        /// its title and its version constraint in brackets, then the number of errors. An entry is
        /// MISSING when it has no constraint, when the cache knows no versions of it, or when no
        /// cached version meets the constraint. Returns 1 if any entry is missing, else 0.
        /// </summary>
        private static int CheckProfile(string stValue)
        {
            try
            {
                int errorCount = 0;
                Profile profile = ComponentManager.Singleton.ProfileList.GetProfile(stValue);
                foreach (Guid plc in profile.GetEntries() )
                {
                    VersionConstraint uic = profile.GetVersionConstraint(plc);
                    IEnumerable<Version> versions = ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(plc);
                    Version pic = uic != null && versions != null ? uic.FindVersionFast(versions) : null;
                    if (pic == null)
                    {
                        // The title falls back to the braced GUID and is replaced by the title of
                        // the first cached version that has plug-in information.
                        string title = plc.ToString("B");
                        if (versions != null)
                        {
                            foreach (Version version in versions)
                            {
                                PlugInName pin = new PlugInName(plc, version);
                                PlugInInformation pii = ComponentManager.Singleton.PlugInCache.GetPlugInInformation(pin);
                                if (pii != null)
                                {
                                    title = pii.Title;
                                    break;
                                }
                            }
                        }
                        // String concatenation prints a null constraint as an empty pair of
                        // brackets; otherwise the constraint's ToString text appears.
                        Console.WriteLine("MISSING " + title + " [" + uic + "]");
                        errorCount++;
                    }
                    else
                    {
                        string title = plc.ToString("B");
                        PlugInName pin = new PlugInName(plc, pic);
                        PlugInInformation pii = ComponentManager.Singleton.PlugInCache.GetPlugInInformation(pin);
                        if (pii != null)
                        {
                            title = pii.Title;
                        }
                        Console.WriteLine("OK      " + title + " [" + uic + "]");
                    }
                }

                Console.WriteLine();
                Console.WriteLine(errorCount + " error(s) found.");
                // Example: two OK entries and one MISSING entry print "1 error(s) found." and
                // return 1.
                return errorCount > 0 ? 1 : 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
