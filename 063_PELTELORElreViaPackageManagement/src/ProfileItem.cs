/*
 * Installs a profile file from a package and can add desktop and start-menu shortcuts that start
 * an executable with that profile. Before installation, AssertEnvironmentPrerequisites checks each
 * plug-in for which the profile has a version constraint. A plug-in passes if it is already in the
 * plug-in cache at a matching version, or if a plug-in item in a selected component of the package
 * ships one. If any plug-in fails, it returns a ProfileCannotBeInstalledException that lists them.
 * The sync ID and checksums work like those of the informational profile, but use the regular
 * profile list. GetSetupInfo reads SetupInfo.xml from the common folder. CreateTarget uses it to
 * build shortcuts and DeleteTarget uses it to remove them.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using vbAccelerator.Components.Shell;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Represents the profile associated with a component
	/// </summary>
	[Serializable]
	class ProfileItem : AbstractFileBasedItem, IProfileItem2, IItemRequiresEnvironmentPrerequisites2, PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic
	{
		/// <summary>
		/// Creates a ProfileItem instance with the given XML representation
		/// </summary>
		internal ProfileItem(IEnvironment env, XmlElement element, Package package)
			: base(env, element, package)
		{
			// Both shortcut flags are optional in the XML and default to false.
			CreateDesktopLink = XmlHelper.GetOptionalBoolElement(element, "CreateDesktopLink", false);
			CreateStartMenuLink = XmlHelper.GetOptionalBoolElement(element, "CreateStartMenuLink", false);
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		internal ProfileItem()
		{
		}

		/// <summary>
		/// Adds the two shortcut flags to the child elements that are allowed, still with no
		/// attributes.
		/// </summary>
		protected override void CheckAllowedElements(XmlElement element)
		{
			XmlHelper.CheckAllowedElementsNoAttributes(element, new string[]
			{
				"Path",
				"CreateDesktopLink",
				"CreateStartMenuLink",
				"Annotation"
			});
		}

		#region IItem メンバ

		[Browsable(false)]
		public override ItemKind Kind
		{
			get { return ItemKind.Profile; }
		}

		public override string GetKindText()
		{
			return Properties.Resources.ProfileItem;
		}

		/// <summary>
		/// The cache maps an extracted plug-in path to its information. It is shared by every
		/// WillBeInstalled call in this one check, so each packaged plug-in file is read once even
		/// when several profile entries are checked.
		/// </summary>
		public Exception AssertEnvironmentPrerequisites(IPackageInstallationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			Dictionary<string, IPlugInInformation> cache = new Dictionary<string, IPlugInInformation>();
			IProfile profile = _env.ComponentManager.GetProfileFromFile(this.Path.ExtractedLocalPath);
			List<string> missingPlugIns = new List<string>();
			foreach (Guid plugInGuid in profile.GetEntries())
			{
				IVersionConstraint vc = profile.GetVersionConstraint(plugInGuid);
				// Entries with no version constraint are skipped. The cheaper check against
				// installed plug-ins runs before the scan of the package.
				if (vc != null && !this.IsInstalled(plugInGuid, vc) && !this.WillBeInstalled(plugInGuid, vc, context, cache))
				{
					// The fallback label is the GUID in braces. Any cached version whose
					// information loads replaces it with that plug-in's title, and the last one
					// found is kept.
					string s = plugInGuid.ToString("B");
					// A null version list is treated as empty, which leaves the braced GUID as the
					// label.
					foreach (Version version in _env.ComponentManager.PlugInCache.GetPlugInVersionsFast(plugInGuid) ?? new Version[0])
					{
						try
						{
							IPlugInName plugInName = new PlugInNameImpl(new PELTELOR.ElreVia.Core.Components.PlugInName(plugInGuid, version));
							IPlugInInformation plugInInformation = _env.ComponentManager.PlugInCache.GetPlugInInformation(plugInName);
							if (plugInInformation != null)
							{
								s = plugInInformation.Title;
							}
						}
						catch
						{
						}
					}
					// The result looks like "Title (constraint)", with the constraint shown
					// through its ToString.
					s = string.Format("{0} ({1})", s, vc);
					missingPlugIns.Add(s);
				}
			}

			if (missingPlugIns.Count > 0)
			{
				// The profile is named by its extracted file name without extension.
				return new ProfileCannotBeInstalledException(System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath), missingPlugIns.ToArray());
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The overload without a context performs no check and returns null.
		/// </summary>
		public Exception AssertEnvironmentPrerequisites()
		{
			return null;
		}

		/// <summary>
		/// Returns true only when the plug-in cache lists versions for the GUID and the constraint
		/// picks one of them.
		/// </summary>
		private bool IsInstalled(Guid plugInGuid, IVersionConstraint versionConstraint)
		{
			Debug.Assert(versionConstraint != null);
			IEnumerable<Version> versions = _env.ComponentManager.PlugInCache.GetPlugInVersionsFast(plugInGuid);

			if (versions == null)
			{
				return false;
			}

			Version version = versionConstraint.FindVersionFast(versions);
			if (version == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Scans every selected component for plug-in items. If a plug-in item's file has the
		/// wanted GUID and its single version satisfies the constraint, it returns true; for
		/// example, constraint "&gt;=1.2" and a packaged version 1.3 would match.
		/// </summary>
		private bool WillBeInstalled(Guid plugInGuid, IVersionConstraint versionConstraint, IPackageInstallationContext context, Dictionary<string, IPlugInInformation> cache)
		{
			Debug.Assert(versionConstraint != null);
			Debug.Assert(context != null);

			foreach (int selectedComponentIndex in context.GetSelectedComponents())
			{
				// Indexes that do not resolve to a component are skipped.
				IComponent component = context.Package.FindComponent(selectedComponentIndex);
				if (component != null)
				{
					foreach (IItem item in component.Items)
					{
						IPlugInItem plugInItem = item as IPlugInItem;
						if (plugInItem != null)
						{
							string path = plugInItem.Path.ExtractedLocalPath;
							IPlugInInformation plugInInformation;
							if (!cache.TryGetValue(path, out plugInInformation))
							{
								// A null result is cached as well, and TryGetValue then finds it,
								// so a file that gives no information is not read again.
								plugInInformation = _env.ComponentManager.GetPlugInInformation(path);
								cache[path] = plugInInformation;
							}

							if (plugInInformation != null)
							{
								if (plugInInformation.Name.Guid == plugInGuid)
								{
									Version[] versions = new Version[] { plugInInformation.Name.Version };
									Version version = versionConstraint.FindVersionFast(versions);
									if (version != null)
									{
										return true;
									}
								}
							}
						}
					}
				}
			}

			return false;
		}
		#endregion

		#region IEditableItem メンバ

		/// <summary>
		/// This works as in the informational profile item, including the true flag that skips the
		/// custom type descriptor; only Path gets a description.
		/// </summary>
		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection first = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection collection = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
			foreach (PropertyDescriptor descriptor in first)
			{
				string description = string.Empty;
				if (descriptor.Name == "Path")
				{
					description = PropertyGridStrings.PropertyGridProfileItemDescriptionAttributePath;
				}
				collection.Add(new CustomPropertyDescriptor(descriptor, description));

			}

			return collection;
		}
		#endregion

		#region IItemHasAssociatedOnlineHelpTopic メンバ

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_Profile.htm";
		}

		#endregion

		#region IProfileItem2 メンバ

		[Browsable(true)]
		[LocalizedDisplayName("PropertyGridProfileItemDisplayNameCreateStartMenuLink")]
		[LocalizedDescription("PropertyGridProfileItemDescriptionCreateStartMenuLink")]
		public bool CreateStartMenuLink
		{
			get;
			set;
		}

		[Browsable(true)]
		[LocalizedDisplayName("PropertyGridProfileItemDisplayNameCreateDesktopLink")]
		[LocalizedDescription("PropertyGridProfileItemDescriptionCreateDesktopLink")]
		public bool CreateDesktopLink
		{
			get;
			set;
		}
		#endregion

		#region ISynchronizableItem メンバ

		/// <summary>
		/// The extracted file name without extension is also the name used to look up the installed
		/// profile and to delete it.
		/// </summary>
		public override string GetDataId(IPackageInstallationContext context)
		{
			return System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath);
		}

		public override string GetSourceChecksum(IPackageInstallationContext context)
		{
			IProfile profile = _env.ComponentManager.GetProfileFromFile(this.Path.ExtractedLocalPath);
			return Common.CalculateProfileChecksum(profile);
		}

		/// <summary>
		/// Any failure while loading the installed profile or computing the checksum gives null.
		/// </summary>
		public override string GetTargetChecksum(IPackageInstallationContext context)
		{
			try
			{
				string name = System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath);
				IProfile profile = _env.ComponentManager.ProfileList.GetProfile(name);
				return Common.CalculateProfileChecksum(profile);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The profile is imported first. Shortcuts are made only if a flag is set, SetupInfo.xml
		/// was read, and it named an executable.
		/// </summary>
		public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			_env.ComponentManager.ProfileList.ImportProfile(this.Path.ExtractedLocalPath);
			if (this.CreateDesktopLink || this.CreateStartMenuLink)
			{
				string ideExecutable;
				string startMenuFolder;
				string iconFile;
				int? iconIndex;
				if (GetSetupInfo(out ideExecutable, out startMenuFolder, out iconFile, out iconIndex) && ideExecutable != null)
				{
					// The shortcut's name and the --profile argument both come from the archive
					// path's file name.
					string profileName = System.IO.Path.GetFileNameWithoutExtension(this.Path.ArchivePath);
					string linkName = string.Format("{0}.lnk", profileName);
					// The executable path is joined to the common folder, and Path.Combine uses
					// ideExecutable unchanged if it is already rooted.
					string shortcutTargetPath = System.IO.Path.Combine(_env.ComponentManager.CommonFolder, ideExecutable);
					using (ShellLink shortCut = new ShellLink())
					{
						shortCut.Target = shortcutTargetPath;
						// Profile "Dev" gives the argument --profile="Dev".
						shortCut.Arguments = string.Format("--profile=\"{0}\"", profileName);
						shortCut.WorkingDirectory = System.IO.Path.GetDirectoryName(shortcutTargetPath);
						shortCut.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
						// An icon is set only if the icon file exists, and its index only if
						// IconIndex parsed as an integer.
						if (iconFile != null)
						{
							string path = System.IO.Path.Combine(_env.ComponentManager.CommonFolder, iconFile);
							if (File.Exists(path))
							{
								shortCut.IconPath = path;
								if (iconIndex.HasValue)
								{
									shortCut.IconIndex = iconIndex.Value;
								}
							}
						}

						if (this.CreateDesktopLink)
						{
							// Desktop is the current user's desktop folder.
							string desktopShortCutFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), linkName);
							shortCut.Save(desktopShortCutFile);
						}

						// A start-menu shortcut also needs StartMenuFolder in SetupInfo.xml, and
						// it is saved in that folder.
						if (this.CreateStartMenuLink && startMenuFolder != null)
						{
							string startMenuShortCutFile = System.IO.Path.Combine(startMenuFolder, linkName);
							shortCut.Save(startMenuShortCutFile);
						}
					}
				}
			}

			// A restart is reported whether or not any shortcut was made.
			bNeedRestart = true;
		}

		public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			this.CreateTarget(context, out bNeedRestart);
		}

		/// <summary>
		/// The profile is deleted, and exceptions from that are not caught. If SetupInfo.xml could
		/// be read, both possible shortcut files are then deleted whatever the flags are, and
		/// failures are ignored.
		/// </summary>
		public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
		{
			string name = System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath);
			_env.ComponentManager.ProfileList.DeleteProfile(name);
			string ideExecutable;
			string startMenuFolder;
			string iconFile;
			int? iconIndex;
			if (GetSetupInfo(out ideExecutable, out startMenuFolder, out iconFile, out iconIndex))
			{
				// The link name comes from the extracted file's name, which is also the profile
				// name deleted above.
				string linkName = string.Format("{0}.lnk", name);
				if (startMenuFolder != null)
				{
					string startMenuShortCutFile = System.IO.Path.Combine(startMenuFolder, linkName);
					try
					{
						File.Delete(startMenuShortCutFile);
					}
					catch
					{
					}
				}

				string desktopShortCutFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), linkName);
				try
				{
					File.Delete(desktopShortCutFile);
				}
				catch
				{
				}
			}

			bNeedRestart = true;
		}

		/// <summary>
		/// Returns false with all outputs null if SetupInfo.xml is missing or any exception occurs,
		/// such as malformed XML. Otherwise it returns true, and each element may still be absent,
		/// which gives null.
		/// </summary>
		private bool GetSetupInfo(out string ideExecutable, out string startMenuFolder, out string iconFile, out int? iconIndex)
		{
			try
			{
				string setupInfoFile = System.IO.Path.Combine(_env.ComponentManager.CommonFolder, "SetupInfo.xml");
				if (!File.Exists(setupInfoFile))
				{

					ideExecutable = null;
					startMenuFolder = null;
					iconFile = null;
					iconIndex = null;
					return false;
				}

				XmlDocument doc = new XmlDocument();
				// With no resolver, no external DTDs or entities are fetched while loading.
				doc.XmlResolver = null;
				doc.Load(setupInfoFile);

				// The element indexer returns the first child element of that name, or null.
				if (doc.DocumentElement["IDEExecutable"] != null)
				{
					ideExecutable = doc.DocumentElement["IDEExecutable"].InnerText;
				}
				else
				{
					ideExecutable = null;
				}

				if (doc.DocumentElement["StartMenuFolder"] != null)
				{
					startMenuFolder = doc.DocumentElement["StartMenuFolder"].InnerText;
				}
				else
				{
					startMenuFolder = null;
				}

				if (doc.DocumentElement["IconFile"] != null)
				{
					iconFile = doc.DocumentElement["IconFile"].InnerText;
				}
				else
				{
					iconFile = null;
				}

				int i;
				if (doc.DocumentElement["IconIndex"] != null)
				{
					// A non-integer IconIndex gives null rather than an error.
					if (Int32.TryParse(doc.DocumentElement["IconIndex"].InnerText, out i))
					{
						iconIndex = i;
					}
					else
					{
						iconIndex = null;
					}
				}
				else
				{
					iconIndex = null;
				}

				return true;
			}
			catch
			{
				ideExecutable = null;
				startMenuFolder = null;
				iconFile = null;
				iconIndex = null;
				return false;
			}
		}

		public override bool RequiresElevation(IPackageInstallationContext context)
		{
			// Daten werden unter %ProgramData%\ELREVIA Development System V2\ablegt => Adminrechte notwendig
			return true;
		}
		#endregion

		protected override bool NeedOptionProtection(IPackageInstallationContext context)
		{
			// Profile sind bereits gegen fehlende Plugins geprueft worden
			return false;
		}
	}

	/// <summary>
	/// Returned by AssertEnvironmentPrerequisites to name the profile and the plug-ins that neither
	/// the machine nor the selected components supply.
	/// </summary>
	[Serializable]
	class ProfileCannotBeInstalledException : ApplicationException
	{
		string _profile;
		string[] _missingPlugIns;

		internal ProfileCannotBeInstalledException(string profile, string[] missingPlugIns)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}

			if (missingPlugIns == null)
			{
				throw new ArgumentNullException("missingPlugIns");
			}

			_profile = profile;
			_missingPlugIns = missingPlugIns;
		}

		public override string Message
		{
			get
			{
				// Each missing plug-in goes on its own line, for example "A (c1)\r\nB (c2)", and
				// the list is placed in the localized message after the profile name.
				string s = string.Join("\r\n", _missingPlugIns);
				return string.Format(Properties.Resources.ProfileCannotBeInstalledException2, _profile, s);
			}
		}
	}
}
