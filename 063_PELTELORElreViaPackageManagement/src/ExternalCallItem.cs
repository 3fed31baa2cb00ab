/*
 * Describes a package step that runs an external program, with one optional program for
 * installation and one for uninstallation, each read from an Installation or Uninstallation child
 * element into a ProcessInfo. The installer framework calls CreateTarget or OverwriteTarget to run
 * the installation program and DeleteTarget to run the uninstallation program, and all three go
 * through Execute. Execute expands environment variables in the file name and arguments using the
 * shared _env, starts the process and waits for it to end. It then maps the exit code onto the
 * ProcessInfo's Exits list and throws when that code counts as an error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace PELTELOR.ElreVia.PackageManagement
{
	internal class ExternalCallItem : AbstractItem, IExternalCallItem2
	{
		/// <summary>
		/// Environment used by Execute to expand variables in FileName and Arguments; the
		/// parameterless constructor supplies a default EnvironmentImpl.
		/// </summary>
		private IEnvironment _env;

		#region Konstruktoren

		/// <summary>
		/// Both program blocks are optional, so an item may have only one of them or neither; a
		/// missing block leaves its property null and that step does nothing.
		/// </summary>
		internal ExternalCallItem(IEnvironment env, XmlElement element, Package package)
		{
			if (env == null)
				throw new ArgumentNullException("env");
			if (element == null)
				throw new ArgumentNullException("element");
			this._env = env;

			XmlHelper.CheckAllowedElementsNoAttributes(element, "Installation", "Uninstallation", "Annotation");

			XmlElement elemInstallation = XmlHelper.GetOptionalSingleElement(element, "Installation");
			if (elemInstallation != null)
				this.Installation = new ProcessInfo(elemInstallation, package);

			XmlElement elemUninstallation = XmlHelper.GetOptionalSingleElement(element, "Uninstallation");
			if (elemUninstallation != null)
				this.Uninstallation = new ProcessInfo(elemUninstallation, package);

			// Annotation is optional and is stored in the base class field.
			this._stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}

		internal ExternalCallItem()
		{
			this._env = new EnvironmentImpl();
		}

		#endregion

		#region IExternalCallItem Member

		[Browsable(true)]
		[TypeConverter(typeof(ProcessInfoConverter))]
		public IProcessInfo Installation { get; set; }

		[Browsable(true)]
		[TypeConverter(typeof(ProcessInfoConverter))]
		public IProcessInfo Uninstallation { get; set; }

		#endregion

		#region AbstractItem-Members

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.ExternalCallItem; }
		}

		public override string GetKindText()
		{
			return Properties.Resources.ExternalCallItem;
		}

		/// <summary>
		/// Shows only the file name of the installation program, or of the uninstallation program
		/// when there is no installation block, without its folder or arguments.
		/// </summary>
		public override string GetDataText()
		{
			if (this.Installation != null)
				return System.IO.Path.GetFileName(this.Installation.FileName);
			if (this.Uninstallation != null)
				return System.IO.Path.GetFileName(this.Uninstallation.FileName);
			return string.Empty;
		}

		#endregion

		#region IContainerObject Member

		public bool AcceptsChild(object child)
		{
			return false;
		}

		public void AddObject(object obj)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Compares by reference, so only the same ProcessInfo instance is cleared; any other
		/// object is ignored.
		/// </summary>
		public void RemoveObject(object obj)
		{
			if (this.Installation == obj)
				this.Installation = null;
			else if (this.Uninstallation == obj)
				this.Uninstallation = null;
		}

		#endregion

		#region IHasAssociatedInformation Member

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		/// <summary>
		/// Installation takes precedence: its help topic is returned whenever it implements
		/// IHasAssociatedOnlineHelpTopic, even if Uninstallation does too.
		/// </summary>
		public string GetOnlineHelpUrl()
		{
			if (this.Installation != null && this.Installation is IHasAssociatedOnlineHelpTopic)
				return "ELREVIA_Package_Designer.chm::/PD_Installation.htm";
			if (this.Uninstallation != null && this.Uninstallation is IHasAssociatedOnlineHelpTopic)
				return "ELREVIA_Package_Designer.chm::/PD_Uninstallation.htm";
			return null;
		}

		#endregion


		#region AbstractPackageDesignEntity-Members

		/// <summary>
		/// Example: Installation "setup.exe" with Arguments "/q" plus Uninstallation "remove.exe"
		/// with empty Arguments gives INSTALLATION: "setup.exe" /q; UNINSTALLATION: "remove.exe"
		/// followed by a trailing space; with neither block the result is empty.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			StringBuilder sb = new StringBuilder();
			if(Installation != null)
				sb.AppendFormat("INSTALLATION: \"{0}\" {1}", Installation.FileName, Installation.Arguments);
			if(Uninstallation != null)
			{
				if(sb.Length > 0)
				{
					sb.Append("; ");
				}
				sb.AppendFormat("UNINSTALLATION: \"{0}\" {1}", Uninstallation.FileName, Uninstallation.Arguments);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Fixed values that never match the target checksum of "0", so comparing the two checksums
		/// never finds them equal.
		/// </summary>
		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			return "1";
		}

		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			return "0";
		}

		/// <summary>
		/// A null Installation makes Execute return at once, so nothing runs and no restart is
		/// requested.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Call installation "program"
			Execute(this.Installation);
			bNeedRestart = false;
		}

		/// <summary>
		/// Overwriting simply runs the installation program again.
		/// </summary>
		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// Runs the uninstallation program; when none is configured the call does nothing.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			// Call uninstallation "program"
			Execute(this.Uninstallation);
			bNeedRestart = false;
		}

		private void Execute(IProcessInfo processInfo)
		{
			if (processInfo == null)
				return;

			ProcessStartInfo psi = new ProcessStartInfo();
			psi.Arguments =
				Common.ExpandEnvironmentVariables(this._env, processInfo.Arguments);
			psi.CreateNoWindow = processInfo.CreateNoWindow;
			// The entries are applied on top of the variables the child process inherits, so a
			// configured name replaces an inherited one.
			foreach (KeyValuePair<string, string> kvp in processInfo.EnvironmentVariables)
			{
				psi.EnvironmentVariables[kvp.Key] = kvp.Value;
			}
			psi.ErrorDialog = false;
			psi.FileName =
				Common.ExpandEnvironmentVariables(this._env, processInfo.FileName);
			// UseShellExecute must be false for the EnvironmentVariables settings above to be
			// honoured when the process starts.
			psi.UseShellExecute = false;

			int nExitCode;
			// Blocks the caller until the program has finished.
			using (Process process = Process.Start(psi))
			{
				process.WaitForExit();
				nExitCode = process.ExitCode;
			}

			// Exits are checked in list order. The first entry whose Code equals the exit code
			// decides the outcome: it throws if IsError is set and otherwise returns. An entry
			// without a Code is kept as the fallback, and a later one replaces an earlier one.
			// Example: with Exits [Code 0 not an error, no Code with IsError], exit code 0 returns
			// normally and exit code 3 throws.
			IProcessExit fallback = null;
			foreach (IProcessExit exit in processInfo.Exits)
			{
				if (exit.Code != null)
				{
					if (exit.Code.Value == nExitCode)
					{
						if (exit.IsError)
						{
							string stMessage;
							if (exit.Message != null && !string.IsNullOrEmpty(exit.Message.LocalizedString))
								stMessage = exit.Message.LocalizedString;
							else
								stMessage = string.Format(Properties.Resources.ExternalCallError, processInfo.FileName, processInfo.Arguments, nExitCode);

							throw new ApplicationException(stMessage);
						}
						return;
					}
				}
				else
					fallback = exit;
			}
			// When no coded entry matches, only an error fallback throws; with no fallback, or
			// with an empty Exits list, every exit code counts as success.
			if (fallback != null && fallback.IsError)
			{
				string stMessage;
				if (fallback.Message != null && !string.IsNullOrEmpty(fallback.Message.LocalizedString))
					stMessage = fallback.Message.LocalizedString;
				else
					stMessage = string.Format(Properties.Resources.ExternalCallError, processInfo.FileName, processInfo.Arguments, nExitCode);

				throw new ApplicationException(stMessage);
			}
		}

		/// <summary>
		/// Checks the file names as written, before environment expansion, and reports that
		/// elevation is needed if Common.ExecuteAccess fails for either program.
		/// </summary>
		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			if (this.Installation != null && !Common.ExecuteAccess(this.Installation.FileName))
				return true;
			if (this.Uninstallation != null && !Common.ExecuteAccess(this.Uninstallation.FileName))
				return true;
			return false;
		}

		#region Internal

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			return false;
		}

		#endregion

		#endregion
	}
}
