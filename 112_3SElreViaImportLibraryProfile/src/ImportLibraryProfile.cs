/*
 * Keeps a repository's library profile in memory and on disk as XML in a file named "profile"
 * inside the repository folder. Each entry maps a placeholder name and compiler version to a
 * resolution string and optional group, kept in one two-level table for Resolution elements and
 * another for DefaultResolution elements, plus a case-insensitive blacklist of names. Construction
 * loads the stored file through LoadProfile and MergeEntries; Import parses a new stream with the
 * same parser, merges it, adds blacklist names and then Save rewrites the whole file through
 * Export, the inverse of LoadProfile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace PELTELOR.ElreVia.ImportLibraryProfile
{
	#region LibraryProfileManagement

	internal class LibraryProfileManager
	{
		/// <summary>
		/// Stands for "no compiler version", so entries without one still get a non-null dictionary
		/// key; Export drops it again.
		/// </summary>
		private static readonly Version NULL_VERSION = new Version(0, 0, 0, 0);

		private string _stReposProfile;

		// "_entries" contains all explicit profile entries and "_defaultResolutionEntries" all
		// default resolution entries.
		private Dictionary<string, Dictionary<Version, LibraryProfileEntry>> _entries;
		/// <summary>
		/// Outer key is the placeholder name (case-sensitive), inner key the compiler version, so
		/// each pair holds at most one entry.
		/// </summary>
		private Dictionary<string, Dictionary<Version, LibraryProfileEntry>> _defaultResolutionEntries;

		/// <summary>
		/// Accumulates every name loaded from disk and imported; names are never removed here.
		/// </summary>
		private LibraryProfileBlacklist _blacklist;
		#region Construction

		internal LibraryProfileManager(string stReposFolder)
		{
			_stReposProfile = Path.Combine(stReposFolder, "profile");

			// A missing profile file is not an error and leaves all tables empty.
			Initialize();
		}
		#endregion
		#region Entry Retrieval and Merging

		/// <summary>
		/// Flattens every inner table into one array; order follows dictionary enumeration and is
		/// not sorted.
		/// </summary>
		public LibraryProfileEntry[] GetEntries(bool defaultResolution)
		{
			if (GetEntryTable(defaultResolution) == null)
				Initialize();
			List<LibraryProfileEntry> resultEntries = new List<LibraryProfileEntry>();
			foreach (Dictionary<Version, LibraryProfileEntry> table in GetEntryTable(defaultResolution).Values)
				resultEntries.AddRange(table.Values);
			return resultEntries.ToArray();
		}

		/// <summary>
		/// Discards all in-memory state and rebuilds it from disk; merging without a handler means
		/// a later duplicate in the file replaces an earlier one.
		/// </summary>
		private void Initialize()
		{
			_entries = new Dictionary<string, Dictionary<Version, LibraryProfileEntry>>();
			_defaultResolutionEntries = new Dictionary<string, Dictionary<Version, LibraryProfileEntry>>();
			_blacklist = new LibraryProfileBlacklist();
			if (File.Exists(_stReposProfile))
			{
				using (Stream stream = File.OpenRead(_stReposProfile))
				{
					LibraryProfileEntry[] entries, defaultResolutionEntries;
					LibraryProfileBlacklist blacklist;
					LoadProfile(stream, out entries, out defaultResolutionEntries, out blacklist);
					MergeEntries(entries, false, null);
					MergeEntries(defaultResolutionEntries, true, null);
					MergeBlacklist(blacklist);
				}
			}
		}

		private static void LoadProfile(Stream stream, out LibraryProfileEntry[] entries, out LibraryProfileEntry[] defaultResolutionEntries, out LibraryProfileBlacklist blacklist)
		{
			List<LibraryProfileEntry> entriesList = new List<LibraryProfileEntry>();
			List<LibraryProfileEntry> defaultResolutionEntriesList = new List<LibraryProfileEntry>();
			blacklist = new LibraryProfileBlacklist();
			// A null or zero-length stream yields three empty results instead of an XML error;
			// reading Length requires a seekable stream.
			if (stream != null && stream.Length > 0)
			{
				XmlDocument document = new XmlDocument();
				// With no resolver, external resources such as a DTD are not fetched while
				// loading.
				document.XmlResolver = null;
				document.Load(stream);
				// Only direct children of the root are read, and the root's name is not checked;
				// unknown elements are ignored.
				foreach (XmlNode node in document.DocumentElement.ChildNodes)
				{
					XmlElement element = node as XmlElement;
					if (element != null)
					{
						if (element.Name == "Resolution" || element.Name == "DefaultResolution")
						{
							// GetAttribute returns an empty string for a missing attribute, so
							// absent names or groups become "" rather than null.
							string stPlaceholderName = element.GetAttribute("PlaceholderName");
							string stCompilerVersion = element.GetAttribute("CompilerVersion");
							string stGroupName = element.GetAttribute("GroupName");
							string stResolution = element.InnerText;
							Version compilerVersion = NULL_VERSION;
							if (!string.IsNullOrEmpty(stCompilerVersion))
							{
								try
								{
									compilerVersion = new Version(stCompilerVersion);
								}
								catch
								{
									// An unparseable version silently drops the whole element
									// rather than failing the load.
									continue;
								}
							}
							LibraryProfileEntry entry = new LibraryProfileEntry(stPlaceholderName, stResolution, compilerVersion, stGroupName);
							if (element.Name == "Resolution")
								entriesList.Add(entry);
							else
								defaultResolutionEntriesList.Add(entry);
						}
						else if (element.Name == "BlacklistEntry")
						{
							string stDisplayName = element.InnerText;
							// Whitespace-only names are ignored; other names are stored untrimmed.
							if (stDisplayName.Trim().Length > 0)
								blacklist.Add(stDisplayName);
						}
					}
				}
			}
			entries = entriesList.ToArray();
			defaultResolutionEntries = defaultResolutionEntriesList.ToArray();
		}

		/// <summary>
		/// Stores each entry in its placeholder's inner table, creating the table on first use, and
		/// returns only entries actually stored. The handler is consulted only when an entry
		/// already exists and differs in resolution or group; identical duplicates are stored and
		/// reported without asking. Example: stored (P, 1.0) resolves to "A", incoming resolves to
		/// "B", handler returns false, so "A" stays and the incoming entry is absent from the
		/// result.
		/// </summary>
		private LibraryProfileEntry[] MergeEntries(LibraryProfileEntry[] entries, bool defaultResolutions, LibraryProfileImportOverwriteHandler overwriteHandler)
		{
			List<LibraryProfileEntry> mergedEntries = new List<LibraryProfileEntry>();
			if (entries != null && entries.Length > 0)
			{
				foreach (LibraryProfileEntry entry in entries)
				{
					Dictionary<Version, LibraryProfileEntry> table;
					// TryGetValue leaves table null when the placeholder is new.
					GetEntryTable(defaultResolutions).TryGetValue(entry.PlaceholderName, out table);
					if (table == null)
					{
						table = new Dictionary<Version, LibraryProfileEntry>();
						GetEntryTable(defaultResolutions)[entry.PlaceholderName] = table;
					}
					LibraryProfileEntry existingEntry;
					table.TryGetValue(entry.CompilerVersion, out existingEntry);
					if (existingEntry != null && (existingEntry.Resolution != entry.Resolution || existingEntry.GroupName != entry.GroupName) && overwriteHandler != null)
					{
						if (overwriteHandler(existingEntry, entry))
						{
							table[entry.CompilerVersion] = entry;
							mergedEntries.Add(entry);
						}
					}
					else
					{
						table[entry.CompilerVersion] = entry;
						mergedEntries.Add(entry);
					}
				}
			}
			return mergedEntries.ToArray();
		}

		/// <summary>
		/// File.Create truncates the existing file, and the full merged state is written, not only
		/// the latest import.
		/// </summary>
		private void Save()
		{
			using (Stream stream = File.Create(_stReposProfile))
				Export(stream, GetEntries(false), GetEntries(true), Blacklist);
		}
		#endregion
		#region Import, Export

		public void Import(Stream stream, LibraryProfileImportOverwriteHandler overwriteHandler, out LibraryProfileEntry[] entries, out LibraryProfileEntry[] defaultResolutionEntries, out LibraryProfileBlacklist blacklist)
		{
			if (GetEntryTable(false) == null || GetEntryTable(true) == null || _blacklist == null)
				Initialize();
			LibraryProfileEntry[] importedEntries, importedDefaultResolutionEntries;
			// The out blacklist gets only the names from this stream, not the merged set.
			LoadProfile(stream, out importedEntries, out importedDefaultResolutionEntries, out blacklist);

			entries = MergeEntries(importedEntries, false, overwriteHandler);
			defaultResolutionEntries = MergeEntries(importedDefaultResolutionEntries, true, overwriteHandler);

			MergeBlacklist(blacklist);
			// LoadProfile runs before any merge, so a parse error throws with memory and the
			// stored file left unchanged.
			Save();
		}

		/// <summary>
		/// Writes the XML into a memory buffer first, so the target stream receives bytes only once
		/// the document is complete; the target stream is not closed.
		/// </summary>
		public void Export(Stream stream, IEnumerable<LibraryProfileEntry> entries, IEnumerable<LibraryProfileEntry> defaultResolutionEntries, LibraryProfileBlacklist blacklist)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (entries == null)
				throw new ArgumentNullException("entries");
			if (defaultResolutionEntries == null)
				throw new ArgumentNullException("defaultResolutionEntries");
			using (MemoryStream xmlStream = new MemoryStream())
			{
				using (XmlTextWriter xmlWriter = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8))
				{
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("LibraryProfile");
					foreach (LibraryProfileEntry profileEntry in entries)
					{
						xmlWriter.WriteStartElement("Resolution");
						xmlWriter.WriteAttributeString("PlaceholderName", profileEntry.PlaceholderName);
						if (profileEntry.CompilerVersion != null && profileEntry.CompilerVersion != NULL_VERSION)
							xmlWriter.WriteAttributeString("CompilerVersion", profileEntry.CompilerVersion.ToString());
						// Omitting an empty group matches LoadProfile, which reads a missing
						// attribute as "".
						if (!string.IsNullOrEmpty(profileEntry.GroupName))
							xmlWriter.WriteAttributeString("GroupName", profileEntry.GroupName);
						xmlWriter.WriteString(profileEntry.Resolution);
						xmlWriter.WriteEndElement();
					}
					foreach (LibraryProfileEntry profileEntry in defaultResolutionEntries)
					{
						xmlWriter.WriteStartElement("DefaultResolution");
						xmlWriter.WriteAttributeString("PlaceholderName", profileEntry.PlaceholderName);
						if (profileEntry.CompilerVersion != null && profileEntry.CompilerVersion != NULL_VERSION)
							xmlWriter.WriteAttributeString("CompilerVersion", profileEntry.CompilerVersion.ToString());
						if (!string.IsNullOrEmpty(profileEntry.GroupName))
							xmlWriter.WriteAttributeString("GroupName", profileEntry.GroupName);
						xmlWriter.WriteString(profileEntry.Resolution);
						xmlWriter.WriteEndElement();
					}
					// Unlike the entry lists, a null blacklist is allowed and writes no
					// BlacklistEntry elements.
					if (blacklist != null)
					{
						foreach (string stDisplayName in blacklist.GetEntries())
						{
							xmlWriter.WriteStartElement("BlacklistEntry");
							xmlWriter.WriteString(stDisplayName);
							xmlWriter.WriteEndElement();
						}
					}
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
				}
				// Taken after the writer is disposed, so everything written has been flushed into
				// the buffer.
				byte[] bytes = xmlStream.ToArray();
				stream.Write(bytes, 0, bytes.Length);
			}
		}
		#endregion
		#region Blacklist

		/// <summary>
		/// Lazily rebuilds from disk only if the blacklist was never initialized.
		/// </summary>
		public LibraryProfileBlacklist Blacklist
		{
			get
			{
				if (_blacklist == null)
					Initialize();
				return _blacklist;
			}
		}
		#endregion
		#region Helpers

		private Dictionary<string, Dictionary<Version, LibraryProfileEntry>> GetEntryTable(bool defaultResolution)
		{
			if (defaultResolution == true)
				return _defaultResolutionEntries;
			else
				return _entries;
		}

		/// <summary>
		/// Adds into _blacklist, so names differing only in case collapse to the first one stored.
		/// </summary>
		private void MergeBlacklist(LibraryProfileBlacklist blacklist)
		{
			if (blacklist != null)
			{
				foreach (string stDisplayName in blacklist.GetEntries())
					_blacklist.Add(stDisplayName);
			}
		}
		#endregion
	}
	#endregion


	#region other types

	/// <summary>
	/// Immutable value set once at construction; the manager replaces entries rather than modifying
	/// them.
	/// </summary>
	internal class LibraryProfileEntry
	{
		private string _stPlaceholderName;
		private string _stResolution;
		private Version _compilerVersion;
		private string _stGroupName;

		internal LibraryProfileEntry(string stPlaceholderName, string stResolution, Version compilerVersion, string stGroupName)
		{
			_stPlaceholderName = stPlaceholderName;
			_stResolution = stResolution;
			_compilerVersion = compilerVersion;
			_stGroupName = stGroupName;
		}
		public string PlaceholderName
		{
			get
			{
				return _stPlaceholderName;
			}
		}
		public Version CompilerVersion
		{
			get
			{
				return _compilerVersion;
			}
		}
		public string Resolution
		{
			get
			{
				return _stResolution;
			}
		}
		public string GroupName
		{
			get
			{
				return _stGroupName;
			}
		}
	}

	#region Blacklist

	internal class LibraryProfileBlacklist
	{
		/// <summary>
		/// A dictionary used as a set with ignored values; with OrdinalIgnoreCase, "Foo" and "FOO"
		/// are one name and the first casing added is kept.
		/// </summary>
		private Dictionary<string, object> _set = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public LibraryProfileBlacklist()
		{
		}

		#region Methods

		/// <summary>
		/// Copies the keys into a new array in dictionary order, so callers can enumerate it while
		/// the set changes.
		/// </summary>
		public string[] GetEntries()
		{
			string[] entries = new string[_set.Count];
			int i = 0;
			foreach (string entry in _set.Keys)
				entries[i++] = entry;
			return entries;
		}

		public bool Contains(string displayName)
		{
			return _set.ContainsKey(displayName);
		}

		/// <summary>
		/// Re-adding an existing name is a no-op, and a null name throws.
		/// </summary>
		public void Add(string displayName)
		{
			_set[displayName] = null;
		}

		public void Remove(string displayName)
		{
			// Removing an absent name does nothing.
			_set.Remove(displayName);
		}
		#endregion
	}
	#endregion
	#endregion

	/// <summary>
	/// Returns true to let the new entry replace the conflicting stored one; false keeps the stored
	/// entry.
	/// </summary>
	internal delegate bool LibraryProfileImportOverwriteHandler(LibraryProfileEntry existingEntry, LibraryProfileEntry newEntry);
}
