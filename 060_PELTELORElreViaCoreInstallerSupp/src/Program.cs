/*
 * Command-line entry point that prints the installer domain manager's assembly or type name for a
 * lone query flag, or else takes four paths and up to two options and has a new AppDomain's
 * manager dump plug-in info. Any failure exits with code 1.
 */
using System;
using System.IO;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CoreInstallerSupport {
	class Program {
		static void Main(string[] args) {
			if (args.Length == 1 && args[0] == "-getAppDomainManagerAssembly") {
				Console.Out.Write(typeof(InstallerAppDomainManager).Assembly.FullName);
				return;
			} else if (args.Length == 1 && args[0] == "-getAppDomainManagerType") {
				Console.Out.Write(typeof(InstallerAppDomainManager).FullName);
				return;
			}
			// Four positional arguments plus at most two options.
			if (args.Length < 4 || args.Length > 6) {
				Console.Error.WriteLine("Wrong number of arguments.");
				Environment.Exit(1);
				return;
			}
			string jobFile = args[0];
			string outFile = args[1];
			string assembly = args[2];
			string resultFile = args[3];
			string[] gacAssemblyPaths = null;
			bool disableReferenceChecks = false;
			for (int i = 4; i < args.Length; ++i) {
				// Only the first use of each option counts; a repeat is reported as invalid, but
				// the run goes on.
				if (gacAssemblyPaths == null && args[i].StartsWith("--gacAssemblyPath=")) {
					// 18 is the length of "--gacAssemblyPath=", so the remainder is a
					// semicolon-separated path list.
					string paths = args[i].Substring(18);
					gacAssemblyPaths = paths.Split(';');
				} else if (!disableReferenceChecks && args[i].Equals("--disableReferenceChecks")) {
					disableReferenceChecks = true;
				} else {
					Console.Error.WriteLine("Invalid option '{0}'", args[i]);
				}
			}
			AppDomain ad = AppDomain.CreateDomain("Installer AppDomain");
			// The `as` cast gives null unless the new domain's manager is an
			// InstallerAppDomainManager.
			InstallerAppDomainManager manager = ad.DomainManager as InstallerAppDomainManager;
			Debug.Assert(manager != null);
			try {
				if (!manager.DumpPlugInInfo(jobFile, outFile, assembly, resultFile, gacAssemblyPaths, disableReferenceChecks)) {
					Environment.Exit(1);
				}
			} catch (Exception e) {
				// An existing result file is left untouched; only a missing one receives the
				// exception message.
				if (!File.Exists(resultFile)) {
					using (StreamWriter sw = new StreamWriter(resultFile))
						sw.WriteLine(e.Message);
				}
				Environment.Exit(1);
			}
		}
	}
}
