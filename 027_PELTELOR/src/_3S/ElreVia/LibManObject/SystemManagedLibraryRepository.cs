using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using System.Windows.Forms;
using PELTELOR.ElreVia.IniFiles;

namespace PELTELOR.ElreVia.LibManObject
{
	/// <summary>Manages the System Library Repository which contains the managed libraries
	/// shipped together with the target system. The root path of the system library repository
	/// cannot be changed. Note that the contents of the repository is not readonly.</summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{4CD6EEFA-27A3-4e3a-876B-0CA6806ED65D}")]
	public class SystemManagedLibraryRepository: AbstractFileBasedManagedLibraryRepository
	{
		string _stRootFolder;

		/// <summary>Initializes a new SystemManagedLibraryRepository instance.</summary>
		public SystemManagedLibraryRepository()
		{ }

		/// <summary>Gets the root path ("Managed Libraries" folder in the ElreVia installation folder).</summary>
		public override string RootFolder
		{
			get
			{
				// The root folder is resolved once and then cached, so later edits to the ini
				// file, a profile switch or a change in OEM customization are not seen by this
				// instance.
				if (_stRootFolder == null)
				{
					try
					{
						// try to read root folder from shared configuration file
						string stPath = Path.Combine(Path.Combine(ComponentManager.Singleton.RootFolder, "Settings"), "RepositoryLocations.ini");
						if (File.Exists(stPath))
						{
							IniFile iniFile = new IniFile();
							iniFile.Load(stPath);
							// A section named after the active profile takes priority. The
							// "Default" section is read only when the profile has no section of
							// its own.
							IniSection section = iniFile.ReadSection(ComponentManager.Singleton.ActiveProfileName);
							if (section == null)
								section = iniFile.ReadSection("Default");
							if (section != null)
							{
								IniSectionEntry entry = section.GetSectionEntry("Managed Libraries");
								if (entry != null)
								{
									_stRootFolder = entry.GetValue();
								}
							}
						}
					}
					catch { }
					// Any failure while reading the ini file is swallowed and leaves the field
					// null, so the installation-relative folder below is used instead.
					if (_stRootFolder == null)
					{
						_stRootFolder = Path.Combine(ComponentManager.Singleton.RootFolder, "Managed Libraries");
					}
					// The OEM customization is applied last and overrides both the ini setting and
					// the default folder.
					if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("SystemManagedLibraryRepository", "RootFolder"))
					{
						_stRootFolder = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("SystemManagedLibraryRepository", "RootFolder");
					}
				}

				return _stRootFolder;
			}
			set
			{
				throw new InvalidOperationException("This repository's root folder is not editable.");
			}
		}

		/// <summary>Gets the name of the system repository ("System").</summary>
		public override string Name
		{
			get
			{
				return "System";
			}
			set
			{
				throw new InvalidOperationException("This repository is not editable.");
			}
		}

		/// <summary>Always returns false.</summary>
		public override bool Editable
		{
			get
			{
				return false;
			}
		}
	}
}
