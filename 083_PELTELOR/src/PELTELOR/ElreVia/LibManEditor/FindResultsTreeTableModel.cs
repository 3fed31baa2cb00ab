/*
 * Builds the rows of a library search. Find walks every library in the browser and, recursively,
 * each visible node that provides a language model. It matches the lowered search text against
 * library titles, node names and node comments. Candidates go into a ResultSet, which keeps one
 * row per title, company and object Guid, prefers the higher library version, and counts exact
 * matches so the walk can stop once maxResults of them exist. The collected rows are then added as
 * root nodes: exact matches first, then partial, then comment matches. The total is capped at
 * maxResults, and a placeholder row is added when nothing was found.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	internal class FindResultsTreeTableModel : AbstractTreeTableModel
	{
		private readonly ILibraryBrowser _libraryBrowser;
		private ResultSet _result = new ResultSet();
		private string _findWhat;

		internal FindResultsTreeTableModel(ILibraryBrowser libraryBrowser)
		{
			_libraryBrowser = libraryBrowser;
			// The renderer receives a delegate rather than the string, so it reads whatever
			// _findWhat the latest Find call stored.
			UnderlyingModel.AddColumn(Strings.ColumnMatch, HorizontalAlignment.Left, new FindResultsNodeRenderer(() => _findWhat), TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.Library, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		internal void Find(string findWhat, string[] libraryFilter, int maxResults)
		{
			// Stored before the blank check, so the renderer also sees an empty or whitespace
			// search text.
			_findWhat = findWhat;

			// Null, empty or whitespace text returns here without adding any row, not even the
			// nothing-found placeholder.
			if( string.IsNullOrWhiteSpace(findWhat) )
				return;

			// Both sides of each comparison are lowered with the current culture, which makes
			// matching case-insensitive.
			findWhat = findWhat.ToLower();

			if (_libraryBrowser != null)
			{
				foreach (ILibraryBrowserLibrary lib in _libraryBrowser.Libraries)
				{
					// A null filter admits every library. Otherwise the library's name must equal
					// one of the entries exactly.
					if (null != libraryFilter &&
						Array.IndexOf(libraryFilter, lib.Name) < 0)
						continue;

					string libTitle;
					AbstractVersion iecVersion;
					string libCompany;
					// A library whose display name cannot be parsed is skipped together with all
					// of its nodes. The casts below assume the parsed version is an ExactVersion;
					// any other kind throws InvalidCastException.
					if( Common.ParseDisplayName(lib.Name, out libTitle, out iecVersion, out libCompany) )
					{
						var titleQuality = GetMatchQuality(libTitle.ToLower(), findWhat);
						switch (titleQuality)
						{
							case MatchQuality.Full:
								_result.Add(new FindResultsLibraryTreeTableNode(lib.Name, libTitle,
									((ExactVersion) iecVersion).ToVersion(),
									libCompany, MatchType.Exact));
								break;
							case MatchQuality.Partial:
								_result.Add(new FindResultsLibraryTreeTableNode(lib.Name, libTitle,
									((ExactVersion)iecVersion).ToVersion(),
									libCompany, MatchType.Partial));
								break;
						}
					}
					else
						continue;

					// Only exact matches count toward the limit, so partial and comment matches
					// never stop the walk.
					if (EnoughResultsFound(maxResults))
						break;

					// The library's nodes are searched even when its title did not match. The
					// library's identity is passed down into every object row.
					Find(lib.Name, libTitle, ((ExactVersion)iecVersion).ToVersion(), libCompany, lib.Nodes, findWhat, maxResults);
					if (EnoughResultsFound(maxResults))
						break;
				}
			}

			//Add the exact matches before the partial matches
			foreach (AbstractFindResultsTreeTableNode node in _result)
			{
				// maxResults is decremented across all three passes, so it caps the total number
				// of rows. Example: with maxResults 3, two exact results and four partial ones,
				// both exact rows are added, then one partial row, then nothing more.
				if (node.Match == MatchType.Exact)
					if( maxResults-- > 0 )
						UnderlyingModel.AddRootNode(node);
			}
			foreach (AbstractFindResultsTreeTableNode node in _result)
			{
				if (node.Match == MatchType.Partial)
					if (maxResults-- > 0)
						UnderlyingModel.AddRootNode(node);
			}
			foreach (AbstractFindResultsTreeTableNode node in _result)
			{
				if (node.Match == MatchType.Comment)
					if (maxResults-- > 0)
						UnderlyingModel.AddRootNode(node);
			}

			// Sentinel.ChildCount counts every root node in the model, so the placeholder appears
			// only when the model has no rows at all.
			if( UnderlyingModel.Sentinel.ChildCount == 0 )
				UnderlyingModel.AddRootNode(new FindResultsNothingFoundTreeTableNode());
		}

		/// <summary>
		/// Depth-first walk over one library's node tree, using the same limit rule. A node
		/// rejected by the checks below is skipped with its whole subtree, because the recursion
		/// comes after those checks.
		/// </summary>
		private void Find(string libraryDisplayName, string libraryTitle, System.Version libraryVersion, string libraryCompany, ILibraryBrowserNode[] nodes, string findWhat, int maxResults)
		{
			foreach (ILibraryBrowserNode node in nodes)
			{
				if (node.IsHidden || !node.ProvidesLanguageModel)
					continue;

				// The build-exclusion flag exists only on ILibraryBrowserNode2, so a node that
				// implements only the older interface is never excluded by it.
				if( node is ILibraryBrowserNode2 && ((ILibraryBrowserNode2)node).IsExcludedFromBuild )
					continue;

				string nodeName = node.Name.ToLower();
				var nameQuality = GetMatchQuality(nodeName, findWhat);
				switch (nameQuality)
				{
					case MatchQuality.Full:
						_result.Add(new FindResultsObjectTreeTableNode(libraryDisplayName, libraryTitle,
							libraryVersion, libraryCompany, node, MatchType.Exact));
						break;
					case MatchQuality.Partial:
						_result.Add(new FindResultsObjectTreeTableNode(libraryDisplayName, libraryTitle,
							libraryVersion, libraryCompany, node, MatchType.Partial));
						break;
				}
				// The limit is checked after each possible addition, so it can take effect partway
				// through a single node's checks.
				if (EnoughResultsFound(maxResults))
					break;

				// A null comment is treated as empty. An empty text never contains the non-empty
				// search text, so such a node gets no comment match.
				string comment = node.Comment ?? string.Empty;
				var commentQuality = GetMatchQuality(comment.ToLower(), findWhat);
				// The comment match is proposed independently of the name match, so one node can
				// yield two candidates; ResultSet.Add decides which of them are kept.
				if (commentQuality != MatchQuality.None)
				{
					_result.Add(new FindResultsObjectTreeTableNode(libraryDisplayName, libraryTitle,
						libraryVersion, libraryCompany, node, MatchType.Comment));
				}
				if (EnoughResultsFound(maxResults))
					break;

				Find(libraryDisplayName, libraryTitle, libraryVersion, libraryCompany, node.Nodes, findWhat, maxResults);
				if (EnoughResultsFound(maxResults))
					break;
			}
		}

		private enum MatchQuality
		{
			None = 0,
			Partial = 1,
			Full = 2,
		}

		/// <summary>
		/// Full means the text equals the search text, found by combining Contains with an equal
		/// length. Example: searching "timer" gives Full for "timer", Partial for "mytimer" and
		/// None for "tim".
		/// </summary>
		private static MatchQuality GetMatchQuality(string lowerText, string lowerFindWhat)
		{
			if (lowerText.Contains(lowerFindWhat))
			{
				if (lowerText.Length == lowerFindWhat.Length)
				{
					return MatchQuality.Full;
				}
				return MatchQuality.Partial;
			}
			return MatchQuality.None;
		}

		private bool EnoughResultsFound(int maxResult)
		{
			return _result.ExactMatchCount >= maxResult;
		}

		/// <summary>
		/// Set of result rows keyed by EqualityComparer on title, company and object Guid. It
		/// resolves collisions with CompareQuality and tracks how many held rows are exact matches.
		/// Only Add, Clear, Contains, CopyTo, Count, Remove and enumeration do work; the other set
		/// operations throw NotSupportedException.
		/// </summary>
		private class ResultSet : ISet<AbstractFindResultsTreeTableNode>
		{
			private LDictionary<AbstractFindResultsTreeTableNode, AbstractFindResultsTreeTableNode> _inner;

			internal int ExactMatchCount { get; private set; }

			internal ResultSet()
			{
				EqualityComparer comparer = new EqualityComparer();
				_inner = new LDictionary<AbstractFindResultsTreeTableNode, AbstractFindResultsTreeTableNode>(comparer);
			}

			public bool Add(AbstractFindResultsTreeTableNode item)
			{
				AbstractFindResultsTreeTableNode existing;
				_inner.TryGetValue(item, out existing);
				if (existing == null)
				{
					_inner[item] = item;
					if (item.Match == MatchType.Exact)
						++ExactMatchCount;
					return true;
				}

				switch (existing.CompareQuality(item))
				{
					case QualityComparison.Different:
						_inner[item] = item;
						if (item.Match == MatchType.Exact)
							++ExactMatchCount;
						return true;
					case QualityComparison.Better:
						return false;
					case QualityComparison.Equal:
						return false;
					case QualityComparison.Worse:
						_inner.Remove(existing);
						_inner[item] = item;
						if (existing.Match == MatchType.Exact)
							--ExactMatchCount;
						if (item.Match == MatchType.Exact)
							++ExactMatchCount;
						return true;
				}
				return false;
			}

			public void ExceptWith(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public void IntersectWith(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public bool IsProperSubsetOf(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public bool IsProperSupersetOf(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public bool IsSubsetOf(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public bool IsSupersetOf(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public bool Overlaps(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public bool SetEquals(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public void SymmetricExceptWith(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			public void UnionWith(IEnumerable<AbstractFindResultsTreeTableNode> other)
			{
				throw new NotSupportedException();
			}

			void ICollection<AbstractFindResultsTreeTableNode>.Add(AbstractFindResultsTreeTableNode item)
			{
				Add(item);
			}

			public void Clear()
			{
				_inner.Clear();
				ExactMatchCount = 0;
			}

			/// <summary>
			/// Besides equality under the comparer, this also requires the same display name and
			/// object Guid.
			/// </summary>
			public bool Contains(AbstractFindResultsTreeTableNode item)
			{
				AbstractFindResultsTreeTableNode existing;
				_inner.TryGetValue(item, out existing);
				if (existing == null)
					return false;
				if (existing.LibraryDisplayName != item.LibraryDisplayName)
					return false;
				if (existing.ObjectGuid != item.ObjectGuid)
					return false;
				return true;
			}

			public void CopyTo(AbstractFindResultsTreeTableNode[] array, int arrayIndex)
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

			/// <summary>
			/// Decrements the exact count only when the removed row was an exact match, so
			/// ExactMatchCount keeps matching the rows held.
			/// </summary>
			public bool Remove(AbstractFindResultsTreeTableNode item)
			{
				AbstractFindResultsTreeTableNode existing;
				_inner.TryGetValue(item, out existing);
				if (existing == null)
					return false;
				_inner.Remove(existing);
				if (existing.Match == MatchType.Exact)
					--ExactMatchCount;
				return true;
			}

			public IEnumerator<AbstractFindResultsTreeTableNode> GetEnumerator()
			{
				return _inner.Keys.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return _inner.Keys.GetEnumerator();
			}

			private class EqualityComparer : IEqualityComparer<AbstractFindResultsTreeTableNode>
			{
				public bool Equals(AbstractFindResultsTreeTableNode x, AbstractFindResultsTreeTableNode y)
				{
					if (x.LibraryTitle != y.LibraryTitle)
						return false;
					if (x.LibraryCompany != y.LibraryCompany)
						return false;
					if (x.ObjectGuid != y.ObjectGuid)
						return false;
					return true;
				}

				public int GetHashCode(AbstractFindResultsTreeTableNode obj)
				{
					// Starts from a fixed seed and XORs in the same three fields that Equals
					// compares, so rows that are equal also hash alike.
					int hash = typeof (AbstractFindResultsTreeTableNode).GetHashCode();
					hash ^= obj.LibraryTitle.GetHashCode();
					hash ^= obj.LibraryCompany.GetHashCode();
					hash ^= obj.ObjectGuid.GetHashCode();
					return hash;
				}
			}
		}
	}
}
