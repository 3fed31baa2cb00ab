/*
 * Keeps a frame element's list of referenced visualization names in step with the dynamic array
 * node that holds one visualization node per reference. It also keeps the owner element's member
 * list in step. FrameElementInfo must be set first, because every update reads _danReferences and
 * _owner. Names are always stored before the tree is restructured. Visualizations are then
 * assigned to the nodes, and FrameReferenceChanged is raised with the array's counter node.
 * AfterDeserialize converts data saved in the older full-path format into plain names.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	[TypeGuid("{7FD6515D-F891-4717-B53F-B14197C6706C}")]
	[StorageVersion("3.3.0.0")]
	public class VisualFrameInfo : GenericObject2, IVisualFrameInfo4
	{
		#region members

		/// <summary>
		/// Holds names in the older format. It is filled by the ContainedGuids setter, converted in
		/// AfterDeserialize, and cleared whenever the names are updated.
		/// </summary>
		[DefaultSerialization("ContainedVisualizations")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.NotCopied)]
		// old property overwritten by new string[] ContainedVisualizations,
		// but is needed for reading old plb information
		private ArrayList _alContainedVisualizationsOld = new ArrayList();

		/// <summary>
		/// The _danReferences is the node in the Visualisation tree, which contains
		/// the node holding the visualisation object as child.
		/// </summary>
		private DynamicArrayNode _danReferences;
		/// <summary>
		/// Set through FrameElementInfoTab. It is passed, together with the child index, to each
		/// node when a visualization is assigned.
		/// </summary>
		private DynamicArrayNode _danReferencesTab;

		/// <summary>
		/// Current names. Once AssignVisualizations has run, entry i belongs to child i of
		/// _danReferences.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.NotCopied)]
		[DefaultSerialization("ContainedVisualizations33")]
		[StorageVersion("3.3.0.0")]
		private string[] _stsReferencedVisualizations = new string[0];

		/// <summary>
		/// Set by FrameElementInfo. Members are looked up and removed through it by their path,
		/// such as "parent.[i]".
		/// </summary>
		private GenericVisualElem _owner;

		#endregion

		#region IPLCStorage Members

		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
			// Converts only when no new-format names were loaded, so newer data wins over older
			// data. For example, "P.A.V" becomes "V". A name with any other number of
			// dot-separated parts is kept unchanged.
			if (_stsReferencedVisualizations.Length == 0 && _alContainedVisualizationsOld.Count > 0)
			{
				// for Versions < 3.3, in the _alContainedVisualizationsOld property is the complete
				// path of the visualizations saved, that is <projectshortname>.<abspath>.<visualization>

				_stsReferencedVisualizations = new string[_alContainedVisualizationsOld.Count];

				for (int i = 0; i < _alContainedVisualizationsOld.Count; i++)
				{
					string stVisu = (string)_alContainedVisualizationsOld[i];
					string[] stsPart = stVisu.Split('.');
					if (stsPart.Length == 3)
					{
						_stsReferencedVisualizations[i] = stsPart[2];
					}
					else
					{
						// something went wrong!!!
						_stsReferencedVisualizations[i] = stVisu;
					}
				}
			}
		}
		#endregion

		#region IVisualFrameInfo4 Members
		/// <summary>
		/// Sets both the array node and the owner element.
		/// </summary>
		public KeyValuePair<DynamicArrayNode, GenericVisualElem> FrameElementInfo
		{
			set
			{
				this._danReferences = value.Key;
				_owner = value.Value;
			}
		}

		/// <summary>
		/// Only the key is used. The owner element in the pair is ignored.
		/// </summary>
		public KeyValuePair<DynamicArrayNode, GenericVisualElem> FrameElementInfoTab
		{
			set
			{
				this._danReferencesTab = value.Key;
			}
		}

		/// <summary>
		/// Reading always returns a new empty list. Writing an empty list changes nothing.
		/// Otherwise the older list is replaced with the names of the stubs found for the GUIDs.
		/// GUIDs with no stub are skipped, so the list can be shorter than the input.
		/// </summary>
		[DefaultSerialization("ContainedGuids")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.NotCopied)]
		public ArrayList ContainedGuids
		{
			get
			{
				return new ArrayList();
			}
			set
			{
				if (value.Count == 0)
				{
					return;
				}
				this._alContainedVisualizationsOld.Clear();
				IMetaObjectStub moso;
				foreach (Guid gd in value)
				{
					moso = Utilities.FindMetaObjectStubInAllProjects(gd);
					if (moso != null)
						_alContainedVisualizationsOld.Add(moso.Name);
				}
			}
		}

		
		/// <summary>
		/// The getter returns a copy, so callers cannot change the stored array. The setter
		/// restructures the tree with project handle -1 and an empty application GUID.
		/// </summary>
		public string[] ContainedVisualizations
		{
			get
			{
				return (string[])_stsReferencedVisualizations.Clone();
			}
			set
			{
				AssignVisualizationsIntern(value, -1, Guid.Empty);
			}
		}

		public event FrameReferenceChangeHandler FrameReferenceChanged;

		/// <summary>
		/// updates the tree structure according to the new names in _stsReferencedVisualizations
		/// </summary>
		private void OnAfterFrameReferenceChange_OldInterface(int nProjectHandle, Guid gdApp)
		{
			// Keeps the longest leading run of children whose referenced visualization matches the
			// new names in order. It removes the rest, appends empty children up to the new count,
			// and then assigns. For example, with children A, B, C and new names A, X, the run is
			// 1. B and C are removed, one child is added, and the two children get A and X.
			Debug.Assert(_danReferences != null);

			int idx = 0;

			// With this compiler version, each node is read through the owner's member at path
			// "parent.[i]". Each removed child also loses its member.
			if (CompilerVersions.GE_34_3)
			{
				bool noMatch = false;
				
				string parent = _danReferences.CompletePath;
				int childCount = _danReferences.ChildCount;

				// find children that are not in the new names array
				for (int i = 0; i < childCount; i++)
				{
					string path = String.Format("{0}.[{1}]", parent, i);
					
					IVisualElemMember member = _owner.GetVisualElemMember(path);
					Debug.Assert(member != null, "member != null");
					IVisualizationNode node = (IVisualizationNode)(member.Value);
					// Once noMatch is set it stays set, so every child after the first mismatch is
					// removed, even if it would match later.
					if (!noMatch && idx < _stsReferencedVisualizations.Length && node.ReferencedVisualization == _stsReferencedVisualizations[idx])
					{
						idx++;
						continue;
					}
					noMatch = true;
					// the old path does not match the new name of the next element in the array, so
					// -> remove the element in the _danReferences at this position
					_owner.MemberList.Remove(member);
					// Removes at idx rather than i, because each removal shifts the remaining
					// children down into that slot.
					_danReferences.RemoveChild(idx);
				   
				}
			}
			else
			{
				foreach (IVisualizationNode node in _danReferences)
				{
					if (idx >= _stsReferencedVisualizations.Length)
						break;
					if (node.ReferencedVisualization != _stsReferencedVisualizations[idx])
						break;
					idx++;
				}
				
				while (_danReferences.ChildCount > idx)
				{
					// the old path does not match the new name of the next element in the array, so
					// -> remove the element in the _danReferences at this position
					_danReferences.RemoveChild(idx);
				}
			}
			
			// -> possibly extend the _danReferences at the end by empty teller nodes
			_danReferences.AddChildren(_stsReferencedVisualizations.Length - idx);

			// -> set the new visualizations
			AssignVisualizations(nProjectHandle, gdApp);

			// Raised only after the nodes have their new visualizations.
			if(FrameReferenceChanged != null)
				FrameReferenceChanged(_danReferences.CounterNode);
		}

		private void AssignVisualizations(int nProjectHandle, Guid gdApp)
		{
			// now both _stsReferencedVisualizations and the entries in the List for the entry nodes
			// in the _owner.MemberList have the same number of entries and the entries correspond exactly
			Debug.Assert(_stsReferencedVisualizations.Length == _danReferences.ChildCount);
			
			if (CompilerVersions.GE_34_3)
			{
				string parent = _danReferences.CompletePath;

				for (int i = 0; i < _danReferences.ChildCount; i++)
				{
					string path = String.Format("{0}.[{1}]", parent, i);

					// Unlike the plain lookups, this call also supplies child i of the array, so
					// the member is tied to the current child node.
					IVisualElemMember member = _owner.GetVisualElemMember(path, true, _danReferences.GetChild(i));
					Debug.Assert(member != null, "member != null");
					IVisualizationNode node = (IVisualizationNode)(member.Value);
					if (node is VisualizationNode)
					{
						VisualizationNode vn = node as VisualizationNode;
						// The index i and the tab node let the node place itself. A child that is
						// not a VisualizationNode is only asserted in debug builds and is
						// otherwise skipped.
						vn.SetReferencedVisualization(_stsReferencedVisualizations[i], nProjectHandle, gdApp, _owner, _danReferencesTab, i);
					}
					else
					{
						Debug.Assert(false, "May not happen, the dynamic array contains a wrong typenode, only visualizationnodes are accepted");
					}
				}
			}
			else
			{
				int idx = 0;

				foreach (ITypeNode tn in _danReferences)
				{
					if (tn is VisualizationNode)
					{
						VisualizationNode vn = tn as VisualizationNode;
						// idx advances for every child, including skipped ones, so names stay
						// aligned with their positions.
						vn.SetReferencedVisualization(_stsReferencedVisualizations[idx], nProjectHandle, gdApp, _owner, _danReferencesTab, idx);
					}
					else
					{
						Debug.Assert(false, "May not happen, the dynamic array contains a wrong typenode, only visualizationnodes are accepted");
					}
					idx++;
				}
			}
		}

		/// <summary>
		/// Renames only. The number of names must equal the current count, or an ArgumentException
		/// is thrown.
		/// </summary>
		public void UpdateReferenceNames(string[] stsNewNames)
		{
			UpdateReferenceNamesInternal(stsNewNames, false);
		}

		/// <summary>
		/// updates the already existing nodes with the new names
		/// </summary>
		/// <param name="stsNewNames"></param>
		private void UpdateReferenceNamesInternal(string[] stsNewNames, bool bOnlyAssignToList)
		{
			if (stsNewNames == null)
				throw new ArgumentNullException("stsNewNames");
			// The length check applies only to a pure rename. List-only updates may change the
			// count, and the caller then rebuilds the tree.
			if (!bOnlyAssignToList && stsNewNames.Length != _stsReferencedVisualizations.Length)
				throw new ArgumentException("stsNewNames");

			// Keeps the caller's array itself, not a copy.
			_stsReferencedVisualizations = stsNewNames;
			_alContainedVisualizationsOld.Clear();

			if (!bOnlyAssignToList)
			{
				Debug.Assert(_danReferences != null);
				Debug.Assert(_danReferences.ChildCount == _stsReferencedVisualizations.Length);

				for (int i = 0; i < _danReferences.ChildCount; i++)
				{
					// Each child node and its matching owner member are both renamed, so the two
					// views agree. If there is no owner or no member, only the node is renamed.
					IVisualizationNode3 node = (IVisualizationNode3)_danReferences.GetChild(i);
					node.UpdateReferencedVisualization(_stsReferencedVisualizations[i]);

					// also update member
					IVisualElemMember member = _owner != null ? _owner.GetVisualElemMember(((ITypeNode)node).CompletePath) : null;
					IVisualizationNode3 vmember = member != null ? member.Value as IVisualizationNode3 : null;
					if (vmember != null)
					{
						vmember.UpdateReferencedVisualization(_stsReferencedVisualizations[i]);
					}
				}
			}
		}

		private void AssignVisualizationsIntern(string[] stsNewVisus, int nProjectHandle, Guid gdUsingApplication)
		{
			// Stores the names without a length check first, because the tree step that follows
			// compares children against them.
			UpdateReferenceNamesInternal(stsNewVisus, true);
			OnAfterFrameReferenceChange_OldInterface(nProjectHandle, gdUsingApplication);
		}

		public void SetContainedVisualizations(string[] stsNewVisus, int nProjectHandle, Guid gdUsingApplication)
		{
			// Same as the ContainedVisualizations setter, but with a real project handle and
			// application.
			AssignVisualizationsIntern(stsNewVisus, nProjectHandle, gdUsingApplication);
		}

		#endregion

		#region IVisualFrameInfo3 Members

		private List<IVisualizationNode> ReferencedNodes
		{
			get
			{
				// Nodes come back in child order. With this compiler version they come from the
				// owner's members, otherwise straight from the array.
				Debug.Assert(_danReferences != null, "_danReferences != null");
				List<IVisualizationNode> retVal = new List<IVisualizationNode>();
				if (CompilerVersions.GE_34_3)
				{
					string parent = _danReferences.CompletePath;

					for (int i = 0; i < _danReferences.ChildCount; i++)
					{
						string path = String.Format("{0}.[{1}]", parent, i);

						IVisualElemMember member = _owner.GetVisualElemMember(path);
						Debug.Assert(member != null, "member != null");
						retVal.Add((IVisualizationNode)(member.Value));
					}
				}
				else
				{
					foreach (IVisualizationNode node in _danReferences)
					{
						retVal.Add(node);
					}
				}
				return retVal;
			}
		}

		private void AssignParameterNodes(IEnumerable<IVisualFrameReference> newReferencedVisualizations)
		{
			Debug.Assert(newReferencedVisualizations != null, "newReferencedVisualizations != null");
			Debug.Assert(_danReferences != null, "_danReferences != null");

			// Rebuilds from scratch. A reference with parameter info reuses its node, and any
			// other reference gets an empty child. The enumerable is walked more than once, so it
			// must yield the same sequence every time.
			_danReferences.RemoveAllChilds();
			foreach(IVisualFrameReference reference in newReferencedVisualizations)
			{
				VisualFrameReferenceParameterInfo parameter = reference.Parameters as VisualFrameReferenceParameterInfo;
				if (parameter != null)
				{
					_danReferences.AddChild(parameter.Node);
				}
				else
				{
					_danReferences.AddChild();
				}
			}

			// Syncs the owner's members by position. A parameter node either replaces an existing
			// member's value or creates a member. Without parameters, an existing member is
			// removed along with the members of its sub-nodes, found by CRC id and path.
			if (CompilerVersions.GE_34_3)
			{
				string parent = _danReferences.CompletePath;
				int idx = 0;

				foreach (IVisualFrameReference reference in newReferencedVisualizations)
				{
                    string path = String.Format("{0}.[{1}]", parent, idx);

					IVisualElemMember member = _owner.GetVisualElemMember(path);
					VisualFrameReferenceParameterInfo parameter = reference.Parameters as VisualFrameReferenceParameterInfo;
					if (parameter != null)
					{
						if (member != null)
						{
							member.Value = parameter.Node;
						}
						else
						{
							member = _owner.GetVisualElemMember(path, true, parameter.Node);
						}
					}
					else if (member != null)
					{
						_owner.MemberList.Remove(member);
						IVisualizationNode node = member.Value as IVisualizationNode;
						if (node != null)
						{
							foreach (ITypeNode tn in node)
							{
								IVisualElemMember vm = _owner.GetVisualElemMember(tn.CRCIdNumber, tn.CompletePath, false, null);
								if (vm != null)
								{
									_owner.MemberList.Remove(vm);
								}
							}
						}
					}
					idx++;
				}
			}
		}

		public IEnumerable<IVisualFrameReference> ReferencedVisualizations
		{
			get
			{
				List<IVisualFrameReference> retval = new List<IVisualFrameReference>();
				List<IVisualizationNode> nodes = ReferencedNodes;
				// Pairs each name with its node only when the counts agree. For example, two names
				// and three nodes give two references with null parameters.
				if (nodes.Count == _stsReferencedVisualizations.Length)
				{
					for (int i = 0; i < nodes.Count; i++)
					{
						retval.Add(new VisualFrameReference(_stsReferencedVisualizations[i], new VisualFrameReferenceParameterInfo(nodes[i])));
					}
				}
				else
				{
					foreach (string reference in _stsReferencedVisualizations)
					{
						retval.Add(new VisualFrameReference(reference, null));
					}
				}
				return retval;
			}
		}

		public void SetReferencedVisualizations(IEnumerable<IVisualFrameReference> newReferencedVisualizations, int projectHandle, Guid usingApplication)
		{
			if (newReferencedVisualizations == null)
			{
				// Null is treated as an empty set, which removes every child.
				newReferencedVisualizations = new PELTELOR.ElreVia.VisualElem.IVisualFrameReference[0];
			}
			// Names are stored first, then the children are rebuilt from the parameter nodes, then
			// visualizations are assigned. AssignVisualizations needs one child per name.
			UpdateReferenceNamesInternal(Fun.Map<IVisualFrameReference, string>(delegate(IVisualFrameReference visuRef)
				{
					return visuRef.ReferencedVisualization;
				}, newReferencedVisualizations).ToArr(), true);
			AssignParameterNodes(newReferencedVisualizations);
            AssignVisualizations(projectHandle, usingApplication);

			if (FrameReferenceChanged != null)
				FrameReferenceChanged(_danReferences.CounterNode);
		}

		#endregion
	}

	/// <summary>
	/// Provides information about visualization parameters that are saved in files.
	/// Contains helper methods to provide process such parameters in special ways.
	/// 
	/// Since ElreVia uses internally such parameter sets for the internal cases as well,
	/// this is implemented internally at the moment.
	/// </summary>
	static internal class VisuParameterAttributes
	{
		/// <summary>
		/// Both checks compare only the key with "ParameterStringOf", ignoring case. The value is
		/// not examined.
		/// </summary>
		public static bool IsHidingAttribute(string attributeKey, string attributeValue)
		{
			return string.Compare(attributeKey, "ParameterStringOf", StringComparison.OrdinalIgnoreCase) == 0;
		}
		public static bool CopyAttributeToNode(string attributeKey, string attributeValue)
		{
			return string.Compare(attributeKey, "ParameterStringOf", StringComparison.OrdinalIgnoreCase) == 0;
		}
	}

	/// <summary> helper providing informaton about referenced visualizations </summary>
	class VisualFrameReference : IVisualFrameReference
	{
		/// <summary>
		/// Immutable pair. The parameters are null when ReferencedVisualizations could not match
		/// names to nodes.
		/// </summary>
		string _path;
		VisualFrameReferenceParameterInfo _parameters;
		internal VisualFrameReference(string path, VisualFrameReferenceParameterInfo paramsInfo)
		{
			_path = path;
			_parameters = paramsInfo;
		}
		public string ReferencedVisualization
		{
			get { return _path; }
		}
		public IVisualFrameReferenceParameters Parameters
		{
			get { return _parameters; }
		}
	}
	class VisualFrameReferenceParameterInfo : IVisualFrameReferenceParameters
	{
		internal TypeNode Node { get; set; }
		// ctor for creating parameter info when creating new visualization elements
		internal VisualFrameReferenceParameterInfo(IVisualizationNode node)
		{
			// The node must be a TypeNode. The assert only runs in debug builds, and the cast
			// throws InvalidCastException for any other type.
			Debug.Assert(node is TypeNode, "node is TypeNode");
			Node = (TypeNode)node;
		}
	}
}
