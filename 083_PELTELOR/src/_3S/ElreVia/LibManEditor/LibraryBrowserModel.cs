/*
 * Builds and maintains the library browser's tree from the libraries held in the managed library
 * repositories. Refill clears everything and gathers libraries with their repositories as two
 * parallel lists. It filters them by callback, by company and, outside expert mode, by latest
 * version, then adds nodes either under category nodes or flat at the root, and sorts. Repository
 * Installed and Uninstalled events keep the tree current between refills, and installs that arrive
 * while SuspendUpdate is in effect are queued until ResumeUpdate replays them. Dictionaries keyed
 * by formatted display strings keep one node per key, and two lists of leaf nodes let uninstalls
 * find the nodes to drop.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Win32;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	internal class LibraryBrowserModel : AbstractTreeTableModel
	{
		#region Fields
		
		/// <summary>
		/// Leaf nodes for single versions under title-company nodes, including the "*" entries;
		/// OnUninstalled scans this list to find the nodes of a removed library.
		/// </summary>
		private LList<LibraryVersionNode> _allVersionNodes = new LList<LibraryVersionNode>();
		/// <summary>
		/// Leaf title-version-company nodes, scanned by OnUninstalled in the same way.
		/// </summary>
		private LList<LibraryTitleVersionCompanyNode> _allTitleCompanyVersionNodes = new LList<LibraryTitleVersionCompanyNode>();
		
		/// <summary>
		/// Installed events received while updates are suspended; ResumeUpdate replays them and
		/// then clears the list when the suspend count returns to zero.
		/// </summary>
		private LList<ManagedLibraryEventArgs> _deferredInstalledEventArgs
			= new LList<ManagedLibraryEventArgs>();
		
		/// <summary>
		/// Repository set by the last Refill; null means all repositories, otherwise events from
		/// any other repository are ignored.
		/// </summary>
		private IManagedLibraryRepository _repositoryFilter;
		
		// Nodes only:
		
		// Yields (pretty) category strings (like "IEC |Test" which is then split into "IEC" and "Test")
		// to LibraryCategoryNodes.
		private LDictionary<string, LibraryCategoryNode> _categoryNodes
			= new LDictionary<string, LibraryCategoryNode>();
		
		// Yields title + company strings (like "Foo (Company)") to LibraryTitleCompanyNodes.
		private LDictionary<string, LibraryTitleCompanyNode> _titleCompanyNodes
			= new LDictionary<string, LibraryTitleCompanyNode>();
		
		// Yields title + version + company strings (like "Foo, 2.1.0.0 (Company)")
		// to LibraryTitleVersionCompanyNodes.
		private LDictionary<string, LibraryTitleVersionCompanyNode> _titleVersionCompanyNodes
			= new LDictionary<string, LibraryTitleVersionCompanyNode>();
		
		/// <summary>
		/// Grouping and expert mode come from the last Refill, insert mode from the constructor;
		/// together they decide which node kinds the AddNodesForLibrary_* methods build.
		/// </summary>
		private bool _bGroupByCategory;
		private bool _bExpertMode;
		private bool _bInsertMode;
		
		/// <summary>
		/// Nesting depth of SuspendUpdate calls; installs are deferred while it is above zero.
		/// </summary>
		private int _nSuspendUpdate;
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Sets up the single column; bOmitVersions only reaches the renderer, while insert mode is
		/// also kept here for node building.
		/// </summary>
		public LibraryBrowserModel(bool bInsertMode, bool bOmitVersions)
		{
			UnderlyingModel.AddColumn(
				string.Empty,
				System.Windows.Forms.HorizontalAlignment.Left,
				new LibraryBrowserTreeTableViewRenderer(bInsertMode, bOmitVersions),
				TextBoxTreeTableViewEditor.TextBox,
				false);
			
			_bInsertMode = bInsertMode;
		}
		
		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// Subscribes to every repository returned at call time. DetachFromEvents can remove these
		/// handlers with new delegate instances because delegates for the same method on the same
		/// object compare equal.
		/// </summary>
		public void AttachToEvents()
		{
			foreach (IManagedLibraryRepository repos in Common.ManagedLibraryMgr.GetAllRepositories())
			{
				repos.Installed	 += new ManagedLibraryEventHandler(OnInstalled);
				repos.Uninstalled+= new ManagedLibraryEventHandler(OnUninstalled);
			}
		}
		
		public void DetachFromEvents()
		{
			foreach (IManagedLibraryRepository repos in Common.ManagedLibraryMgr.GetAllRepositories())
			{
				repos.Installed -= new ManagedLibraryEventHandler(OnInstalled);
				repos.Uninstalled-= new ManagedLibraryEventHandler(OnUninstalled);
			}
		}
		
		public void SuspendUpdate()
		{
			_nSuspendUpdate++;
		}
		
		/// <summary>
		/// Each call undoes one SuspendUpdate, and only the outermost one replays the queued
		/// installs. The replay uses the filter and grouping in force at replay time, not those at
		/// the time of the event, then sorts once.
		/// </summary>
		public void ResumeUpdate()
		{
			_nSuspendUpdate--;
			if (_nSuspendUpdate < 0)
			{
				throw new InvalidOperationException(@"Unbalanced calls to SuspendUpdate/ResumeUpdate");
			}
			if (_nSuspendUpdate > 0)
			{
				return;
			}
			
			foreach (var e in _deferredInstalledEventArgs)
			{
				if (_repositoryFilter == null || _repositoryFilter == e.Repository)
				{
					if (_bGroupByCategory)
					{
						AddNodesForLibrary_GroupByCategory(e.Library, e.Repository);
					}
					else
					{
						AddNodesForLibrary_Flat(e.Library, e.Repository);
					}
				}
			}
			
			_deferredInstalledEventArgs.Clear();
			base.Sort(null, true, LibraryBrowserComparer.Singleton);
		}
		
		/// <summary>
		/// Rebuilds the whole tree and returns the distinct non-empty company names of the
		/// libraries that survived all filters. A null stCompanyFilter or filterCallback disables
		/// that filter.
		/// </summary>
		public string[] Refill(
			IManagedLibraryRepository			repositoryFilter,
			string								stCompanyFilter,
			bool								bGroupByCategory,
			bool								bExpertMode,
			LibraryBrowserFilterCallback		filterCallback)
		{
			_repositoryFilter = repositoryFilter;
			_bGroupByCategory = bGroupByCategory;
			_bExpertMode = bExpertMode;
			
			_allVersionNodes.Clear();
			_allTitleCompanyVersionNodes.Clear();
			
			_categoryNodes.Clear();
			_titleCompanyNodes.Clear();
			_titleVersionCompanyNodes.Clear();
			// Node dictionaries and root nodes are cleared together so no lookup can return a node
			// that is no longer in the tree.
			UnderlyingModel.ClearRootNodes();
			
			// Determine libraries and repositories
			LList<IManagedLibrary> libraries;
			LList<IManagedLibraryRepository> repositories;
			
			LHashSet<string> lhs = new LHashSet<string>();
			
			// libraries[i] and repositories[i] stay paired throughout; every later removal must
			// drop the same index from both lists.
			if (repositoryFilter != null)
			{
				try
				{
					libraries = new LList<IManagedLibrary>(Common.ManagedLibraryMgr.GetAllLibraries(repositoryFilter));
				}
				catch (Exception e)
				{
					// If the filtered repository cannot be read, a warning is shown and the tree
					// stays empty.
					SystemInstances.Engine.MessageService.Warning(e.Message);
					libraries = new LList<IManagedLibrary>();
				}
				
				if (filterCallback != null)
				{
					// Loops backward so RemoveAt does not shift entries not yet visited.
					for (int i = libraries.Count-1; i >= 0; i--)
					{
						if (!filterCallback(libraries[i], Common.ManagedLibraryMgr, bExpertMode))
						{
							libraries.RemoveAt(i);
						}
					}
				}
				
				// Every kept library came from the filtered repository, so the repository list
				// repeats it once per library.
				repositories = new LList<IManagedLibraryRepository>();
				foreach (IManagedLibrary lib in libraries)
				{
					repositories.Add(repositoryFilter);
				}
			}
			else
			{
				IManagedLibraryRepository[] reposArray = Common.ManagedLibraryMgr.GetAllRepositories();
				Debug.Assert(reposArray != null);
				
				// In insert mode this tracks display names already taken, so a library offered by
				// several repositories is listed only from the first repository that yields it.
				LHashSet<string> hashSet = new LHashSet<string>();
				
				libraries = new LList<IManagedLibrary>();
				repositories = new LList<IManagedLibraryRepository>();
				foreach (IManagedLibraryRepository repos in reposArray)
				{
					// A repository whose libraries cannot be read is skipped without a message,
					// and the others still load.
					try
					{
						IManagedLibrary[] libs = Common.ManagedLibraryMgr.GetAllLibraries(repos);
						Debug.Assert(libs != null);
						foreach (IManagedLibrary lib in libs)
						{
							if (_bInsertMode && hashSet.Contains(lib.DisplayName))
							{
								continue;
							}
							
							if (filterCallback != null && !filterCallback(lib, Common.ManagedLibraryMgr, bExpertMode))
							{
								continue;
							}
							
							libraries.Add(lib);
							repositories.Add(repos);
							hashSet.Add(lib.DisplayName);
						}
					}
					catch
					{
						
					}
				}
			}
			
			// The company match is an exact, case-sensitive string comparison.
			if (stCompanyFilter != null)
			{
				for (int i = libraries.Count-1; i >= 0; i--)
				{
					if (stCompanyFilter != libraries[i].Company)
					{
						libraries.RemoveAt(i);
						repositories.RemoveAt(i);
					}
				}
			}
			
			// In non-_bExpertMode, ensure that only libraries with the highest version are displayed:
			if (!_bExpertMode)
			{
				// The first pass finds the highest version for each title and company, and the
				// second drops the rest. For example, Foo 1.0 and Foo 2.1 from the same company
				// leave only 2.1, while two repositories both holding Foo 2.1 keep both entries
				// because Version compares by value.
				LDictionary<string, Version> latestVersions = new LDictionary<string, Version>();
				foreach (IManagedLibrary lib in libraries)
				{
					string stKey = string.Format(@"{0};{1}", lib.Title, lib.Company);
					Version latestVersion;
					latestVersions.TryGetValue(stKey, out latestVersion);
					if ((latestVersion == null || latestVersion < lib.Version))
					{
						latestVersions[stKey] = lib.Version;
					}
				}

				for (int i = libraries.Count-1; i >= 0; i--)
				{
					string stKey = string.Format(@"{0};{1}", libraries[i].Title, libraries[i].Company);
					Version latestVersion = latestVersions[stKey];
					if (libraries[i].Version != latestVersion)
					{
						libraries.RemoveAt(i);
						repositories.RemoveAt(i);
					}
				}
			}

			// Companies
			foreach (IManagedLibrary lib in libraries)
			{
				// Companies are collected only after all filters, so the returned names match what
				// is shown.
				if (!String.IsNullOrEmpty(lib.Company))
				{
					lhs.Add(lib.Company);
				}
			}

			if (_bGroupByCategory)
			{
				Refill_GroupByCategory(libraries, repositories);
			}
			else
			{
				Refill_Flat(libraries, repositories);
			}
			
			// Sorts once after all nodes exist rather than after each library.
			base.Sort(null, true, LibraryBrowserComparer.Singleton);
			
			string[] stCompanies = new string[lhs.Count];
			lhs.CopyTo(stCompanies);
			return stCompanies;
		}
		
		/// <summary>
		/// Removes a root node and drops its entry from the matching lookup dictionary. The key is
		/// found by a reference search because the node does not store it. Nodes call this when
		/// they become empty and have no parent.
		/// </summary>
		public void Remove(ITreeTableNode ttn)
		{
			UnderlyingModel.RemoveRootNode(ttn);
			
			if (ttn is LibraryCategoryNode)
			{
				string stKey = null;
				foreach (KeyValuePair<string, LibraryCategoryNode> kvp in _categoryNodes)
				{
					if (kvp.Value == ttn)
					{
						stKey = kvp.Key;
						break;
					}
				}
				if (stKey != null)
				{
					_categoryNodes.Remove(stKey);
				}
			}
			else if (ttn is LibraryTitleCompanyNode)
			{
				string stKey = null;
				foreach (KeyValuePair<string, LibraryTitleCompanyNode> kvp in _titleCompanyNodes)
				{
					if (kvp.Value == ttn)
					{
						stKey = kvp.Key;
						break;
					}
				}
				if (stKey != null)
				{
					_titleCompanyNodes.Remove(stKey);
				}
			}
			else if (ttn is LibraryTitleVersionCompanyNode)
			{
				string stKey = null;
				foreach (KeyValuePair<string, LibraryTitleVersionCompanyNode> kvp in _titleVersionCompanyNodes)
				{
					if (kvp.Value == ttn)
					{
						stKey = kvp.Key;
						break;
					}
				}
				if (stKey != null)
				{
					_titleVersionCompanyNodes.Remove(stKey);
				}
			}
		}
		
		/// <summary>
		/// Adds the paired lists index by index; Refill_Flat does the same for the flat layout.
		/// </summary>
		private void Refill_GroupByCategory(
			IList<IManagedLibrary>				libraries,
			IList<IManagedLibraryRepository>	repositories)
		{
			Debug.Assert(libraries != null);
			Debug.Assert(repositories != null);
			Debug.Assert(libraries.Count == repositories.Count);
			
			for (int i = 0; i < libraries.Count; i++)
			{
				IManagedLibrary library = libraries[i];
				IManagedLibraryRepository repos = repositories[i];
				AddNodesForLibrary_GroupByCategory(library, repos);
			}
		}
		
		private void Refill_Flat(
			IList<IManagedLibrary>				libraries,
			IList<IManagedLibraryRepository>	repositories)
		{
			Debug.Assert(libraries != null);
			Debug.Assert(repositories != null);
			Debug.Assert(libraries.Count == repositories.Count);
			
			for (int i = 0; i < libraries.Count; i++)
			{
				IManagedLibrary library = libraries[i];
				IManagedLibraryRepository repos = repositories[i];
				AddNodesForLibrary_Flat(library, repos);
			}
		}
		
		/// <summary>
		/// Places a library under each of its categories, so a library with two categories appears
		/// twice. A category such as "IEC|Test" is split at '|' into a root node "IEC", reused
		/// through _categoryNodes, and a child "Test", reused through AddCategory. A library with
		/// no categories goes under the empty-string category, which the node displays as the
		/// Miscellaneous text. Expert mode then adds a title-company node with version children;
		/// otherwise a single title-version-company leaf is added.
		/// </summary>
		private void AddNodesForLibrary_GroupByCategory(
			IManagedLibrary							library,
			IManagedLibraryRepository				repos)
		{
			// Category Nodes
			ICollection<string> stCategories;
			if (library is IManagedLibrary2)
			{
				stCategories = Common.GetCategories(library as IManagedLibrary2);
			}
			else
			{
				stCategories = null;
			}
			if (stCategories == null || stCategories.Count == 0)
			{
				stCategories = new string[] { String.Empty };
			}
			
			foreach (string stCategory in stCategories)
			{
				string[] stParts = stCategory.Split('|');
				Debug.Assert(stParts.Length > 0);
				
				LibraryCategoryNode lcn = null;
				for (int j = 0; j < stParts.Length; j++)
				{
					if (j == 0)
					{
						if (!_categoryNodes.TryGetValue(stParts[j], out lcn))
						{
							lcn = new LibraryCategoryNode(this, null, stParts[j]);
							UnderlyingModel.AddRootNode(lcn);
							_categoryNodes[stParts[j]] = lcn;
						}
					}
					else
					{
						Debug.Assert(lcn != null);
						lcn = lcn.AddCategory(stParts[j]);
					}
				}

				if (_bExpertMode)
				{
					Debug.Assert(lcn != null);
					LibraryTitleCompanyNode ltcn = lcn.AddTitleCompany(library.Title, library.Company);
					Debug.Assert(ltcn != null);

					AddVersionNode(ltcn, library, repos);
				}
				else
				{
					AddTitleVersionCompanyNode(lcn, library, repos);
				}
			}
		}
		
		/// <summary>
		/// Builds root nodes keyed by formatted strings. Expert mode makes one "Title (Company)"
		/// root per title and company, with version children. Otherwise there is one "Title,
		/// Version (Company)" root; interface libraries use "*" as their version, so all their
		/// versions collapse into one node that holds the first library added.
		/// </summary>
		private void AddNodesForLibrary_Flat(
			IManagedLibrary							library,
			IManagedLibraryRepository				repos)
		{
			if (_bExpertMode)
			{
				string s = string.Format(@"{0} ({1})", library.Title, library.Company);
				LibraryTitleCompanyNode ltcn;
				if (!_titleCompanyNodes.TryGetValue(s, out ltcn))
				{
					ltcn = new LibraryTitleCompanyNode(this, null, library.Title, library.Company);
					UnderlyingModel.AddRootNode(ltcn);
					_titleCompanyNodes[s] = ltcn;
				}

				Debug.Assert(ltcn != null);
				AddVersionNode(ltcn, library, repos);
			}
			else
			{
				string stVersion = IsInterfaceLibrary(library) ? "*" : library.Version.ToString();
				string s = string.Format(@"{0}, {1} ({2})", library.Title, stVersion, library.Company);
				LibraryTitleVersionCompanyNode ltvcn;
				if (!_titleVersionCompanyNodes.TryGetValue(s, out ltvcn))
				{
					ltvcn = new LibraryTitleVersionCompanyNode(
						this,
						null,
						library.Title,
						stVersion,
						library.Company,
						library,
						repos,
						Common.EnableSimplifiedLibraryHandling);
					UnderlyingModel.AddRootNode(ltvcn);

					_titleVersionCompanyNodes[s] = ltvcn;
					_allTitleCompanyVersionNodes.Add(ltvcn);
				}
			}
		}
		
		/// <summary>
		/// Adds the concrete version child, except for interface libraries in insert mode, and in
		/// insert mode also adds a "*" child with no library or repository. For example, in insert
		/// mode an interface library Foo 1.0 gets only "*", while a non-interface Foo 1.0 gets
		/// "1.0" and "*". The child dictionary keeps "*" to one per title-company node.
		/// </summary>
		private void AddVersionNode(
			LibraryTitleCompanyNode					ltcn,
			IManagedLibrary							library,
			IManagedLibraryRepository				repos)
		{
			Debug.Assert(ltcn != null);
			Debug.Assert(library != null);
			
			if (!_bInsertMode || !IsInterfaceLibrary(library))
			{
				_allVersionNodes.Add(ltcn.AddVersion(library.Version.ToString(), library, repos));
			}
			
			if (_bInsertMode)
			{
				// "Latest"
				_allVersionNodes.Add(ltcn.AddVersion("*", null, null));
			}
		}
		
		private void AddTitleVersionCompanyNode(
			LibraryCategoryNode						lcn,
			IManagedLibrary							library,
			IManagedLibraryRepository				repos)
		{
			Debug.Assert(lcn != null);
			Debug.Assert(library != null);
			
			// Interface libraries get "*", so all their versions share one leaf per category.
			string stVersion = IsInterfaceLibrary(library) ? "*" : library.Version.ToString();
			
			LibraryTitleVersionCompanyNode ltvcn = lcn.AddTitleVersionCompany(
				library.Title,
				stVersion.ToString(),
				library.Company,
				library,
				repos);
			_allTitleCompanyVersionNodes.Add(ltvcn);
		}
		
		#endregion

		#region Private Methods
		
		/// <summary>
		/// Removes every leaf whose library is the uninstalled one, compared by reference, and each
		/// node's Remove also prunes parents left empty. Unlike installs, uninstalls are applied
		/// even while updates are suspended.
		/// </summary>
		private void OnUninstalled(object sender, ManagedLibraryEventArgs e)
		{
			if (_repositoryFilter != null && e.Repository != _repositoryFilter)
			{
				return;
			}

			for (int i = _allVersionNodes.Count-1; i >= 0; i--)
			{
				if (_allVersionNodes[i].Library == e.Library)
				{
					_allVersionNodes[i].Remove();
					_allVersionNodes.RemoveAt(i);
				}
			}
			for (int i = _allTitleCompanyVersionNodes.Count-1; i >= 0; i--)
			{
				if (_allTitleCompanyVersionNodes[i].Library == e.Library)
				{
					_allTitleCompanyVersionNodes[i].Remove();
					_allTitleCompanyVersionNodes.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Applies an install at once and re-sorts, or queues it while updates are suspended; for
		/// queued events the repository filter is checked in ResumeUpdate.
		/// </summary>
		private void OnInstalled(object sender, ManagedLibraryEventArgs e)
		{
			if (_nSuspendUpdate == 0)
			{
				if (_repositoryFilter != null && _repositoryFilter != e.Repository)
				{
					return;
				}
				if (_bGroupByCategory)
				{
					AddNodesForLibrary_GroupByCategory(e.Library, e.Repository);
				}
				else
				{
					AddNodesForLibrary_Flat(e.Library, e.Repository);
				}
				
				base.Sort(null, true, LibraryBrowserComparer.Singleton);
			}
			else
			{
				_deferredInstalledEventArgs.Add(e);
			}
		}
		
		/// <summary>
		/// True only when the library's project info holds the bool value true under
		/// "IsInterfaceLibrary"; a null library, null project info or non-bool value gives false.
		/// </summary>
		private static bool IsInterfaceLibrary(IManagedLibrary library)
		{
			return library != null
				&& library.ProjectInfo != null
				&& library.ProjectInfo.GetValue("IsInterfaceLibrary")
					 is bool
				&& (bool) library.ProjectInfo.GetValue("IsInterfaceLibrary");
		}
		
		#endregion
	}
}
