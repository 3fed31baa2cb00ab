/*
 * Runs a debounced full-text search over the library browser's libraries and their object trees.
 * SetSearchString only records the text and the time; HandleTimerTick starts DoSetSearchString
 * once half a second has passed without a newer call. Matches on library titles, object names and
 * object comments are collected in a ResultSet, which keeps one entry per library title, company
 * and object GUID and prefers the higher library version. The results are then shown with exact
 * matches first, then partial, then comment matches, up to 500 rows. The model also acts as the
 * browser's progress callback and replaces its rows with index-generation status text while that
 * runs.
 */
namespace PELTELOR.ElreVia.LibManEditor
{
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.LibManObject;

	using System;
	using System.Collections.Generic;


	internal class FullTextSearchLibraryBrowserTreeTableModel : AbstractLibraryBrowserTreeTableModel, IProgressCallback
	{
		/// <summary>
		/// Collection stops once this many exact matches are held, and it also caps the total
		/// number of rows shown.
		/// </summary>
		private const int MAX_RESULTS = 500;


		/// <summary>
		/// Pending search text; null means no search is waiting for the timer.
		/// </summary>
		private string _delayedFindWhat = null;
		/// <summary>
		/// DateTime ticks of the latest SetSearchString call; each call restarts the delay.
		/// </summary>
		private long _delayTicks = 0;

		/// <summary>
		/// Obtained on the first search with this model as its progress callback, then reused.
		/// </summary>
		private ILibraryBrowser _libraryBrowser;

		/// <summary>
		/// Set by Cancel and reported through Aborting; nothing in this class clears it again.
		/// </summary>
		private bool _aborting;
		/// <summary>
		/// This field and the four below hold the progress state that UpdateProgress renders as
		/// rows.
		/// </summary>
		private string _task;
		private int _current;
		private int _total;
		private string _unit;
		private string _currentItem;

		internal FullTextSearchLibraryBrowserTreeTableModel(LibraryBrowserControl2.FilterCallback filterCallback, bool advanced, Action beginUpdateAction, Action endUpdateAction)
			: base(Strings.ColumnMatch, Strings.ColumnLibrary, filterCallback, advanced, beginUpdateAction, endUpdateAction) { }


		internal void SetSearchString(string findWhat)
		{
			_delayedFindWhat = findWhat;
			_delayTicks = DateTime.Now.Ticks;
		}


		private void DoSetSearchString(string findWhat)
		{
			// When the manager does not implement IManagedLibraryManager6, or yields no browser,
			// the search does nothing and the current rows stay.
			if (_libraryBrowser == null)
			{
				IManagedLibraryManager6 libManager = (Common.ManagedLibraryMgr as IManagedLibraryManager6);
				if (libManager == null)
					return;

				if (libManager is IManagedLibraryManager9)
					_libraryBrowser = ((IManagedLibraryManager9)libManager).GetLibraryBrowser(this, true);
				else
					_libraryBrowser = libManager.GetLibraryBrowser(this);
			}
			if (_libraryBrowser == null)
				return;

			// A blank search returns before the rows are cleared, so the previous results stay
			// visible.
			if (string.IsNullOrWhiteSpace(findWhat))
				return;

			// Both sides of every comparison are lowercased, which makes matching
			// case-insensitive.
			findWhat = findWhat.ToLower();

			try
			{
				this.BeginUpdate();

				this.UnderlyingModel.ClearRootNodes();

				ResultSet frWorkingResult = new ResultSet();

				foreach (ILibraryBrowserLibrary lib in _libraryBrowser.Libraries)
				{
					IManagedLibraryRepository repo;
					IManagedLibrary libEntry;
					// Libraries the manager cannot resolve, or that the filter callback rejects,
					// are skipped entirely.
					if ((libEntry = Common.ManagedLibraryMgr.FindLibrary(lib.Name, out repo)) == null)
						continue;

					if (this.FilterCallback != null && !this.FilterCallback(libEntry, this.Advanced))
						continue;

					string libTitle;
					AbstractVersion libVersion;
					string libCompany;
					if (Common.ParseDisplayName(lib.Name, out libTitle, out libVersion, out libCompany) && libVersion is ExactVersion)
					{
						switch (GetMatchQuality(libTitle.ToLower(), findWhat))
						{
							case MatchQuality.Full:
								frWorkingResult.Add(new FullTextSearchLibraryResultTreeTableNode(libTitle, ((ExactVersion)libVersion).ToVersion(),
									libCompany, FullTextSearchMatchType.Exact));
								break;

							case MatchQuality.Partial:
								frWorkingResult.Add(new FullTextSearchLibraryResultTreeTableNode(libTitle, ((ExactVersion)libVersion).ToVersion(),
									libCompany, FullTextSearchMatchType.Partial));
								break;
						}
					}
					// The cap is checked after the title match and again after the object search,
					// so a library can push the count past 500 only by the matches found in one
					// step.
					if (frWorkingResult.ExactMatchCount >= MAX_RESULTS)
						break;

					// When the display name does not parse to an ExactVersion, there is no Version
					// to attach, so the library's objects are not searched.
					if (!(libVersion is ExactVersion))
						continue;

					FindInLibrary(frWorkingResult, lib.Name, libTitle, ((ExactVersion)libVersion).ToVersion(),
					libCompany, lib.Nodes, findWhat);
					if (frWorkingResult.ExactMatchCount >= MAX_RESULTS)
						break;
				}
				{
					// One budget is shared by all three passes. Exact matches use it first, so
					// with 500 exact matches no partial or comment rows appear. After the budget
					// is used, the post-decrement test fails for every later item.
					int nCountLeft = MAX_RESULTS;

					// The rows are cleared again, so any progress rows added through the callback
					// methods while libraries were enumerated are removed before results are
					// listed.
					this.UnderlyingModel.ClearRootNodes();
					foreach (AbstractFullTextSearchLibraryBrowserTreeTableNode lbtn in frWorkingResult)
					{
						if (lbtn.Match == FullTextSearchMatchType.Exact)
						{
							if (nCountLeft-- > 0)
								this.UnderlyingModel.AddRootNode(lbtn);
						}
					}
					foreach (AbstractFullTextSearchLibraryBrowserTreeTableNode lbtn in frWorkingResult)
					{
						if (lbtn.Match == FullTextSearchMatchType.Partial)
						{
							if (nCountLeft-- > 0)
								this.UnderlyingModel.AddRootNode(lbtn);
						}
					}
					foreach (AbstractFullTextSearchLibraryBrowserTreeTableNode lbtn in frWorkingResult)
					{
						if (lbtn.Match == FullTextSearchMatchType.Comment)
						{
							if (nCountLeft-- > 0)
								this.UnderlyingModel.AddRootNode(lbtn);
						}
					}

					// A single text row reports that nothing was found instead of leaving the
					// table empty.
					if (this.UnderlyingModel.Sentinel.ChildCount == 0)
						this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(null, Strings.NoResultsFound));
				}
			}
			finally
			{
				this.EndUpdate();
			}
		}

		internal override void HandleTimerTick()
		{
			if (_delayedFindWhat != null)
			{
				// DateTime ticks are 100 ns units, so 5,000,000 ticks is 0.5 s. The pending text
				// is cleared before the search runs, so each recorded string is searched at most
				// once.
				if (DateTime.Now.Ticks - _delayTicks > 5000000L)
				{
					string findWhat = _delayedFindWhat;
					_delayedFindWhat = null;
					_delayTicks = 0;
					DoSetSearchString(findWhat);
				}
			}
		}


		internal override void Cancel()
		{
			_aborting = true;
		}


		/// <summary>
		/// The text matches fully when it contains the search text and has the same length, which
		/// is only the case when the two are equal. For example, "list" against "list" is Full,
		/// "arraylist" against "list" is Partial, and "array" against "list" is None.
		/// </summary>
		private static MatchQuality GetMatchQuality(string lowerText, string lowerFindWhat)
		{
			if (lowerText.Contains(lowerFindWhat))
			{
				if (lowerText.Length == lowerFindWhat.Length)
					return MatchQuality.Full;
				return MatchQuality.Partial;
			}
			return MatchQuality.None;
		}

		/// <summary>
		/// Walks the node tree depth-first. A node can be recorded for its name and separately for
		/// its comment, and the ResultSet decides which entry survives.
		/// </summary>
		private static void FindInLibrary(ResultSet result, string libraryDisplayName, string libraryTitle,
			Version libraryVersion, string libraryCompany, ILibraryBrowserNode[] nodes, string findWhat)
		{
			foreach (ILibraryBrowserNode n in nodes)
			{
				// Hidden nodes, nodes without a language model and nodes excluded from build are
				// skipped together with their whole subtree, because the recursion below is never
				// reached for them.
				if (n.IsHidden || !n.ProvidesLanguageModel)
					continue;

				if (n is ILibraryBrowserNode2)
				{
					if (((ILibraryBrowserNode2)n).IsExcludedFromBuild)
						continue;
				}

				string txtName = n.Name.ToLower();
				MatchQuality mq = GetMatchQuality(txtName, findWhat);
				switch (mq)
				{
					case MatchQuality.Full:
						result.Add(new FullTextSearchObjectResultTreeTableNode(libraryTitle, libraryVersion, libraryCompany,
							n, FullTextSearchMatchType.Exact));
						break;

					case MatchQuality.Partial:
						result.Add(new FullTextSearchObjectResultTreeTableNode(libraryTitle, libraryVersion, libraryCompany,
							n, FullTextSearchMatchType.Partial));
						break;
				}
				if (result.ExactMatchCount >= MAX_RESULTS)
					break;


				string txtComment = n.Comment ?? string.Empty;
				mq = GetMatchQuality(txtComment.ToLower(), findWhat);
				// Any containment in the comment counts; full and partial comment matches are not
				// distinguished, and they never add to ExactMatchCount.
				if (mq != MatchQuality.None)
				{
					result.Add(new FullTextSearchObjectResultTreeTableNode(libraryTitle, libraryVersion, libraryCompany,
						n, FullTextSearchMatchType.Comment));
				}
				if (result.ExactMatchCount >= MAX_RESULTS)
					break;

				// The recursion checks the cap itself, and the check after it stops the sibling
				// loop at this level as well.
				FindInLibrary(result, libraryDisplayName, libraryTitle, libraryVersion, libraryCompany, n.Nodes, findWhat);
				if (result.ExactMatchCount >= MAX_RESULTS)
					break;
			}
		}


		public bool Abortable
		{
			get { return true; }
			// Assignments are ignored; the search always reports that it can be aborted.
			set { }
		}

		public bool Aborting
		{
			get { return _aborting; }
		}

		/// <summary>
		/// Starts a new progress phase, resetting the counters before the status rows are redrawn.
		/// </summary>
		public void NextTask(string stTask, int nItemsTotal, string stItemsUnit)
		{
			_task = stTask;
			_current = 0;
			_total = nItemsTotal;
			_unit = stItemsUnit;
			_currentItem = string.Empty;
			UpdateProgress();
		}

		public void TaskProgress(string stItem)
		{
			_currentItem = stItem;
			_current++;
			UpdateProgress();
		}

		public void TaskProgress(string stItem, int nItemsCompletedIncrement)
		{
			_currentItem = stItem;
			_current += nItemsCompletedIncrement;
			UpdateProgress();
		}

		public void Finish()
		{ }

		public bool Finished
		{
			// Finished is true only when not aborting, the total is positive and the count has
			// reached the total; with a total of 0 it stays false.
			get { return !_aborting && _total > 0 && _current >= _total; }
		}

		private void UpdateProgress()
		{
			try
			{
				this.BeginUpdate();

				this.UnderlyingModel.ClearRootNodes();
				// Integer percentage; for example, 3 of 12 items gives 300 / 12 = 25. A total of 0
				// shows 0 instead of dividing.
				int nPercent = (_total > 0) ? 100 * _current / _total : 0;
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(Strings.GeneratingFulltextSearchIndex, null));
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(string.Format(Strings.ProcessingLibrary, _currentItem), null));
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(string.Format(Strings.GeneratingFulltextSearchIndexProgress, _current, _total, nPercent), null));
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(string.Empty, null));
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(Strings.OneTimeOperation1, null));
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(Strings.OneTimeOperation2, null));
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(Strings.OneTimeOperation3, null));
				this.UnderlyingModel.AddRootNode(new FullTextSearchTextTreeTableNode(Strings.OneTimeOperation4, null));
			}
			finally
			{
				this.EndUpdate();
			}
		}

		private enum MatchQuality
		{
			None = 0,
			Partial = 1,
			Full = 2
		}
		/// <summary>
		/// A result set keyed by library title, company and object GUID, with the version left out,
		/// so several versions of the same library or object collapse into one entry. Library
		/// result nodes carry Guid.Empty, so a library title and company pair keeps one library
		/// row. ExactMatchCount tracks how many stored entries are exact matches.
		/// </summary>
		private class ResultSet : ISet<AbstractFullTextSearchLibraryBrowserTreeTableNode>
		{
			private class EqualityComparer : IEqualityComparer<AbstractFullTextSearchLibraryBrowserTreeTableNode>
			{
				public bool Equals(AbstractFullTextSearchLibraryBrowserTreeTableNode x,
					AbstractFullTextSearchLibraryBrowserTreeTableNode y)
				{
					if (x.LibraryTitle != y.LibraryTitle)
						return false;
					if (x.LibraryCompany != y.LibraryCompany)
						return false;
					if (x.ObjectGuid != y.ObjectGuid)
						return false;

					return true;
				}

				public int GetHashCode(AbstractFullTextSearchLibraryBrowserTreeTableNode obj)
				{
					// The hash combines the same three fields that Equals compares, so equal nodes
					// always hash alike.
					int nHashCode = typeof(AbstractFullTextSearchLibraryBrowserTreeTableNode).GetHashCode();
					nHashCode ^= obj.LibraryTitle.GetHashCode();
					nHashCode ^= obj.LibraryCompany.GetHashCode();
					nHashCode ^= obj.ObjectGuid.GetHashCode();

					return nHashCode;
				}
			}


			private LDictionary<AbstractFullTextSearchLibraryBrowserTreeTableNode, AbstractFullTextSearchLibraryBrowserTreeTableNode> _inner;

			internal int ExactMatchCount
			{
				get;
				private set;
			}

			internal ResultSet()
			{
				EqualityComparer comp = new EqualityComparer();
				_inner = new LDictionary<AbstractFullTextSearchLibraryBrowserTreeTableNode, AbstractFullTextSearchLibraryBrowserTreeTableNode>(comp);
			}


			public bool Add(AbstractFullTextSearchLibraryBrowserTreeTableNode item)
			{
				AbstractFullTextSearchLibraryBrowserTreeTableNode lbtnOld;

				_inner.TryGetValue(item, out lbtnOld);
				// An entry with a new key is stored as is. For an existing key, CompareQuality
				// decides: when the stored node is Better or Equal (a higher or the same library
				// version), the new one is dropped.
				if (lbtnOld == null)
				{
					_inner[item] = item;
					if (item.Match == FullTextSearchMatchType.Exact)
						this.ExactMatchCount++;
					return true;
				}
				else
				{
					switch (lbtnOld.CompareQuality(item))
					{
						case FullTextSearchQualityComparison.Different:
							_inner[item] = item;
							if (item.Match == FullTextSearchMatchType.Exact)
								this.ExactMatchCount++;
							return true;

						case FullTextSearchQualityComparison.Better:
						case FullTextSearchQualityComparison.Equal:
							return false;

						// The stored node has the lower version, so it is replaced, and the
						// exact-match count is moved from the old node to the new one.
						case FullTextSearchQualityComparison.Worse:
							_inner.Remove(lbtnOld);
							_inner[item] = item;

							if (lbtnOld.Match == FullTextSearchMatchType.Exact)
								this.ExactMatchCount--;
							if (item.Match == FullTextSearchMatchType.Exact)
								this.ExactMatchCount++;

							return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Only the members the search uses are supported; these set operations throw
			/// NotSupportedException.
			/// </summary>
			public void ExceptWith(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public void IntersectWith(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public bool IsProperSubsetOf(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public bool IsProperSupersetOf(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public bool IsSubsetOf(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public bool IsSupersetOf(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public bool Overlaps(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public bool SetEquals(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public void SymmetricExceptWith(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }

			public void UnionWith(IEnumerable<AbstractFullTextSearchLibraryBrowserTreeTableNode> other) { throw new NotSupportedException(); }


			void ICollection<AbstractFullTextSearchLibraryBrowserTreeTableNode>.Add(AbstractFullTextSearchLibraryBrowserTreeTableNode item)
			{
				this.Add(item);
			}

			public void Clear()
			{
				_inner.Clear();
				this.ExactMatchCount = 0;
			}

			public bool Contains(AbstractFullTextSearchLibraryBrowserTreeTableNode item)
			{
				AbstractFullTextSearchLibraryBrowserTreeTableNode lbtnOld;

				_inner.TryGetValue(item, out lbtnOld);
				if (lbtnOld == null)
					return false;

				// A key match alone is not enough: the display name also carries the version, so
				// this is true only when the stored entry has the same version as the item.
				if (lbtnOld.LibraryDisplayName != item.LibraryDisplayName)
					return false;

				if (lbtnOld.ObjectGuid != item.ObjectGuid)
					return false;
					
				return true;
			}

			public void CopyTo(AbstractFullTextSearchLibraryBrowserTreeTableNode[] array, int arrayIndex)
			{
				_inner.Keys.CopyTo(array, arrayIndex);
			}

			public int Count
			{
				get { return _inner.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public bool Remove(AbstractFullTextSearchLibraryBrowserTreeTableNode item)
			{
				AbstractFullTextSearchLibraryBrowserTreeTableNode lbtnOld;

				_inner.TryGetValue(item, out lbtnOld);
				if (lbtnOld == null)
					return false;

				// The stored node, not the argument, is removed, so the count adjustment follows
				// the match type that was actually held.
				_inner.Remove(lbtnOld);

				if (lbtnOld.Match == FullTextSearchMatchType.Exact)
					this.ExactMatchCount--;

				return true;
			}

			public IEnumerator<AbstractFullTextSearchLibraryBrowserTreeTableNode> GetEnumerator()
			{
				// Enumeration goes over the dictionary keys, so the display passes see the stored
				// nodes.
				return _inner.Keys.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return _inner.Keys.GetEnumerator();
			}
		}
	}
}
