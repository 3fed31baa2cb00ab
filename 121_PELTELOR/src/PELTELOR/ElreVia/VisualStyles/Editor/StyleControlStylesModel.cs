/*
 * Shows a style model's entries as a tree table with name, value, type, attributes, "used in" and
 * comment columns, under four fixed category roots. Load stores the source model and display mode
 * and calls Refill, which rebuilds all roots and either nests entries by their '-'-separated name
 * tokens or lists them flat. Node edits come back through the Raise methods as EntryModified and
 * NodeRenamed events that carry entry ids. The owner then calls the Refresh, Insert and Remove
 * methods with node or entry ids to update the view. The "used in" texts are built lazily from the
 * informational visu profile and cached until RefreshAllNodes clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualStyles.Resources;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	class StyleControlStylesModel : AbstractTreeTableModel, IDisposable
	{
		#region member variables
		/// <summary>
		/// Set only by Load. Refill, both comparers and the used-by lookup read it, so none of them
		/// work before Load.
		/// </summary>
		private StyleModel _baseModel;
		private readonly StyleImagesCache _imageCache = new StyleImagesCache();
		internal static readonly char TOKEN_SEPARATOR = '-';
		/// <summary>
		/// Starts at 100000 and only grows; UniqueId pre-increments it, so the first id handed out
		/// is 100001.
		/// </summary>
		private long _lUniqueIdCounter = 100000;

		private readonly IComparer LexicalComparer = new LexicalNodeComparer();
		/// <summary>
		/// This is not set in its declaration because the ordinal comparer needs this instance,
		/// which the constructor passes in.
		/// </summary>
		private readonly IComparer OrdinalComparer;

		/// <summary>
		/// A null value means not built yet. GetUsingElementsString fills it on first use and
		/// RefreshAllNodes sets it back to null.
		/// </summary>
		private Dictionary<string, string> _styleName2UsedByString;

		private StyleControlStylesModelType _modelType;
		#endregion
		
		#region ctor
		/// <summary>
		/// The columns are added in a fixed order, so column positions elsewhere depend on it.
		/// Every column except "used in" is created editable.
		/// </summary>
		internal StyleControlStylesModel()
		{
            UnderlyingModel.AddColumn(Strings.Name, HorizontalAlignment.Left,
                    CategoryAwareLabelRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, true);
            UnderlyingModel.AddColumn(Strings.Value, HorizontalAlignment.Left,
                    new GenericRenderer(), new GenericEditor(), true);
            UnderlyingModel.AddColumn(Strings.Type, HorizontalAlignment.Left,
                    new CategoryAwareFixedChoiceRenderer(SpecialTypeStyleEntriesHelper.TYPE_VALUES),
                    new FixedChoiceTreeTableViewEditor(SpecialTypeStyleEntriesHelper.TYPE_VALUES), true);
            UnderlyingModel.AddColumn(Strings.Attributes, HorizontalAlignment.Left,
                    new CategoryAwareFixedChoiceRenderer(StyleAttributesHelper.VALUES),
                    new FixedChoiceTreeTableViewEditor(StyleAttributesHelper.VALUES), true);
            UnderlyingModel.AddColumn(Strings.UsedInVisuElements, HorizontalAlignment.Left,
                    CategoryAwareLabelRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Comment, HorizontalAlignment.Left,
                    CategoryAwareLabelRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, true);

            OrdinalComparer = new OrdinalNodeComparer(this);
		}

		internal void Load(StyleModel model, StyleControlStylesModelType type)
		{
			_baseModel = model;
			_modelType = type;
			Refill();
		}
		#endregion
		
		#region properties
		internal StyleImagesCache ImagesCache
		{
			get
			{
				return _imageCache;
			}
		}

		internal StyleControlStylesModelType ModelType
		{
			get
			{
				return _modelType;
			}

			// Switching between Flat and FlatAlphabetical keeps the existing nodes and only
			// re-sorts them. Any change that involves Hierarchical needs new node objects, so it
			// refills.
			set
			{
				if (ModelType != value)
				{
					// due to underlying structure we can switch between flat and flat alphabetical within the model
					// all other changes require a complete refill
					bool bSortOnly = (_modelType == StyleControlStylesModelType.Flat && value == StyleControlStylesModelType.FlatAlphabetical) ||
						(_modelType == StyleControlStylesModelType.FlatAlphabetical && value == StyleControlStylesModelType.Flat);
					
					// This must be assigned before SortModel or Refill runs, because both read
					// _modelType to choose the comparer or the layout.
					_modelType = value;
					if (bSortOnly)
					{
						SortModel();
					}
					else
					{
						Refill();
					}
				}
			}
		}

		internal string OptionalStyleFilePath
		{
			get
			{
				return _baseModel.OptionalFilePath;
			}
		}

		internal bool ReadOnly
		{
			get
			{
				return _baseModel.ReadOnly;
			}
		}
		
		/// <summary>
		/// Rebuilds all nodes from the source entries, so node objects from an earlier fill are no
		/// longer in the tree afterwards. Exactly four roots are added, in the order colors, fonts,
		/// images, values, and SortModel depends on that count.
		/// </summary>
		private void Refill()
		{
			UnderlyingModel.ClearRootNodes();

			StyleControlNodeBase colorsNode = new StyleControlStylesCategoryNode(this, Strings.Colors, VisualizationStyleEntryType.Color);
			UnderlyingModel.AddRootNode(colorsNode);
			AddValueNodes(colorsNode, Utilities.FilterEntriesByType(_baseModel.DataModel.Entries, VisualizationStyleEntryType.Color));

			StyleControlNodeBase fontsNode = new StyleControlStylesCategoryNode(this, Strings.Fonts, VisualizationStyleEntryType.Font);
			UnderlyingModel.AddRootNode(fontsNode);
			AddValueNodes(fontsNode, Utilities.FilterEntriesByType(_baseModel.DataModel.Entries, VisualizationStyleEntryType.Font));

			StyleControlNodeBase imagesNode = new StyleControlStylesCategoryNode(this, Strings.Images, VisualizationStyleEntryType.Image);
			UnderlyingModel.AddRootNode(imagesNode);
			AddValueNodes(imagesNode, Utilities.FilterEntriesByType(_baseModel.DataModel.Entries, VisualizationStyleEntryType.Image));

			StyleControlNodeBase valuesNode = new StyleControlStylesCategoryNode(this, Strings.ArbitraryValues, VisualizationStyleEntryType.StringValue);
			UnderlyingModel.AddRootNode(valuesNode);
			// The values root collects all three special types, so one category node holds
			// NumberList, StringValue and StringOptionList entries.
			AddValueNodes(valuesNode, Utilities.FilterEntriesByTypes(_baseModel.DataModel.Entries, SpecialTypeStyleEntriesHelper.SPECIAL_TYPES));

			// Flat keeps the source order and Hierarchical gets its order from the treeifier, so
			// only the alphabetical mode needs a sort here.
			if (_modelType == StyleControlStylesModelType.FlatAlphabetical)
			{
				SortModel();
			}

			// This is raised only after every root is filled and sorted, so listeners see the
			// finished tree.
			RaiseModelReloaded();
		}

		/// <summary>
		/// In Hierarchical mode, entries whose names share leading tokens are grouped under shared
		/// parent nodes. In both flat modes each entry becomes one direct child of the category.
		/// </summary>
		private void AddValueNodes(StyleControlNodeBase parent, IEnumerable<StyleDataEntry> entries)
		{
			switch (_modelType)
			{
				case StyleControlStylesModelType.Hierarchical:
					{
						StyleEntriesTreeifier treeifier = new StyleEntriesTreeifier(entries);
						foreach (IStyleEntriesTreeNode child in treeifier.Sentinel)
						{
							parent.AddChild(new StyleControlStylesNode(this, child));
						}
					}
					break;
				case StyleControlStylesModelType.Flat:
				case StyleControlStylesModelType.FlatAlphabetical:
					foreach (StyleDataEntry entry in entries)
					{
						parent.AddChild(new StyleControlStylesNode(this, entry));
					}
					break;
				// An unknown mode adds no children, which leaves the category empty.
				default:
					return;
			}
		}
		#endregion

		#region events
		private void RaiseModified(StyleEntryModifedEventArgs args)
		{
			if (this.EntryModified != null)
			{
				this.EntryModified(this, args);
			}
		}

		private void RaiseModelReloaded()
		{
			if (this.ModelReloaded != null)
			{
				this.ModelReloaded(this, EventArgs.Empty);
			}
		}

		private void RaiseRenamed(StyleControlStylesNodeRenamedEventArgs args)
		{
			if (this.NodeRenamed != null)
			{
				this.NodeRenamed(this, args);
			}
		}
		
		internal event EventHandler<StyleEntryModifedEventArgs> EntryModified;
		internal event EventHandler<StyleControlStylesNodeRenamedEventArgs> NodeRenamed;
		internal event EventHandler ModelReloaded;


		internal void RaiseCommentChanged(StyleControlStylesNode node, string stComment)
		{
			RaiseModified(new StyleEntryModifedEventArgs(node.StyleEntry.Id, StyleEntryModificationType.Comment, stComment));
		}

		internal void RaiseTypeChanged(StyleControlStylesNode node, VisualizationStyleEntryType type)
		{
			RaiseModified(new StyleEntryModifedEventArgs(node.StyleEntry.Id, StyleEntryModificationType.Type, type));
		}

		internal void RaiseValueChanged(StyleControlStylesNode node, object value)
		{
			RaiseModified(new StyleEntryModifedEventArgs(node.StyleEntry.Id, StyleEntryModificationType.Value, value));
		}

		internal void RaiseAttributesChanged(StyleControlStylesNode node, string attributes)
		{
			RaiseModified(new StyleEntryModifedEventArgs(node.StyleEntry.Id, StyleEntryModificationType.Attributes, attributes));
		}

		#endregion

		#region model operations
		internal void RebuildModel()
		{
			Refill();
		}

		/// <summary>
		/// Flat restores the order the entries have in the data model through the ordinal comparer.
		/// The other modes sort by name, which also affects the order of nested children.
		/// </summary>
		internal void SortModel()
		{
			IComparer comparer;
			if (_modelType == StyleControlStylesModelType.FlatAlphabetical ||
				_modelType == StyleControlStylesModelType.Hierarchical)
			{
				comparer = LexicalComparer;
			}
			else
			{
				comparer = OrdinalComparer;
			}

			// sort direct children of sentinel recursively
			for (int i = 0; i < 4; i++)
			{
				// Sentinel children 0 to 3 are the four category roots from Refill. The true
				// argument sorts each subtree recursively.
				UnderlyingModel.Sort(this.Sentinel.GetChild(i), true, comparer);
			}
		}
		
		/// <summary>
		/// An unchanged name raises nothing. iTokenIndex tells listeners which '-'-separated part
		/// of the name was edited.
		/// </summary>
		internal void RaiseNameChanged(StyleControlStylesNode node, int iTokenIndex, string stName)
		{
			if (node.Name != stName)
			{
				RaiseRenamed(new StyleControlStylesNodeRenamedEventArgs(node, stName, iTokenIndex));
			}
		}

		internal static string GetNodePath(StyleControlStylesNode stylesNode)
		{
			// Return the path of the styles node by concatenating the names of all parent 
			// style nodes in the hierarchy and the own name.
			// Note that the names of category root nodes must not be included as they don't
			// belong to the key of the style node.

			List<string> path = new List<string>();
			do
			{
				path.Add(stylesNode.Name);
				// The loop stops at the first ancestor that is not a styles node. For a node C
				// under B under A, the path is "A-B-C".
				stylesNode = stylesNode._Parent as StyleControlStylesNode;
			} while (stylesNode != null);

			path.Reverse();
			return string.Join(TOKEN_SEPARATOR.ToString(), path.ToArray());
		}

		/// <summary>
		/// The type comes from the nearest category ancestor. A node with no category above it
		/// counts as StringValue. Nodes under the values root also derive StringValue, whatever
		/// their own entry type is.
		/// </summary>
		internal static VisualizationStyleEntryType DeriveNodeType(StyleControlNodeBase node)
		{
			for(; node != null; node = node._Parent)
			{
				if (node is StyleControlStylesCategoryNode)
				{
					return ((StyleControlStylesCategoryNode)node).CategoryType;
				}
			}

			return VisualizationStyleEntryType.StringValue;
		}

		private TreeTableModelEventArgs CreateEventArgs(ITreeTableNode node)
		{
			// Root nodes have a null Parent. Their index is therefore taken from the sentinel,
			// while the event still reports the null parent.
			ITreeTableNode nodeParent = node.Parent != null ? node.Parent : this.Sentinel;
			return new TreeTableModelEventArgs(node.Parent, nodeParent.GetIndex(node), node);
		}

		/// <summary>
		/// This expects the entry id to exist in the tree, because a null node would fail in
		/// CreateEventArgs.
		/// </summary>
		internal ITreeTableNode RefreshNodeByEntryId(long lId)
		{
			StyleControlStylesNode node = FindNodeByEntryId(lId);
			RaiseChanged(CreateEventArgs(node));
			return node;
		}

		internal ITreeTableNode RefreshNodeByNodeId(long nodeId)
		{
			StyleControlNodeBase node = FindNodeByNodeId(nodeId);
			RaiseChanged(CreateEventArgs(node));
			return node;
		}

		internal void RefreshAllNodes()
		{
			// complete update of all nodes, e.g. due to the fact that the undo action which is done is known to be
			// too complicated and thus not as specific as it theoretically could be

			_styleName2UsedByString = null;

			// Walks the whole tree depth-first and raises Changed for the sentinel and every node
			// below it.
			RefreshAllNodes(this.Sentinel);
		}
		
		private void RefreshAllNodes(ITreeTableNode nodeParent)
		{
			RaiseChanged(CreateEventArgs(nodeParent));

			for (int i = 0; i < nodeParent.ChildCount; i++)
			{
				RefreshAllNodes(nodeParent.GetChild(i));
			}
		}

		/// <summary>
		/// The node must exist and have a parent. Removing it by index detaches its whole subtree.
		/// </summary>
		internal void RemoveNodeByNodeId(long nodeId)
		{
			StyleControlNodeBase node = FindNodeByNodeId(nodeId);
			StyleControlNodeBase nodeParent = (StyleControlNodeBase)node._Parent;

			int index = nodeParent.GetIndex(node);
			nodeParent.RemoveAt(index);
		}

		internal void InsertNode(long parentNodeId, int index, StyleControlNodeBase node)
		{
			StyleControlNodeBase nodeParent = (StyleControlNodeBase) FindNodeByNodeId(parentNodeId);
			nodeParent.InsertChild(index, node);
		}

		internal StyleControlNodeBase FindNodeByNodeId(long nodeId)
		{
			return FindChildNodeByPredicate(this.Sentinel, node => node.NodeId == nodeId);
		}
		
		/// <summary>
		/// Only styles nodes with an entry can match, so virtual hierarchy nodes are skipped. The
		/// first match in depth-first order wins.
		/// </summary>
		internal StyleControlStylesNode FindNodeByEntryId(long lId)
		{
			return (StyleControlStylesNode) FindChildNodeByPredicate(this.Sentinel,
					node => node is StyleControlStylesNode && ((StyleControlStylesNode)node).StyleEntry != null && ((StyleControlStylesNode)node).StyleEntry.Id == lId);
		}

		/// <summary>
		/// The path is compared without regard to case. Each candidate's path and type are
		/// recomputed by walking its ancestors, so the cost grows with both tree size and depth.
		/// </summary>
		internal StyleControlNodeBase FindNodeByPathAndType(string currentPath, VisualizationStyleEntryType type)
		{
			// Style names or paths may not be unique within one style model file.
			// In such cases, the search function will simply return the first matching node.

			return FindChildNodeByPredicate(this.Sentinel,
					node => node is StyleControlStylesNode && type == DeriveNodeType(node) &&
							currentPath.Equals(GetNodePath((StyleControlStylesNode) node), StringComparison.OrdinalIgnoreCase));
		}

		internal long UniqueId()
		{
			return ++_lUniqueIdCounter;
		}

		/// <summary>
		/// This is a pre-order depth-first search: a node is tested before its children, and its
		/// children before its later siblings. It returns null when nothing matches. Every node
		/// below the given parent is cast to StyleControlNodeBase.
		/// </summary>
		private StyleControlNodeBase FindChildNodeByPredicate(ITreeTableNode parent, Predicate<StyleControlNodeBase> predicate)
		{
			for (int i = 0; i < parent.ChildCount; i++)
			{
				StyleControlNodeBase child = (StyleControlNodeBase) parent.GetChild(i);
				if (predicate(child))
				{
					return child;
				}

				child = FindChildNodeByPredicate(child, predicate);
				if (child != null)
				{
					return child;
				}
			}
			
			return null;
		}
		#endregion

		#region comparer
		private abstract class StylesNodeComparerBase
		{
			protected abstract int CompareNodes(StyleControlStylesNode nodeX, StyleControlStylesNode nodeY);

			/// <summary>
			/// A null node sorts before any non-null node and two nulls compare equal. Any non-null
			/// value that is not a styles node throws ArgumentException.
			/// </summary>
			public int Compare(object x, object y)
			{
				if (x == null && y != null)
				{
					return -1;
				}

				if (y == null && x != null)
				{
					return 1;
				}

				if (x == null && y == null)
				{
					return 0;
				}

				StyleControlStylesNode nodeX = x as StyleControlStylesNode;
				StyleControlStylesNode nodeY = y as StyleControlStylesNode;

				if (nodeX == null || nodeY == null)
				{
					throw new ArgumentException("Unexpected types for comparison");
				}

				return CompareNodes(nodeX, nodeY);
			}
		}

		private class LexicalNodeComparer : StylesNodeComparerBase, IComparer
		{
			protected override int CompareNodes(StyleControlStylesNode nodeX, StyleControlStylesNode nodeY)
			{
				// string.CompareTo compares using the current culture and is case-aware, so the
				// result can differ between cultures.
				return nodeX.Name.CompareTo(nodeY.Name);
			}
		}

		private class OrdinalNodeComparer : StylesNodeComparerBase, IComparer
		{
			private StyleControlStylesModel _model;

			internal OrdinalNodeComparer(StyleControlStylesModel model)
			{
				_model = model;
			}

			/// <summary>
			/// Each node must have a style entry, so this is only usable when every node wraps one,
			/// as in the flat modes.
			/// </summary>
			protected override int CompareNodes(StyleControlStylesNode nodeX, StyleControlStylesNode nodeY)
			{
				if (nodeX.StyleEntry == null || nodeY.StyleEntry == null)
				{
					throw new ArgumentException("Nodes without styleentries cannot be compared by ordinal");
				}
				// The result is the difference of the two entries' positions in the data model.
				// Entries at positions 2 and 5 give -3, so the earlier entry sorts first.
				return this._model._baseModel.DataModel.GetEntryIndexById(nodeX.StyleEntry.Id)
						- this._model._baseModel.DataModel.GetEntryIndexById(nodeY.StyleEntry.Id);
			}
		}
		#endregion

		#region UsedInVisuElements
		/// <summary>
		/// Provides a comma-separated list of names of visu elements which get initialized with the current style node
		/// </summary>
		internal string GetUsingElementsString(string entryKey)
		{
			// The dictionary is built once and reused for every node until RefreshAllNodes clears
			// it.
			if (_styleName2UsedByString == null)
			{
				FillUsedByDictionary();
			}

			string stString;
			// The lookup uses the default case-sensitive string key. A style with no user gives an
			// empty string.
			return _styleName2UsedByString.TryGetValue(entryKey, out stString) ? stString : string.Empty;
		}

		/// <summary>
		/// For each element that implements the newer identification interface, it gathers the
		/// required, recommended and initialized style references and adds the element's display
		/// names to each referenced style's text. Without a profile, the dictionary stays empty.
		/// </summary>
		private void FillUsedByDictionary()
		{
			_styleName2UsedByString = new Dictionary<string, string>();

			if (_baseModel.InformationalVisuProfile != null)
			{
				foreach (IVisualElementIdentification element in _baseModel.InformationalVisuProfile.Content.Elements)
				{
					IVisualElementIdentification6 element6 = element as IVisualElementIdentification6;
					if (element6 != null)
					{
						StyleEntriesVisualElementAttributesEvaluator evaluator = new StyleEntriesVisualElementAttributesEvaluator();
						evaluator.Initialize(element6);

						List<IReferencedStyleEntry> styles = new List<IReferencedStyleEntry>();
						styles.AddRange(evaluator.AllRequiredStyleEntries());
						styles.AddRange(evaluator.AllRecommendedStyleEntries());
						styles.AddRange(evaluator.GetStyleInitializations());

						foreach (IReferencedStyleEntry style in styles)
						{
							string stUsedBy;
							// A missing key leaves stUsedBy null, and AppendToUsedByString then
							// starts a new text instead of adding a separator.
							_styleName2UsedByString.TryGetValue(style.StyleEntryName, out stUsedBy);

							// Elements with sub-element types list each of those names; otherwise
							// the element's own localized name is used.
							if (element6.LocalizedSubElementTypes.Length > 0)
							{
								foreach (string stLocalizedSubElementType in element6.LocalizedSubElementTypes)
								{
									AppendToUsedByString(ref stUsedBy, stLocalizedSubElementType);
								}
							}
							else
							{
								AppendToUsedByString(ref stUsedBy, element6.LocalizedName);
							}

							_styleName2UsedByString[style.StyleEntryName] = stUsedBy;
						}
					}
				}
			}
		}

		/// <summary>
		/// A null usedBy becomes toAppend with no separator. After that, each name is joined with
		/// ", " or with "," plus a line break.
		/// </summary>
		private void AppendToUsedByString(ref string usedBy, string toAppend)
		{
			// simple if we didn't add something yet
			if (usedBy == null)
			{
				usedBy = toAppend;
				return;
			}

			// A line break is inserted when the added text would cross a multiple of 80 characters
			// in total length. At length 75 with a 5-character name, 75/80 is 0 but 83/80 is 1, so
			// a line break goes in. At length 70 it stays on the same line. The length counted is
			// the whole string, earlier line breaks included.
			if (usedBy.Length / 80 != (usedBy.Length + toAppend.Length + 3) / 80)
			{
				// wrapped in a multiline control so we need to insert a line break...
				usedBy = usedBy + "," + Environment.NewLine + toAppend;
			}
			else
			{
				usedBy = usedBy + ", " + toAppend;
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases the cached icon bitmaps. The tree itself holds no unmanaged resources here.
		/// </summary>
		public void Dispose()
		{
			_imageCache.Dispose();
		}

		#endregion
	}
}
