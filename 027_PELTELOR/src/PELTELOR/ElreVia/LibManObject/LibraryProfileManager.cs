using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
	#region class LibraryProfileManager
	//////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// The library profile manager component. It can be accessed via
	/// DeviceApplication.Singleton.LibraryProfileMgr
	/// </summary>
	class LibraryProfileManager : ILibraryProfileManager3
	{
		/// <summary>
		/// The entry table, grouped by placeholder name and two version
		/// ranges.
		/// </summary>
		private LDictionary<string, LDictionary<ICompilerVersionRange,ILibraryProfileEntry>> _entries;
		/// <summary>
		/// The table of default resolution entries, grouped by placeholder name and two version
		/// ranges.
		/// </summary>
		private LDictionary<string, LDictionary<ICompilerVersionRange,ILibraryProfileEntry>> _defaultResolutionEntries;
		/// <summary>
		/// The blacklist.
		/// </summary>
		private ILibraryProfileBlacklist _blacklist;
		/// <summary>
		/// The repositories' profile files and their write times when the tables were read.
		/// </summary>
		private string _stProfilesRead;

		/// <summary>
		/// Whether the tables are to be read: not yet, or a repository has been added or removed or
		/// its profile written since, by another client of its folder too (the library profile
		/// import, part 112), as a repository's library cache notices such writes.
		/// </summary>
		private bool Unread
		{
			get { return _entries == null || _stProfilesRead != ProfilesOnDisk(); }
		}

		private static string ProfilesOnDisk()
		{
			StringBuilder profiles = new StringBuilder();
			foreach (IManagedLibraryRepository repository in Common.ManagedLibraryMgr.GetAllRepositories())
				if (repository is AbstractFileBasedManagedLibraryRepository)
				{
					string stProfile = ((AbstractFileBasedManagedLibraryRepository)repository).LibraryProfilePath;
					profiles.Append(stProfile).Append(File.GetLastWriteTimeUtc(stProfile).Ticks).Append('|');
				}
			return profiles.ToString();
		}

		#region ILibraryProfileManager Members
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileEntry Resolve(string stPlaceholderName)
		{
			// Shorthand for the regular resolution table; default resolutions are never consulted
			// here.
			return Resolve(stPlaceholderName, false);
		}
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileEntry Resolve(string placeholderName, bool defaultResolution)
		{
			// A null name yields null here, whereas GetEntries(string, bool) throws for the same
			// input.
			if (placeholderName == null) { return null; }

			// The tables are filled lazily from all repositories on first use and again after a
			// profile changed; Initialize rebuilds all three tables at once.
			if (Unread)
			{
				Initialize();
			}

			LDictionary<ICompilerVersionRange, ILibraryProfileEntry> versionTable;
			GetEntryTable(defaultResolution).TryGetValue(placeholderName, out versionTable);
			// An unknown placeholder resolves to null rather than throwing.
			if (versionTable == null) { return null; }


			Version compilerVersionToUse = Common.CompilerVersionManager.CompilerVersionToUse();

			Version bestFitVersion = null;
			ILibraryProfileEntry bestFitEntry = null;
			// Among all ranges that contain the compiler version (both bounds inclusive), the one
			// with the highest lower bound wins. With ranges 1.0–4.0 and 3.5–5.0 and compiler 3.6,
			// both match and the 3.5 entry is returned. On equal lower bounds the first one
			// enumerated stays, since the test below is strictly greater.
			foreach (KeyValuePair<ICompilerVersionRange, ILibraryProfileEntry> subVersionTable in versionTable)
			{
				if (subVersionTable.Key.FromVersion <= compilerVersionToUse && compilerVersionToUse <= subVersionTable.Key.ToVersion)
				{
					if (bestFitVersion == null || subVersionTable.Key.FromVersion > bestFitVersion)
					{
						bestFitVersion = subVersionTable.Key.FromVersion;
						bestFitEntry = subVersionTable.Value;
					}
				}
			}

			// Null when no range contains the compiler version.
			return bestFitEntry;
		}
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileEntry[] GetEntries()
		{
			return GetEntries(false);
		}
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileEntry[] GetEntries(bool defaultResolution)
		{
			if (Unread)
			{
				Initialize();
			}

			LList<ILibraryProfileEntry> entries = new LList<ILibraryProfileEntry>();
			// The result flattens all placeholders; its order follows the dictionaries'
			// enumeration.
			foreach (LDictionary<ICompilerVersionRange, ILibraryProfileEntry> versionTable in GetEntryTable(defaultResolution).Values)
			{
				entries.AddRange(versionTable.Values);
			}

			return entries.ToArray();
		}
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileEntry[] GetEntries(string stPlaceholderName)
		{
			return GetEntries(stPlaceholderName, false);
		}
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileEntry[] GetEntries(string placeholderName, bool defaultResolution)
		{
			if (placeholderName == null) { throw new ArgumentNullException("stPlaceholderName"); }

			if (Unread)
			{
				Initialize();
			}

			LList<ILibraryProfileEntry> entries = new LList<ILibraryProfileEntry>();
			LDictionary<ICompilerVersionRange, ILibraryProfileEntry> versionTable;
			GetEntryTable(defaultResolution).TryGetValue(placeholderName, out versionTable);
			// An unknown placeholder gives an empty array, not null.
			if (versionTable != null)
			{
				entries.AddRange(versionTable.Values);
			}

			return entries.ToArray();
		}
		//////////////////////////////////////////////////////////////////////////
        public ILibraryProfileEntry GetEntry(string stPlaceholderName, Version compilerVersion)
        {
            return null;
        }
		//////////////////////////////////////////////////////////////////////////
		public void SetEntry(
		  string stPlaceholderName,
		  Version compilerVersion,
		  string stResolution,
		  string stGroupName
		)
		{
		}
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileEntry[] Import(
		  Stream stream,
		  LibraryProfileImportOverwriteHandler overwriteHandler
		)
		{
			ILibraryProfileEntry[] entries;
			ILibraryProfileBlacklist blacklist;
			// The blacklist read from the stream is merged but not handed back to the caller.
			Import(stream, overwriteHandler, out entries, out blacklist);
			return entries;
		}
		//////////////////////////////////////////////////////////////////////////
		public void Export(
		  Stream stream,
		  IEnumerable<ILibraryProfileEntry> entries
		)
		{
			Export(stream, entries, null);
		}
		#endregion //ILibraryProfileManager Members

		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Saves the profile into the repositories.
		/// </summary>
		private void Save()
		{
			Stream stream;
			// Every repository that supports profile streams receives the complete profile:
			// regular entries, default resolutions and blacklist. A failure on one repository does
			// not stop writing to the others. They are taken before a profile is written, which
			// would have the tables read again.
			ILibraryProfileEntry[] entries = GetEntries(false), defaultResolutionEntries = GetEntries(true);
			ILibraryProfileBlacklist blacklist = Blacklist;
			foreach (IManagedLibraryRepository repository in Common.ManagedLibraryMgr.GetAllRepositories())
			{
				//find all repositories...
				if (repository is IManagedLibraryRepository3)
				{
					try
					{
						// A null stream makes Export throw, which the catch below absorbs.
						stream = ((IManagedLibraryRepository3)repository).CreateLibraryProfileStream();
						try
						{
							Export(stream, entries, defaultResolutionEntries, blacklist);
						}
						finally
						{
							if (stream != null) { stream.Dispose(); stream = null; }
							// The profile written here is what the tables hold.
							_stProfilesRead = ProfilesOnDisk();
						}
					}
					catch (Exception) { }// ignore errors (e.g. readonly repository, cannot write stream)
				}
			}
		}
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Reads a library profile from the given stream
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="entries">Output param returning the read entries.</param>
		/// <param name="defaultResolutionEntries">Output param returning the read default resolution entries.</param>
		/// <param name="blacklist">Output param returning the read blacklist.</param>
		private static void LoadProfile(
		  Stream stream,
		  out ILibraryProfileEntry[] entries,
		  out ILibraryProfileEntry[] defaultResolutionEntries,
		  out ILibraryProfileBlacklist blacklist
        ) 
		{
			LList<ILibraryProfileEntry> entryList = new LList<ILibraryProfileEntry>();
			LList<ILibraryProfileEntry> defaultResolutionEntryList = new LList<ILibraryProfileEntry>();
			blacklist = new LibraryProfileBlacklist();

			// A null or empty stream yields empty arrays and an empty blacklist. Length needs a
			// seekable stream; otherwise NotSupportedException propagates to the caller.
			if (stream != null && stream.Length > 0)
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched during Load.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(stream);

				// Only direct children of the root are read, in any order; unknown element names
				// are ignored.
				foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
				{
					XmlElement e = node as XmlElement;
					if (e != null)
					{
						if (e.Name == "Resolution" || e.Name == "DefaultResolution")
						{
							// GetAttribute returns an empty string for a missing attribute, so an
							// absent PlaceholderName or GroupName is kept as empty rather than
							// null.
							string stPlaceholderName = e.GetAttribute("PlaceholderName");
							string stCompilerVersion = e.GetAttribute("CompilerVersion");
							string stGroupName = e.GetAttribute("GroupName");
							string stResolution = e.InnerText;

							CompilerVersionRange compilerVersionRange;
							// An element whose CompilerVersion cannot be parsed is dropped, so one
							// bad entry does not abort the whole profile.
							try
							{
								compilerVersionRange = new CompilerVersionRange(stCompilerVersion);
							}
							catch (Exception) { continue; }

							LibraryProfileEntry entry = new LibraryProfileEntry(
							  stPlaceholderName,
							  stResolution,
							  compilerVersionRange,
							  stGroupName
							);

							if (e.Name == "Resolution") { entryList.Add(entry); }
							else { defaultResolutionEntryList.Add(entry); }
						}
						else if (e.Name == "BlacklistEntry")
						{
							string stDisplayName = e.InnerText;
							// Blank or whitespace-only names are not added to the blacklist.
							if (stDisplayName.Trim().Length > 0)
							{
								blacklist.Add(stDisplayName);
							}
						}
					}
				}
			}

			entries = entryList.ToArray();
            defaultResolutionEntries = defaultResolutionEntryList.ToArray();
		}
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Merges the given entries into the entries managed by the <see cref="LibraryProfileManager"/>
		/// </summary>
		/// <param name="entries">The entries to merge.</param>
		/// <param name="overwriteHandler">A method invoked on collisions to determine if a value will be overwritten or not.</param>
		/// <returns>All entries which have been successfully inserted into the profile manager.</returns>
		private ILibraryProfileEntry[] MergeEntries(
			ILibraryProfileEntry[] entries,
			bool defaultResolutions,
			LibraryProfileImportOverwriteHandler2 overwriteHandler
		)
		{
			// Only entries actually written into the table are returned.
			LList<ILibraryProfileEntry> returnedEntries = new LList<ILibraryProfileEntry>();

			if (entries != null && entries.Length > 0)
			{
				LDictionary<ICompilerVersionRange, ILibraryProfileEntry> versionTable;
				ICompilerVersionRange versionRange;
				ILibraryProfileEntry collisionEntry;
				foreach (ILibraryProfileEntry entry in entries)
				{
					//find the suitable version table
					GetEntryTable(defaultResolutions).TryGetValue(entry.PlaceholderName, out versionTable);
					// The first entry for a placeholder creates its version table.
					if (versionTable == null)
					{
						versionTable = new LDictionary<ICompilerVersionRange,ILibraryProfileEntry>();
						GetEntryTable(defaultResolutions)[entry.PlaceholderName] = versionTable;
					}

					//determine the relevant version range
					if (entry is ILibraryProfileEntry2)
					{
						versionRange = ((ILibraryProfileEntry2)entry).CompilerVersionRange;
					}
                    else
                    {
                        // Entries without a range get one starting at their single compiler
                        // version with no upper bound given.
                        versionRange = new CompilerVersionRange((Version)entry.CompilerVersion, null);
                    }

					//try to find a collision
					versionTable.TryGetValue(versionRange, out collisionEntry);

					// A collision with identical resolution and group name is overwritten without
					// asking and still counted as inserted. Without a handler, differing
					// collisions are overwritten too.
					if (collisionEntry != null && (collisionEntry.Resolution != entry.Resolution || collisionEntry.GroupName != entry.GroupName))
					{
						//call the overwrite handler if we have a collision which really has another resolution or groupname
						if (overwriteHandler != null)
						{
							// false keeps the existing entry and leaves the new one out of the
							// result.
							if (overwriteHandler(collisionEntry, entry, defaultResolutions) == false)
							{
								//do not overwrite the collision
								continue;
							}
							else
							{
								//store the new entry
								versionTable[versionRange] = entry;
								returnedEntries.Add(entry);
								continue;
							}
						}
					}

					versionTable[versionRange] = entry;
					returnedEntries.Add(entry);
				}
			}

			return returnedEntries.ToArray();
		}
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Merges the blacklist entries into the <see cref="LibraryProfileManager"/>'s blacklist.
		/// </summary>
		/// <param name="blacklist">The entries to merge.</param>
		private void MergeBlacklist(ILibraryProfileBlacklist blacklist)
		{
			// A null blacklist is ignored. Duplicate names collapse, since the blacklist set
			// compares case-insensitively. _blacklist must exist, so callers initialize first.
			if (blacklist != null)
			{
				foreach (string stDisplayName in blacklist.GetEntries())
				{
					_blacklist.Add(stDisplayName);
				}
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public ILibraryProfileBlacklist Blacklist
		{
			get
			{
				// Lazy load as in Resolve; Initialize also rebuilds the entry tables.
				if (Unread)
				{
					Initialize();
				}
				return _blacklist;
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public void Import(
		  Stream stream,
		  LibraryProfileImportOverwriteHandler overwriteHandler,
		  out ILibraryProfileEntry[] entries,
		  out ILibraryProfileBlacklist blacklist
		)
		{
			// Initialize replaces the tables, so it only runs when they do not exist yet or a
			// profile changed since they were read (the imports are saved at once).
			if (Unread)
			{
				Initialize();
			}

			//load the XML into memory
			ILibraryProfileEntry[] loadedEntries, loadedDefaultResolutionEntries;
			LoadProfile(stream, out loadedEntries, out loadedDefaultResolutionEntries, out blacklist);
            

			// Adapts the two-argument handler to the three-argument form; the defaultResolution
			// flag is dropped.
			LibraryProfileImportOverwriteHandler2 overwriteHandler2 = null;
			if (overwriteHandler != null)
			{
				if (overwriteHandler2 == null)
				{
					overwriteHandler2 = delegate(ILibraryProfileEntry existingEntry, ILibraryProfileEntry newEntry, bool defaultResolution)
						{
							return overwriteHandler(existingEntry, newEntry);
						};
				}
			}

			//merge all entries into the resolution table
			entries = MergeEntries(loadedEntries, false, overwriteHandler2);

			//merge all entries into the blacklist
			MergeBlacklist(blacklist);

			//publish those new entries into the repositories
			Save();
		}
		//////////////////////////////////////////////////////////////////////////
		public void Import(
		  Stream stream,
		  LibraryProfileImportOverwriteHandler2 overwriteHandler,
		  out ILibraryProfileEntry[] entries,
		  out ILibraryProfileEntry[] defaultResolutionEntries,
		  out ILibraryProfileBlacklist blacklist
		)
		{
			if (Unread)
			{
				Initialize();
			}

			//load the XML into memory
			ILibraryProfileEntry[] loadedEntries, loadedDefaultResolutionEntries;
			LoadProfile(stream, out loadedEntries, out loadedDefaultResolutionEntries, out blacklist);

			//merge all entries into the resolution table
			entries = MergeEntries(loadedEntries, false, overwriteHandler);
			// Both merges use the same handler; its third argument tells the two tables apart.
			defaultResolutionEntries = MergeEntries(loadedDefaultResolutionEntries, true, overwriteHandler);

			//merge all entries into the blacklist
			MergeBlacklist(blacklist);

			//publish those new entries into the repositories
			Save();
		}
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Exports the library profile.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="entries">The entries.</param>
		/// <param name="blacklist">The blacklist.</param>
        public void Export(
          Stream stream,
          IEnumerable<ILibraryProfileEntry> entries,
          ILibraryProfileBlacklist blacklist
        )
        {
            // An empty default-resolution list satisfies the null check in the overload below and
            // writes no DefaultResolution elements.
            Export(stream, entries, new ILibraryProfileEntry[0], blacklist);
        }
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Exports the library profile.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="entries">The entries.</param>
		/// <param name="defaultResolutionEntries">The default resolution entries.</param>
		/// <param name="blacklist">The blacklist.</param>
		public void Export(
		  Stream stream,
		  IEnumerable<ILibraryProfileEntry> entries,
		  IEnumerable<ILibraryProfileEntry> defaultResolutionEntries,
		  ILibraryProfileBlacklist blacklist
		)
		{
			// A null blacklist is allowed and writes no BlacklistEntry elements; the other
			// arguments are required.
			if (stream == null) { throw new ArgumentNullException("stream"); }
			if (entries == null) { throw new ArgumentNullException("entries"); }
            if (null == defaultResolutionEntries) { throw new ArgumentNullException("defaultResolutionEntries"); }
            // The XML is generated into a buffer first, so the target stream is written only after
            // the document is complete; an exception during generation leaves it untouched.
            using (ChunkedMemoryStream buffer = new ChunkedMemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(buffer, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    {
                        writer.WriteStartElement("LibraryProfile");
                        foreach (ILibraryProfileEntry entry in entries)
                        {
                            writer.WriteStartElement("Resolution");

                            writer.WriteAttributeString("PlaceholderName", entry.PlaceholderName);

                            //determine the relevant version range
                            if (entry is ILibraryProfileEntry2)
                            {
                                string versionRange = ((ILibraryProfileEntry2)entry).CompilerVersionRange.ToString();
                                // The CompilerVersion attribute is omitted for a blank range and,
                                // for legacy entries, for a null or minimum version.
                                if (!String.IsNullOrWhiteSpace(versionRange))
                                {
                                    writer.WriteAttributeString("CompilerVersion", versionRange);
                                }
                            }
                            else if (entry.CompilerVersion != null && entry.CompilerVersion != CompilerVersionRange.MIN_VERSION)
                            {
                                writer.WriteAttributeString("CompilerVersion", entry.CompilerVersion.ToString());
                            }

                            if (!String.IsNullOrEmpty(entry.GroupName))
                            {
                                writer.WriteAttributeString("GroupName", entry.GroupName);
                            }

                            // WriteString escapes markup characters, so the resolution comes back
                            // unchanged through InnerText in LoadProfile.
                            writer.WriteString(entry.Resolution);
                            writer.WriteEndElement();
                        }

                        foreach (ILibraryProfileEntry entry in defaultResolutionEntries)
                        {
                            writer.WriteStartElement("DefaultResolution");

                            writer.WriteAttributeString("PlaceholderName", entry.PlaceholderName);

                            //determine the relevant version range
                            if (entry is ILibraryProfileEntry2)
                            {
                                string versionRange = ((ILibraryProfileEntry2)entry).CompilerVersionRange.ToString();
                                if (!String.IsNullOrWhiteSpace(versionRange))
                                {
                                    writer.WriteAttributeString("CompilerVersion", versionRange);
                                }
                            }
                            else if (entry.CompilerVersion != null && entry.CompilerVersion != CompilerVersionRange.MIN_VERSION)
                            {
                                writer.WriteAttributeString("CompilerVersion", entry.CompilerVersion.ToString());
                            }

                            if (!String.IsNullOrEmpty(entry.GroupName))
                            {
                                writer.WriteAttributeString("GroupName", entry.GroupName);
                            }

                            writer.WriteString(entry.Resolution);
                            writer.WriteEndElement();
                        }

                        if (blacklist != null)
                        {
                            foreach (string stDisplayName in blacklist.GetEntries())
                            {
                                writer.WriteStartElement("BlacklistEntry");
                                writer.WriteString(stDisplayName);
                                writer.WriteEndElement();
                            }
                        }

                        // Closes the LibraryProfile root; LoadProfile reads the children of
                        // whatever root element it finds.
                        writer.WriteEndElement();
                    }
                    writer.WriteEndDocument();
                }

                // The generation mechanism writes everything in chunks.
                // The copy operation can then deal with continuous memory
                // blocks so that the system does not need to block a lot of
                // memory for a very long time.
                byte[] chunk = buffer.ToArray();
                stream.Write(chunk, 0, chunk.Length);
            }
        }

		//////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes the tables of the library profiles (both the resolutions tables and the black list) from the installed managed libraries global profiles.
        /// </summary>
        private void Initialize()
        {
            // Starting from fresh tables means repeated calls do not accumulate entries.
            _stProfilesRead = ProfilesOnDisk();
            _entries = new LDictionary<string, LDictionary<ICompilerVersionRange, ILibraryProfileEntry>>();
            _defaultResolutionEntries = new LDictionary<string, LDictionary<ICompilerVersionRange, ILibraryProfileEntry>>();
            _blacklist = new LibraryProfileBlacklist();

            Stream stream;
            ILibraryProfileEntry[] globalEntries, globalDefaultResolutionEntries;
            ILibraryProfileBlacklist globalBlacklist;
            foreach (IManagedLibraryRepository repository in Common.ManagedLibraryMgr.GetAllRepositories())
            {
                if (repository is IManagedLibraryRepository3)
                {
                    try
                    {
                        stream = ((IManagedLibraryRepository3)repository).OpenLibraryProfileStream();
                        try
                        {
                            // Repositories are merged in the order returned; with no handler, a
                            // later repository overwrites an earlier one's entry for the same
                            // placeholder and range.
                            LoadProfile(stream, out globalEntries, out globalDefaultResolutionEntries, out globalBlacklist);

                            MergeEntries(globalEntries, false, null);
                            MergeEntries(globalDefaultResolutionEntries, true, null);
                            MergeBlacklist(globalBlacklist);
                        }
                        finally
                        {
                            // A null stream from the repository is treated as an empty profile by
                            // LoadProfile.
                            if (stream != null) { stream.Dispose(); stream = null; }
                        }
                    }
                    catch (Exception) { }// ignore errors (e.g. repositories without profiles or even with corrupt profiles)
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Determines the table that will be used for handling library profile entries.
        /// </summary>
        /// <param name="defaultResolution">Indicates whether the entries are default resolution entries or not.</param>
        /// <returns>Returns the entry table which has to be used regarding the given <paramref name="defaultResolution"/> parameter.</returns>
        private LDictionary<string, LDictionary<ICompilerVersionRange, ILibraryProfileEntry>> GetEntryTable(bool defaultResolution)
        {
            // Both tables are null until Initialize has run; callers check for that.
            if (defaultResolution)
            {
                return _defaultResolutionEntries;
            }
            else
            {
                return _entries;
            }
        }
	}
	#endregion //class LibraryProfileManager
}
