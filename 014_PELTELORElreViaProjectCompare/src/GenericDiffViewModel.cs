/*
 * Builds the two-column tree behind GenericDiffView by serializing the compared object from each
 * project to pretty-printed XML and walking both documents side by side. Children are matched
 * purely by position. Each pair becomes an unchanged node, a changed node, or an added and deleted
 * node pair, and left-only and right-only leftovers are added as whole subtrees. UpdateContents
 * rebuilds everything and resets the addition, deletion and change counts that the view reports.
 * GetNextDiff and GetPreviousDiff walk the finished tree in document order, skipping nodes whose
 * state counts as equal.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ProjectCompare
{
	internal class GenericDiffViewModel : DefaultTreeTableModel
	{
		private readonly int			_nLeftProjectHandle;
		private readonly int			_nRightProjectHandle;
		private readonly Guid			_leftObjectGuid;
		private readonly Guid			_rightObjectGuid;

		private int				_nAdditionsCount;
		private int				_nDeletionsCount;
		private int				_nChangesCount;

		internal GenericDiffViewModel(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid)
		{
			_nLeftProjectHandle = nLeftProjectHandle;
			_leftObjectGuid = leftObjectGuid;
			_nRightProjectHandle = nRightProjectHandle;
			_rightObjectGuid = rightObjectGuid;

			// Column 0 holds the left values and column 1 the right, matching the indexes
			// GenericDiffViewNode.GetValue accepts; both columns get empty headers and a no-op
			// editor.
			this.AddColumn(string.Empty, HorizontalAlignment.Left, GenericDiffViewNodeRenderer.NoIndent, NoopTreeTableViewEditor.Singleton, false);
			this.AddColumn(string.Empty, HorizontalAlignment.Left, GenericDiffViewNodeRenderer.Indent, NoopTreeTableViewEditor.Singleton, false);
		}

		internal void UpdateContents()
		{
			// The counts and root nodes are reset first, so a repeated call reflects only the
			// current contents.
			_nAdditionsCount = 0;
			_nDeletionsCount = 0;
			_nChangesCount = 0;

			this.ClearRootNodes();

			XmlDocument leftDoc = GetXmlDocument(_nLeftProjectHandle, _leftObjectGuid);
			XmlDocument rightDoc = GetXmlDocument(_nRightProjectHandle, _rightObjectGuid);

			// Starts from the two document elements with no parent, so their children become root
			// nodes; the document elements themselves are not compared.
			CreateDiffTree(null, leftDoc.DocumentElement, rightDoc.DocumentElement);

			// A structure-changed event with no node and index −1 is raised once the tree has been
			// rebuilt.
			this.RaiseStructureChanged(new TreeTableModelEventArgs(null, -1, null));
		}

		internal int AdditionsCount
		{
			get
			{
				return _nAdditionsCount;
			}
		}

		internal int DeletionsCount
		{
			get
			{
				return _nDeletionsCount;
			}
		}

		internal int ChangesCount
		{
			get
			{
				return _nChangesCount;
			}
		}

		/// <summary>
		/// Reads the object, writes it to an in-memory stream as Unicode pretty XML, rewinds the
		/// stream and parses it back, so both sides are compared in the same serialized form.
		/// </summary>
		private static XmlDocument GetXmlDocument(int nProjectHandle, Guid objectGuid)
		{
			// Read the object data

			IMetaObject one = (IMetaObject)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
			Debug.Assert(one != null);

			// Archive the object data to memory

			ChunkedMemoryStream stream = new ChunkedMemoryStream();
			IArchiveWriter archiver = new PrettyXmlArchiveWriter();
			archiver.Initialize(stream, System.Text.Encoding.Unicode);
			archiver.Save(one.Object);
			stream.Position = 0;

			// Load archived XML data

			XmlDocument document = new XmlDocument();
			// With no resolver set, loading fetches no external DTDs or entities.
			document.XmlResolver = null;
			document.Load(stream);
			stream.Close();

			return document;
		}

		/// <summary>
		/// Compares the element and text children of left and right pairwise by position. For
		/// example, for left [A, B, C] against right [A, X], A equals A and becomes an unchanged
		/// node whose children are compared in turn. B and X differ: if both are childless they
		/// form one Changed node, otherwise an Added node with B's subtree followed by a Deleted
		/// node with X's subtree. C has no partner and becomes an Added subtree.
		/// </summary>
		private void CreateDiffTree(GenericDiffViewNode parentNode, XmlNode left, XmlNode right)
		{
			Debug.Assert(left != null && right != null);

			XmlNode[] leftChildren = GetXmlElementsAndTexts(left);
			XmlNode[] rightChildren = GetXmlElementsAndTexts(right);

			Debug.Assert(leftChildren != null);
			Debug.Assert(rightChildren != null);

			GenericDiffViewNode dataNode;
			for (int i = 0; i < Math.Min(leftChildren.Length, rightChildren.Length); i++)
			{
				// Equality here looks only at the node itself; its children are compared by the
				// recursive call.
				if (AreXmlNodesEqual(leftChildren[i], rightChildren[i]))
				{
					// Identical

					dataNode = new GenericDiffViewNode(parentNode, leftChildren[i], rightChildren[i], DiffState.Nothing, parentNode != null ? parentNode.ChildCount : this.Sentinel.ChildCount);
					this.CreateDiffTree(dataNode, leftChildren[i], rightChildren[i]);
					if (parentNode == null)
					{
						this.AddRootNode(dataNode);
					}
					else
					{
						parentNode.AddChildNode(dataNode);
					}
				}
				else
				{
					if (leftChildren[i].ChildNodes.Count == 0 && rightChildren[i].ChildNodes.Count == 0)
					{
						dataNode = new GenericDiffViewNode(parentNode, leftChildren[i], rightChildren[i], DiffState.Changed, parentNode != null ? parentNode.ChildCount : this.Sentinel.ChildCount);
						if (parentNode == null)
						{
							this.AddRootNode(dataNode);
						}
						else
						{
							parentNode.AddChildNode(dataNode);
						}

						_nChangesCount++;
					}
					else
					{
						dataNode = new GenericDiffViewNode(parentNode, leftChildren[i], null, DiffState.Added, parentNode != null ? parentNode.ChildCount : this.Sentinel.ChildCount);
						this.MarkSubtree(dataNode, leftChildren[i], DiffState.Added);
						if (parentNode == null)
						{
							this.AddRootNode(dataNode);
						}
						else
						{
							parentNode.AddChildNode(dataNode);
						}

						dataNode = new GenericDiffViewNode(parentNode, null, rightChildren[i], DiffState.Deleted, parentNode != null ? parentNode.ChildCount : this.Sentinel.ChildCount);
						this.MarkSubtree(dataNode, rightChildren[i], DiffState.Deleted);
						if (parentNode == null)
						{
							this.AddRootNode(dataNode);
						}
						else
						{
							parentNode.AddChildNode(dataNode);
						}

						// A differing pair with children counts once as an addition and once as a
						// deletion, on top of whatever MarkSubtree counts for their descendants.
						_nAdditionsCount++;
						_nDeletionsCount++;
					}
				}
			}

			// Leftover left children, past the end of the shorter list, become Added subtrees.
			for (int i = Math.Min(leftChildren.Length, rightChildren.Length); i < leftChildren.Length; i++)
			{
				dataNode = new GenericDiffViewNode(parentNode, leftChildren[i], null, DiffState.Added, parentNode != null ? parentNode.ChildCount : this.Sentinel.ChildCount);
				this.MarkSubtree(dataNode, leftChildren[i], DiffState.Added);
				_nAdditionsCount++;
				if (parentNode == null)
				{
					this.AddRootNode(dataNode);
				}
				else
				{
					parentNode.AddChildNode(dataNode);
				}
			}

			// Leftover right children become Deleted subtrees; at most one of these two loops
			// runs.
			for (int i = Math.Min(leftChildren.Length, rightChildren.Length); i < rightChildren.Length; i++)
			{
				dataNode = new GenericDiffViewNode(parentNode, null, rightChildren[i], DiffState.Deleted, parentNode != null ? parentNode.ChildCount : this.Sentinel.ChildCount);
				this.MarkSubtree(dataNode, rightChildren[i], DiffState.Deleted);
				_nDeletionsCount++;
				if (parentNode == null)
				{
					this.AddRootNode(dataNode);
				}
				else
				{
					parentNode.AddChildNode(dataNode);
				}
			}
		}

		/// <summary>
		/// Copies the node's element and text children beneath parentNode with the same state,
		/// placing each XML node in the left slot when added and in the right slot when deleted,
		/// and counts every descendant it creates.
		/// </summary>
		private void MarkSubtree(GenericDiffViewNode parentNode, XmlNode node, DiffState diffState)
		{
			XmlNode[] leftChildren = GetXmlElementsAndTexts(node);
			Debug.Assert(leftChildren != null);

			foreach (XmlNode childNode in leftChildren)
			{
				GenericDiffViewNode dataNode = new GenericDiffViewNode(parentNode, Common.IsAdded(diffState) ? childNode : null, Common.IsDeleted(diffState) ? childNode : null,
																		diffState, parentNode != null ? parentNode.ChildCount : this.Sentinel.ChildCount);
				this.MarkSubtree(dataNode, childNode, diffState);
				if (parentNode == null)
				{
					this.AddRootNode(dataNode);
				}
				else
				{
					parentNode.AddChildNode(dataNode);
				}

				if (Common.IsAdded(diffState))
				{
					_nAdditionsCount++;
				}
				if (Common.IsDeleted(diffState))
				{
					_nDeletionsCount++;
				}
				if (Common.IsContentDifferent(diffState))
				{
					_nChangesCount++;
				}
			}
		}

		/// <summary>
		/// Returns an empty array for null; comments, processing instructions and whitespace nodes
		/// are left out, so they never affect the comparison.
		/// </summary>
		private static XmlNode[] GetXmlElementsAndTexts(XmlNode node)
		{
			LList<XmlNode> nodes = new LList<XmlNode>();
			if (node != null)
			{
				foreach (XmlNode childNode in node.ChildNodes)
				{
					if (childNode is XmlElement || childNode is XmlText)
					{
						nodes.Add(childNode);
					}
				}
			}

			return nodes.ToArray();
		}

		/// <summary>
		/// Returns true only for two nodes of the same type that match by name and attribute values
		/// (elements) or by value (texts); any other pair of the same node type counts as equal.
		/// </summary>
		private static bool AreXmlNodesEqual(XmlNode leftNode, XmlNode rightNode)
		{
			Debug.Assert(leftNode != null && rightNode != null);

			// Node type must be the same

			if (leftNode.GetType() != rightNode.GetType())
			{
				return false;
			}

			// Compare the nodes

			if (leftNode is XmlElement)  // == rightNode is XmlElement
			{
				XmlElement leftElement = (XmlElement)leftNode;
				XmlElement rightElement = (XmlElement)rightNode;

				// Compare names

				if (leftElement.Name != rightElement.Name)
				{
					return false;
				}

				// Compare count of attributes

				if (leftElement.Attributes.Count != rightElement.Attributes.Count)
				{
					return false;
				}

				// Compare attributes

				foreach (XmlAttribute leftAttr in leftElement.Attributes)
				{
					// Attribute order does not matter, since each attribute is looked up by name.
					XmlAttribute rightAttr = rightElement.GetAttributeNode(leftAttr.Name);
					if (rightAttr == null || leftAttr.Value != rightAttr.Value)
					{
						return false;
					}
				}
			
				foreach (XmlAttribute rightAttr in rightElement.Attributes)
				{
					XmlAttribute leftAttr = leftElement.GetAttributeNode(rightAttr.Name);
					if (leftAttr == null || leftAttr.Value != rightAttr.Value)
					{
						return false;
					}
				}
			}
			else if (leftNode is XmlText) // == rightNode is XmlText
			{
				XmlText leftText = (XmlText)leftNode;
				XmlText rightText = (XmlText)rightNode;

				// Compare texts

				if (leftText.Value != rightText.Value)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Steps through the nodes in document order until it finds one whose state is not equal;
		/// returns null when the end is reached.
		/// </summary>
		internal GenericDiffViewNode GetNextDiff(GenericDiffViewNode currentNode)
		{
			if (currentNode == null)
			{
				throw new ArgumentNullException("currentNode");
			}

			do
			{
				currentNode = this.GetNextNode(currentNode);
			} while (currentNode != null && Common.IsEqual(currentNode.DiffState));

			return currentNode;
		}

		/// <summary>
		/// Pre-order successor: the first child, else the next sibling, else the next sibling of
		/// the nearest ancestor that has one.
		/// </summary>
		private GenericDiffViewNode GetNextNode(GenericDiffViewNode currentNode)
		{
			Debug.Assert(currentNode != null);

			// Next node is first child if there is one

			if (currentNode.ChildCount > 0)
			{
				return (GenericDiffViewNode)currentNode.GetChild(0);
			}

			// Next node is sibling if there is one

			GenericDiffViewNode nextSibling = this.GetNextSiblingNode(currentNode);
			if (nextSibling != null)
			{
				return nextSibling;
			}

			// Go up until there is a 'next sibling' or we reach the root

			while (currentNode.Parent != null)
			{
				nextSibling = this.GetNextSiblingNode((GenericDiffViewNode)currentNode.Parent);
				if (nextSibling != null)
				{
					return nextSibling;
				}

				currentNode = (GenericDiffViewNode)currentNode.Parent;
			}

			// There is no next node

			return null;
		}

		/// <summary>
		/// Root nodes have no Parent, so they are looked up among the sentinel's children; the
		/// stored IndexInParent picks the slot.
		/// </summary>
		private GenericDiffViewNode GetNextSiblingNode(GenericDiffViewNode currentNode)
		{
			Debug.Assert(currentNode != null);

			int nIndex = currentNode.IndexInParent + 1;
			if (currentNode.Parent == null)
			{
				if (nIndex < this.Sentinel.ChildCount)
				{
					return (GenericDiffViewNode)this.Sentinel.GetChild(nIndex);
				}
			}
			else
			{
				if (nIndex < currentNode.Parent.ChildCount)
				{
					return (GenericDiffViewNode)currentNode.Parent.GetChild(nIndex);
				}
			}

			return null;
		}

		internal GenericDiffViewNode GetPreviousDiff(GenericDiffViewNode currentNode)
		{
			if (currentNode == null)
			{
				throw new ArgumentNullException("currentNode");
			}

			do
			{
				currentNode = this.GetPreviousNode(currentNode);
			} while (currentNode != null && Common.IsEqual(currentNode.DiffState));

			return currentNode;
		}

		/// <summary>
		/// Reverse pre-order: the last, deepest descendant of the previous sibling, else that
		/// sibling, else the parent. The parent is null for the first root node, so backward
		/// navigation ends there.
		/// </summary>
		private GenericDiffViewNode GetPreviousNode(GenericDiffViewNode currentNode)
		{
			Debug.Assert(currentNode != null);

			GenericDiffViewNode previousSibling = this.GetPreviousSiblingNode(currentNode);
			if (previousSibling != null)
			{
				// Predecessor: Deepest right-hand child node of the previous sibling node

				if (previousSibling.ChildCount > 0)
				{
					currentNode = (GenericDiffViewNode)previousSibling.GetChild(previousSibling.ChildCount - 1);
					while (currentNode.ChildCount > 0)
					{
						currentNode = (GenericDiffViewNode)currentNode.GetChild(currentNode.ChildCount - 1);
					}

					return currentNode;
				}

				// Predecessor: Previous sibling node itself

				return previousSibling;
			}

			// Predecessor: Parent node

			return (GenericDiffViewNode)currentNode.Parent;
		}

		private GenericDiffViewNode GetPreviousSiblingNode(GenericDiffViewNode currentNode)
		{
			Debug.Assert(currentNode != null);

			// Index 0 gives −1, so the first child has no previous sibling.
			int nIndex = currentNode.IndexInParent - 1;
			if (currentNode.Parent == null)
			{
				if (nIndex >= 0)
				{
					return (GenericDiffViewNode)this.Sentinel.GetChild(nIndex);
				}
			}
			else
			{
				if (nIndex >= 0)
				{
					return (GenericDiffViewNode)currentNode.Parent.GetChild(nIndex);
				}
			}

			return null;
		}
	}
}
