/*
 * Builds a tree from style entries by splitting each entry's name into tokens and sharing nodes
 * for shared leading tokens. The constructor sorts the tokenized entries and then walks each one
 * token by token, looking up every prefix in a dictionary keyed by TokenNodeKey. When a prefix is
 * missing, it adds a real entry node for the full name or a virtual node for a shorter prefix.
 * Callers read the result only through Sentinel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	internal class StyleEntriesTreeifier
	{
		/// <summary>
		/// The key identifies a prefix of an entry's first N tokens. Two keys are equal when they
		/// have the same N and the same tokens.
		/// </summary>
		private class TokenNodeKey
		{
			private TokenizedEntry _entry;
			private int _iNrTokens;

			public TokenNodeKey(TokenizedEntry entry, int iTokenNr)
			{
				_iNrTokens = iTokenNr;
				_entry = entry;
			}

			public override int GetHashCode()
			{
				// This hashes the same string that equal keys always produce, so it agrees with
				// Equals. For tokens A, B, C with N 2, the key is "A B ".
				return Key.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				TokenNodeKey that = obj as TokenNodeKey;
				if (that == null)
				{
					return false;
				}

				if (_iNrTokens != that._iNrTokens)
				{
					return false;
				}

				for (int i = 0; i <_iNrTokens; i++)
				{
					if (_entry.GetToken(i) != that._entry.GetToken(i))
					{
						return false;
					}
				}

				return true;
			}

			private string Key
			{
				get
				{
					StringBuilder builder = new StringBuilder();
					for (int i = 0; i < _iNrTokens; i++)
					{
						builder.Append(_entry.GetToken(i));
						builder.Append(" ");
					}

					return builder.ToString();
				}
			}
		}

		private StyleEntriesHierarchicalNodeBase _sentinel;

		internal StyleEntriesTreeifier(IEnumerable<StyleDataEntry> entriesToTreeify)
		{
			List<TokenizedEntry> tokenizedEntries = SortEntriesByTokens(entriesToTreeify);

			_sentinel = new StyleEntriesSentinelNode();
			Dictionary<TokenNodeKey, StyleEntriesHierarchicalNodeBase> dictPathNodeMap = new Dictionary<TokenNodeKey, StyleEntriesHierarchicalNodeBase>();

			StyleEntriesHierarchicalNodeBase parent = _sentinel;
			foreach (TokenizedEntry entry in tokenizedEntries)
			{
				// if we've added the style having tokens A-B-C before the style A-B and the style A we get
				// the dictionary node tree
				// <sentinel> -
				//     A
				//       \
				//        \
				//         \
				//          B
				//           \
				//            C
				//
				// what we do here is simply to add one node after the other if it doesn't exist yet
				parent = _sentinel;
				// For A-B-C, the keys A, A-B and A-B-C are looked up in turn, and each node found
				// or created becomes the parent of the next.
				for (int i = 1; i <= entry.TokenCount; i++)
				{
					TokenNodeKey key = new TokenNodeKey(entry, i);
					StyleEntriesHierarchicalNodeBase child;
					// An existing prefix node is reused whatever its kind. If the full key already
					// exists, for example for a duplicate name, this entry gets no node of its
					// own.
					if (!dictPathNodeMap.TryGetValue(key, out child))
					{
						if (i == entry.TokenCount)
						{
							child = new StyleEntriesTreeNode(entry);							
						}
						else
						{
							// A virtual node is named only by token i-1, the last token of the
							// prefix, not by the whole prefix.
							child = new StyleVirtualEntriesTreeNode(entry.GetToken(i - 1));
						}

						parent.AddChild(child);
						dictPathNodeMap.Add(key, child);
					}

					parent = child;
				}
			}
		}

		internal IStyleEntriesTreeNode Sentinel
		{
			get
			{
				return _sentinel;
			}
		}
		
		private static List<TokenizedEntry> SortEntriesByTokens(IEnumerable<StyleDataEntry> entriesToTreeify)
		{
			// - create a list of pairs < token [] , entry >
			List<TokenizedEntry> tokenizedEntries = new List<TokenizedEntry>();
			foreach (StyleDataEntry entry in entriesToTreeify)
			{
				tokenizedEntries.Add(new TokenizedEntry(entry));
			}

			tokenizedEntries.Sort();

			return tokenizedEntries;
		}
	}
}
