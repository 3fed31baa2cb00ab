using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Evaluates a comma-separated $CONDITION attribute for one node. Only the VALUEOFNODEWITHATTR
	/// kind is recognised. Any other kind, or an empty attribute, leaves the node visible with its
	/// subtree shown.
	/// </summary>
	internal sealed class VisibilityConditionEvaluator
	{
		/// <summary>
		/// $CONDITION attribute of the TypeNode (how should the node be evaluated and handled).
		/// </summary>
		private string _stAttrValue;
		/// <summary>
		/// The node object belonging to the TypeNode object that is checked for visibility
		/// </summary>
		private ITypeNode _nodeToCheck;
		/// <summary>
		/// The description tree of the VisualElem
		/// </summary>
		private ITypeNodeTree _descriptionTree;
		/// <summary>
		/// Condition Variable Is Specific Target
		/// </summary>
		bool _bTargetVisuLight;


		/// <summary>
		/// .ctor with necessary data to decide whether a type node can pass the visibility check.
		/// </summary>
		/// <param name="stAttrValue"> The $CONDITION attribute of the TypeNode parameter (how should the node be evaluated and handled). </param>
		/// <param name="nodeToCheck"> The node object belonging to the TypeNode object that is checked for visibility. </param>
		/// <param name="descriptionTree"> The description tree of the VisualElem. </param>
		/// <param name="bTargetVisuLight"> Specifies if the target supports the Visuliglight. </param>
		internal VisibilityConditionEvaluator(string stAttrValue, ITypeNode nodeToCheck, ITypeNodeTree descriptionTree, bool bTargetVisuLight)
		{
			_stAttrValue = stAttrValue;
			_nodeToCheck = nodeToCheck;
			_descriptionTree = descriptionTree;
			_bTargetVisuLight = bTargetVisuLight;
		}

		/// <summary>
		/// Checks if a type node / node tree object can pass the visibility condition.
		/// </summary>
		/// <param name="bHideCompleteSubTree"> Determines whether the complete sub tree under the checked type node should be hidden. </param>
		/// <returns> True if visible, false if not visible. </returns>
		internal bool IsVisible(out bool bHideCompleteSubTree)
		{
			bHideCompleteSubTree = false;

			bool bResult = true;

			if (!string.IsNullOrEmpty(_stAttrValue))
			{
				// Field layout:
				// VALUEOFNODEWITHATTR,attribute,type,value[,operator[,hideSubTree[,TARGETVISULIGHT]]].
				// With fewer than four fields nothing is compared and the node stays visible.
				string[] stInfos = _stAttrValue.Split(',');
				if (stInfos.Length >= 1)
				{
					switch (stInfos[0].ToUpperInvariant())
					{
						case "VALUEOFNODEWITHATTR":
							if (stInfos.Length >= 4)
							{
                                string stAttr = stInfos[1];
                                string stType = stInfos[2];
                                string stVal = stInfos[3];
								string stOperator = string.Empty;
								if (stInfos.Length >= 5)
								{
                                    stOperator = stInfos[4];
								}
								// The literal '' (two single quotes) stands for an empty
								// comparison value.
								if (stVal.Equals("''"))
								{
									stVal = string.Empty;
								}
								string stHideCompleteSubTree = string.Empty;
								if (stInfos.Length >= 6)
								{
									stHideCompleteSubTree = stInfos[5];
								}
								string stCheckForTargetVisuLight = string.Empty;
								if (stInfos.Length >= 7)
								{
									stCheckForTargetVisuLight = stInfos[6];
								}

								// If no node carries the attribute, or the found node is not an
								// IBasicTypeNode, the condition is skipped and the node stays
								// visible.
								ITypeNode nodeCheckAgainst = FindNodeFromRootWithAttribute(stAttr);
                                IBasicTypeNode btypePortStatusNode = nodeCheckAgainst as IBasicTypeNode;
								if (btypePortStatusNode != null)
								{                                    
									// Convert.ToBoolean(string) accepts only "True"/"False" in any
									// case and throws FormatException on other text. A null node
									// value never hides.
									if ("BOOL".Equals(stType, StringComparison.InvariantCultureIgnoreCase))
									{
										// compare to input bool
										if (btypePortStatusNode.Value != null)
										{
											bool bValueToCheck = Convert.ToBoolean(stVal);
											bool bValueOfPortStatusNode = Convert.ToBoolean(btypePortStatusNode.Value);
											bResult = bValueToCheck == bValueOfPortStatusNode;
										}										
									}
									else
									{
										// string or numeric: switch is depending on a special attribute value...
										if (stOperator.Equals("NOT"))
										{
											if (btypePortStatusNode.Value != null && btypePortStatusNode.Value.ToString() == stVal)
											{
												bResult = false;
											}
										}
										else
										{
											// normal CONDITION behaviour
											if (btypePortStatusNode.Value != null && btypePortStatusNode.Value.ToString() != stVal)
											{
												bResult = false;
											}
										}
									}

									// check for target visu light here
									if (stCheckForTargetVisuLight != string.Empty && stCheckForTargetVisuLight.Equals("TARGETVISULIGHT"))
									{
										if (!_bTargetVisuLight)
										{
											bResult = true;
										}
									}
								}

								// "TRUE" is matched case-sensitively. Only then does a hidden
								// result also hide the complete subtree.
								if (stHideCompleteSubTree.Equals("TRUE"))
								{
									bHideCompleteSubTree = !bResult;
								}
							}
							break;
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Searches the type node with the given attribute. Starts at the current (_nodeToCheck) node till the root is reached. 
		/// If the root has been reached and the attribute has still not been found, 
		/// search will be carried out in the description tree.
		/// </summary>
		/// <param name="stAttr"> The attribute value to search for. </param>
		/// <returns> Null if not found, the types node instance otherwise. </returns>
		private ITypeNode FindNodeFromRootWithAttribute(string stAttr)
		{
			// Search order: a root node searches only the description tree. Any other node climbs
			// to its root, searches that tree, and falls back to the description tree. The first
			// match wins.
			ITypeNode nodeResult = null;
			ITypeNode currentNodeToCheck = _nodeToCheck;
			if (currentNodeToCheck != null && currentNodeToCheck.Parent == null)
			{
				if (_descriptionTree != null)
				{
					ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(_descriptionTree, stAttr);
					if (nodes != null && nodes.Length > 0)
					{
						nodeResult = nodes[0];
					}
					return nodeResult;
				}
			}

			// Climb to the topmost ancestor so sibling branches are searched too, not just the
			// node's own subtree.
			while (currentNodeToCheck != null && currentNodeToCheck.Parent != null)
			{
				currentNodeToCheck = currentNodeToCheck.Parent;
			}

			ITypeNode[] tnodeResult = Utilities.FindTypeNodesByAttribute(currentNodeToCheck, stAttr);
			if (tnodeResult != null && tnodeResult.Length > 0)
			{
				nodeResult = tnodeResult[0];
			}
			else
			{
				// need to check the tree :) e.g. Busconfig with LocalVariablePinStatus$COND=VALUEOFNODEWITHATTR,Visu2StatusPin$TYPE=BOOL,TRUE!
				ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(_descriptionTree, stAttr);
				if (nodes != null && nodes.Length > 0)
				{
					nodeResult = nodes[0];						
				}
			}


			return nodeResult;
		}
	}

	/// <summary>
	/// Tracks, during a recursive walk of the type tree, which child names ancestors hide and which
	/// descriptions they override. PushIfNeeded on entering a node and PopIfNeeded on leaving it
	/// must be paired. Names compare case-insensitively.
	/// </summary>
	internal class RecursivePropertyTreeGenerationInfo
	{
		private IVisualElemTargetConstraint[] _targetConstraints;

		private PELTELOR.ElreVia.VisualElemRepository.IVisualElementIdentification5 _veIdent;

		/// <summary>
		/// Reference counts: a name hidden by two nested ancestors stays hidden until both have
		/// been popped.
		/// </summary>
		private Dictionary<string, int> _dictRecursivelyHiddenNodes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Filled only from the repository definition in the constructor and never emptied, so
		/// these names hide their complete subtree for the lifetime of this object.
		/// </summary>
		private Dictionary<string, int> _dictRecursivelyHiddenNodesCompleteSubTree = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// A later definition of the same name replaces an earlier one. PopIfNeeded removes the
		/// name outright.
		/// </summary>
		private Dictionary<string, string> _dictDescriptionOverrideByVarName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);


		/// <param name="targetConstraints">The active target constraints.</param>
		public RecursivePropertyTreeGenerationInfo(IVisualElemTargetConstraint[] targetConstraints, PELTELOR.ElreVia.VisualElemRepository.IVisualElementIdentification5 veIdent)
		{
			_targetConstraints = targetConstraints;

			_veIdent = veIdent;

			/* Hide subtrees by Repository definition */
			if (_veIdent != null && _veIdent.HasAttribute("HideChildByName"))
			{
				string stIds = _veIdent.GetAttributeValue("HideChildByName");

				if (!string.IsNullOrEmpty(stIds))
				{
					string[] ids = stIds.Split('|');
					foreach (string s in ids)
					{
						_dictRecursivelyHiddenNodesCompleteSubTree[s] = 1;
					}
				}
			}
		}

		/// <summary>
		/// True when no name is hidden; description overrides are not considered.
		/// </summary>
		public bool Empty
		{
			get
			{
				return _dictRecursivelyHiddenNodes.Count == 0 && _dictRecursivelyHiddenNodesCompleteSubTree.Count == 0;
			}
		}

		/// <returns>null (≙ don't override the description)</returns>
		public string GetOverrideDescriptionIf(ITypeNode tn)
		{
			System.Diagnostics.Debug.Assert(tn != null, "tn != null");

			string result;
			if (!string.IsNullOrEmpty(tn.Name) && _dictDescriptionOverrideByVarName.TryGetValue(tn.Name, out result))
			{
				return result;
			}
			else
			{
				return null;
			}
		}

		public bool IsHidden(string stNode, out bool bHideCompleteSubTree)
		{

			bHideCompleteSubTree = false;

			if (string.IsNullOrEmpty(stNode))
			{
				return false;
			}

			if (_dictRecursivelyHiddenNodesCompleteSubTree.ContainsKey(stNode))
			{
				bHideCompleteSubTree = true;
			}

			// Names pushed by ancestors hide only the node itself; the subtree flag comes solely
			// from the repository list.
			return _dictRecursivelyHiddenNodes.ContainsKey(stNode) || _dictRecursivelyHiddenNodesCompleteSubTree.ContainsKey(stNode);
		}

		public void PushIfNeeded(ITypeNode tn)
		{
			if (tn == null)
			{
				return;
			}

			if (tn.Attributes.HasAttribute("HideChildByName"))
			{
				string stNodes = tn.Attributes.GetAttributeValue("HideChildByName");
				// An empty value returns early and also skips this node's description overrides.
				// PopIfNeeded returns at the same point, so the two stay symmetric.
				if (string.IsNullOrEmpty(stNodes))
				{
					return;
				}
				string[] nodes = stNodes.Split('|');

				// Check target constraint here ;)
				if (_targetConstraints != null)
				{
					// no check on validity of visuliconstraint (extreme fast calls)
					foreach (string stName in nodes)
					{
						foreach (IVisualElemTargetConstraint targetConstraint in _targetConstraints)
						{
							if (targetConstraint.Active && stName.Equals(targetConstraint.Name))
							{
								return;
							}
						}
					}
				}

				foreach (string n in nodes)
				{
					Push(n);
				}
			}

			foreach (KeyValuePair<string, string> pair in GetDescriptionOverrides(tn))
			{
				_dictDescriptionOverrideByVarName[pair.Key] = pair.Value;
			}
		}

		/// <summary>
		/// Format "Name:ResourceKey|Name:ResourceKey", for example "X:Y" maps X to the localized
		/// text of Y in the node's library. Entries without two tokens, and empty localized texts,
		/// are skipped. Only ITypeNode3 nodes supply overrides.
		/// </summary>
		private IEnumerable<KeyValuePair<string, string>> GetDescriptionOverrides(ITypeNode tn)
		{
			if (tn.Attributes.HasAttribute("DescriptionRecursiveOverrideByName"))
			{
				ITypeNode3 tn3 = tn as ITypeNode3;
				if (tn3 != null)
				{
					string stDescriptionOverrideDefinitions = tn.Attributes.GetAttributeValue("DescriptionRecursiveOverrideByName");
					string[] descriptionOverrideDefinitions = stDescriptionOverrideDefinitions.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (var descriptionOverrideDefinition in descriptionOverrideDefinitions)
					{
						string[] tokens = descriptionOverrideDefinition.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
						if (tokens.Length >= 2)
						{
							string stOverride = LocalizedProperties.Singleton.GetLocalizedName(tn3.LibraryId, tokens[1]);
							if (!string.IsNullOrEmpty(stOverride))
							{
								yield return new KeyValuePair<string, string>(tokens[0], stOverride);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Must mirror PushIfNeeded for the same node, including its early returns. Otherwise Pop
		/// meets names that were never pushed.
		/// </summary>
		public void PopIfNeeded(ITypeNode tn)
		{
			if (tn == null)
			{
				return;
			}

			if (tn.Attributes.HasAttribute("HideChildByName"))
			{
				string stNodes = tn.Attributes.GetAttributeValue("HideChildByName");
				if (string.IsNullOrEmpty(stNodes))
				{
					return;
				}
				string[] nodes = stNodes.Split('|');

				// Check target constraint here ;)
				if (_targetConstraints != null)
				{
					// no check on validity of visuliconstraint (extreme fast calls)
					foreach (string stName in nodes)
					{
						foreach (IVisualElemTargetConstraint targetConstraint in _targetConstraints)
						{
							if (targetConstraint.Active && stName.Equals(targetConstraint.Name))
							{
								return;
							}
						}
					}
				}

				foreach (string n in nodes)
				{
					Pop(n);
				}
			}

			foreach (KeyValuePair<string, string> pair in GetDescriptionOverrides(tn))
			{
				_dictDescriptionOverrideByVarName.Remove(pair.Key);
			}
		}

		public void Push(string stNode)
		{
			if (string.IsNullOrEmpty(stNode))
			{
				return;
			}
			int nCurrentRef;

			if (_dictRecursivelyHiddenNodes.TryGetValue(stNode, out nCurrentRef))
			{
				_dictRecursivelyHiddenNodes[stNode] = nCurrentRef + 1;
				return;
			}

			_dictRecursivelyHiddenNodes[stNode] = 1;
		}

		public void Pop(string stNode)
		{
			if (string.IsNullOrEmpty(stNode))
			{
				return;
			}

			// The indexer throws KeyNotFoundException for a name that was never pushed. Every Pop
			// needs an earlier Push of the same name.
			int nCurrentRef = _dictRecursivelyHiddenNodes[stNode];
			if (nCurrentRef == 1)
			{
				_dictRecursivelyHiddenNodes.Remove(stNode);
				return;
			}

			_dictRecursivelyHiddenNodes[stNode] = nCurrentRef - 1;
		}
	}

	/// <summary>
	/// Helper class the get the standard VisualElement categories.
	/// </summary>
	internal static class CategoryUtils
	{
		/// <summary>
		/// Name of the 'Hotkeys' category.
		/// </summary>
		internal static string HotkeysRootCategory
		{
			get
			{
				// The fallback name applies when the registered repository does not implement
				// IVisualElementRepository5.
				VisualElemRepository.IVisualElementRepository5 tmpRepo = Repository;
				return tmpRepo != null ?
					tmpRepo.PredefinedCategories.HotkeyRootCategory
					: "Input";
			}
		}

		/// <summary>
		/// Name of the 'ConfiguredInputActions' category.
		/// </summary>
		internal static string ConfiguredInputActionsCategory
		{
			get
			{
				VisualElemRepository.IVisualElementRepository5 tmpRepo = Repository;
				return tmpRepo != null ?
					tmpRepo.PredefinedCategories.ConfiguredInputActionsCategory
					: "Input|Simple|Standard";
			}
		}

		private static VisualElemRepository.IVisualElementRepository5 Repository
		{
			get
			{
				return Common.VisualElementRepository as VisualElemRepository.IVisualElementRepository5;
			}
		}
	}
}
