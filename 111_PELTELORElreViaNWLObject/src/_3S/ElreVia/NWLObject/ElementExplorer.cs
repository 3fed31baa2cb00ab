/*
 * Locates one item in a network, by id or by object reference, and records the matched item with
 * its parent and grandparent and its index in each. Each Find overload resets the result fields,
 * then either scans IL lines or walks every box tree with this object as visitor. Before
 * descending, each visit method pushes the current parent into the grandparent slot. It restores
 * that context afterwards only if nothing matched, so the recorded context stays where the match
 * happened. NWLBranchReferenceFinder separately walks box trees and groups demux ids by VarId into
 * a caller-supplied dictionary.
 */
using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.ImplementationObject;

[assembly: CLSCompliant(true)]
namespace PELTELOR.ElreVia.NWLObject
{
	[TypeGuid("{16114A4A-45CC-4888-A6E3-858C45812C30}")]
	public class ElementExplorer : INWLElementExplorer, INWLItemVisitor2
	{
		/// <summary>
		/// With the reference flag off, a value of -1 stops the tree walk entirely (see the guard
		/// in Find).
		/// </summary>
		long _idElementToFind;
		INWLItem _itemToFind;
		INWLItem _itemParent;
		INWLItem _itemParentParent;
		int _iIndexInParent;
		int _iIndexInParentParent;
		INWLItem _itemFocused;
		INetwork _inw;
		int _iIndexNetworkItem;
		/// <summary>
		/// True only inside the reference overloads; it makes Check compare object identity instead
		/// of Id.
		/// </summary>
		private bool _bFindByReference;

		#region INWLElementExplorer Members
		/// <summary>
		/// Clears only the result fields; the search id, target reference, flag and network are set
		/// by each caller.
		/// </summary>
		private void Initialize()
		{
			_itemParent = null;
			_iIndexInParent = -1;
			_itemParentParent = null;
			_iIndexInParentParent = -1;
			_iIndexNetworkItem = -1;
			_itemFocused = null;
		}

		/// <summary>
		/// In IL mode each line is tested before its operand, and IndexInParent becomes the IL line
		/// index. Otherwise _iIndexNetworkItem follows i until a match appears, so it keeps the
		/// index of the matching tree.
		/// </summary>
		public bool Find(long idToFind, INetwork inw)
		{
			Initialize();
			_idElementToFind = idToFind;
			_inw = inw;

			if (_inw != null)
			{
				INetworkWithIL nwil = _inw as INetworkWithIL;
				if (nwil != null && nwil.ILActive)
				{
					for (int i = 0; i < nwil.ILLineCount; ++i)
					{
						IILStatement il = nwil.GetILLine(i);
						if (Check(il)) { _iIndexInParent = i; _itemFocused = il; break; }
						if (Check(il.Operand)) { _iIndexInParent = i; _itemFocused = il.Operand; break; }
					}
				}
				else
				{
					_iIndexNetworkItem = -1;
					for (int i = 0; i < _inw.NetworkItemCount; ++i)
					{
						IBoxTree ibt = _inw.GetTree(i);
						if (_itemFocused == null)
						{
							_iIndexNetworkItem = i;
						}

						if (ibt != null)
						{
							// Remembers whether a match already existed before this tree was
							// visited.
							bool bListeFocus = !(_itemFocused == null);
							if (_idElementToFind != -1 || this._bFindByReference) ibt.Visit(this);
							// A match found directly in this tree with no parent recorded gets the
							// tree index as its IndexInParent, e.g. a bare operand in tree 2 gives
							// IndexInParent 2.
							if (bListeFocus == false && _itemFocused != null && _itemParent == null)
								_iIndexInParent = _iIndexNetworkItem;
						}
					}
				}
			}
			return _itemFocused != null;
		}

		/// <summary>
		/// Succeeds only when the finder's item is an INetwork; that item becomes both Network and
		/// Element, and the parent fields stay reset.
		/// </summary>
		public bool Find(long idToFind, INWLImplementationObject2 implObj)
		{
			this.Initialize();
			NWLItemFinder f = new NWLItemFinder(idToFind);
			implObj.Accept(new NWLItemVisitor(f));
			if (f.Item is INetwork)
			{
				this._inw = f.Item as INetwork;
				this._itemFocused = this._inw;
			}
			return this._itemFocused != null;
		}

		/// <summary>
		/// Passes the target's Id through, but with the flag set Check ignores the id, and the -1
		/// guard no longer skips the walk.
		/// </summary>
		public bool Find(INWLItem itemToFind, INetwork inw)
		{
			Initialize();
			_bFindByReference = true;
			_itemToFind = itemToFind;
			bool bFound = Find(_itemToFind.Id, inw);
			_bFindByReference = false;
			return bFound;
		}

		public bool Find(INWLItem itemToFind, INWLImplementationObject2 implObj)
		{
			Initialize();
			_bFindByReference = true;
			_itemToFind = itemToFind;
			bool bFound = Find(_itemToFind.Id, implObj);
			_bFindByReference = false;
			return bFound;
		}
		
		/// <summary>
		/// Returns false once anything is focused, so the first match wins and later visits cannot
		/// replace it or its recorded context.
		/// </summary>
		bool Check(INWLItem item)
		{
			if (_itemFocused == null)
			{
				if (_bFindByReference)
				{
					if (item != null && ReferenceEquals(item, _itemToFind))
						return true;
				}

				else
				{
					if (item != null && item.Id == _idElementToFind)
						return true;
				}
			}

			return false;
		}

		#region IBoxTreeVisitor Members

		/// <summary>
		/// Tests the operand node, then the operand it wraps; the parent context is left as it was.
		/// </summary>
		public void VisitOperand(IBoxTreeOperand ibto)
		{
			if (Check(ibto))
			{
				_itemFocused = ibto;
				return;
			}
			
			if (ibto != null && Check(ibto.Operand))
			{
				_itemFocused = ibto.Operand;
				return;
			}
		}

		public void VisitBox(IBoxTreeBox ibtb)
		{
			if (ibtb == null) return;
			if (Check(ibtb))
				_itemFocused = ibtb;
			// A matching instance makes the box its parent, with 65535 as its index so it is not
			// mistaken for an output or input position.
			if (Check(ibtb.Instance))
			{
				_itemFocused = ibtb.Instance;
				_iIndexInParentParent = _iIndexInParent;
				_iIndexInParent = 65535;
				_itemParentParent = _itemParent;
				_itemParent = ibtb;
			}


			// A matching output records its position in the output list and takes the box as its
			// parent.
			IOperand[] list = ibtb.Outputs.List;
			for (int i = 0; i < list.Length; ++i)
			{
				IOperand op = list[i];
				//Testing Outputs
				if (Check(op))
				{
					_itemFocused = op;
					_iIndexInParentParent = _iIndexInParent;
					_iIndexInParent = i;
					_itemParentParent = _itemParent;
					_itemParent = ibtb;
				}
			}

			IBoxTree[] ris = ibtb.InputItemList;

			// Saved so the grandparent can be restored after the inputs are walked.
			INWLItem tmpParentPParent = _itemParentParent;
			int iTmpIndexInParentParent = _iIndexInParentParent;

			// The box becomes the parent of its inputs only if it has not already matched itself.
			if (_itemFocused == null)
			{
				_itemParentParent = _itemParent;
				_iIndexInParentParent = _iIndexInParent;
				_itemParent = ibtb;
			}

			for (int i = 0; i < ris.Length; ++i)
			{
				if (_itemFocused == null)
				{
					// Stops updating once a child matches, leaving the index of the input that
					// held the match.
					_iIndexInParent = i;
				}

				ris[i].Visit(this);
			}

			// Unwinds the context for siblings. Entering with parent P at index 1 and grandparent
			// G at index 0, the inputs see the box as parent and P at index 1 as grandparent;
			// afterwards P at 1 and G at 0 are back in place.
			if (_itemFocused == null)
			{
				_itemParent = _itemParentParent;
				_itemParentParent = tmpParentPParent;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iTmpIndexInParentParent;
			}
		}

		/// <summary>
		/// Follows the same push and restore pattern as VisitBox; the right-hand value is treated
		/// as child index 0 of the assignment.
		/// </summary>
		public void VisitAssign(IBoxTreeAssign ibta)
		{
			if (Check(ibta)) // Check if it's the correct assignment
			{
				_itemFocused = ibta;
			}
			//Store old parents, index
			INWLItem mybackdoor = _itemParentParent;
			int iMyBackdoorIndex = _iIndexInParentParent;
			if (_itemFocused == null)
			{
				_itemParentParent = _itemParent;
				_iIndexInParentParent = _iIndexInParent;
			}

			IOperand[] list = ibta.Outputs.List;

			for (int i = 0; i < list.Length; ++i)
			{
				IOperand op = list[i];

				if (Check(op))  // Check for outputs
				{
					_itemFocused = op;
					_iIndexInParent = i;
					_itemParent = ibta;
				}
			}

			if (_itemFocused == null)
			{
				_itemParent = ibta;
				_iIndexInParent = 0;
			}
			ibta.RValue.Visit(this);

			if (_itemFocused == null)
			{
				_itemParent = _itemParentParent;
				_itemParentParent = mybackdoor;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iMyBackdoorIndex;
			}
		}

		/// <summary>
		/// The demux's single input is searched as child index 0.
		/// </summary>
		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			if (Check(ibtdm))
				_itemFocused = ibtdm;
			INWLItem tmpParentPParent = _itemParentParent;
			int iTmpIndexInParentParent = _iIndexInParentParent;
			if (_itemFocused == null)
			{
				_itemParentParent = _itemParent;
				_iIndexInParentParent = _iIndexInParent;
				_itemParent = ibtdm;
				_iIndexInParent = 0;
			}
			if (ibtdm.Input != null)
				ibtdm.Input.Visit(this);
			if (_itemFocused == null)
			{
				_itemParent = _itemParentParent;
				_itemParentParent = tmpParentPParent;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iTmpIndexInParentParent;
			}
		}

		/// <summary>
		/// Mux nodes are not searched, so nothing beneath them can match.
		/// </summary>
		public void VisitMux(IBoxTreeMux ibtm)
		{
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
		}
		#endregion

		#region IBoxTreeVisitor2 Members

		/// <summary>
		/// Before each branch, the parallel becomes the parent and the branch position becomes the
		/// index. After the branches, the index is set to -1 while the input is visited, so a match
		/// in the input is not tied to a branch position.
		/// </summary>
		public void Visit(IBoxTreeParallel ibtp)
		{
			INWLItem oldParent = _itemParent;
			INWLItem myGrandPa = _itemParentParent;
			int tmpIdxInParent = _iIndexInParent;
			int tmpIdxInGrandPa = _iIndexInParentParent;

			if (Check(ibtp))
				_itemFocused = ibtp;

			for (int i = 0; i < ibtp.Trees.Length; ++i)
			{
				IBoxTree child = ibtp.GetTree(i);
				if (_itemFocused == null)
				{
					_itemParent = ibtp;
					_itemParentParent = oldParent;
					_iIndexInParentParent = tmpIdxInParent;
					_iIndexInParent = i;
				}
				child.Visit(this);
			}
            if (_itemFocused == null)
                _iIndexInParent = -1;

			if (ibtp.Input != null)
				ibtp.Input.Visit(this);


			if (_itemFocused == null)
			{
				_itemParent = _itemParentParent;
				_itemParentParent = myGrandPa;
				_iIndexInParent = tmpIdxInParent;
				_iIndexInParentParent = tmpIdxInGrandPa;
			}
		}

		#endregion

		#region INWLItemVisitor2 Members

		/// <summary>
		/// These visits do nothing; the search runs through the box-tree visit methods.
		/// </summary>
		public void Visit(INWLImplementationObject impl)
		{
		}

		public void Visit(INetwork inw)
		{
		}

		public void Visit(IILStatement iILStatement)
		{
		}

		public void Visit(IOperand iop)
		{
		}

		#endregion INWLItemVisitor2 Members

		/// <summary>
		/// Null when the match sits at the top level of a tree or of an IL line.
		/// </summary>
		public INWLItem Parent
		{
			get
			{
				return _itemParent;
			}
		}

		public INWLItem ParentParent
		{
			get
			{
				return _itemParentParent;
			}
		}

		public int IndexInParent
		{
			get
			{
				return _iIndexInParent;
			}
		}

		public int IndexInParentParent
		{
			get
			{
				return _iIndexInParentParent;
			}
		}

		public INetwork Network
		{
			get
			{
				return _inw;
			}
		}

		/// <summary>
		/// Stays -1 in IL mode and for the implementation-object search. After a tree search with
		/// no match, it keeps the last tree index visited.
		/// </summary>
		public int NetworkItemIndex
		{
			get
			{
				return _iIndexNetworkItem;
			}
		}

		public INWLItem Element
		{
			get { return _itemFocused; }
		}
		#endregion

	}

	/// <summary>
	/// Adds to the dictionary passed to the constructor, so results accumulate across walks that
	/// share it.
	/// </summary>
	public class NWLBranchReferenceFinder : IBoxTreeVisitor4
	{
		LDictionary<int, LList<long>> _branchRefs;

		public NWLBranchReferenceFinder(LDictionary<int, LList<long>> branchRefs)
		{
			_branchRefs = branchRefs;
		}

		#region IBoxTreeVisitor3 Members

		public void VisitOperand(IBoxTreeOperand ibto)
		{
		}

		/// <summary>
		/// Null inputs are skipped; every other input subtree is walked.
		/// </summary>
		public void VisitBox(IBoxTreeBox ibtb)
		{
			foreach (IBoxTree item in ibtb.InputItemList)
			{
				if (item != null) item.Visit(this);
			}
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			ibta.RValue.Visit(this);
		}

		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			// The first demux seen for a VarId creates its list; later demuxes are appended in
			// visit order, and duplicates are kept.
			if (_branchRefs.ContainsKey(ibtdm.VarId))
			{
				_branchRefs[ibtdm.VarId].Add(ibtdm.Id);
			}
			else
			{
				LList<long> ids = new LList<long>();
				ids.Add(ibtdm.Id);
				_branchRefs.Add(ibtdm.VarId, ids);
			}
			if (ibtdm.Input != null) ibtdm.Input.Visit(this);
		}

		public void VisitMux(IBoxTreeMux ibtm)
		{
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
		}

		#endregion

		#region IBoxTreeVisitor4 Members

		/// <summary>
		/// Returns the same dictionary instance that was given to the constructor.
		/// </summary>
		public PELTELOR.ElreVia.Utilities.LDictionary<int, PELTELOR.ElreVia.Utilities.LList<long>> BranchRefs
		{
			get
			{
				return _branchRefs;
			}
		}

		public void Visit(IBoxTreeParallel ibtp)
		{
			// The parallel's branch trees are walked, then its input.
			for (int i = 0; i < ibtp.Trees.Length; ++i)
			{
				IBoxTree child = ibtp.GetTree(i);
				if (child != null) child.Visit(this);
			}
			if (ibtp.Input != null) ibtp.Input.Visit(this);
		}

		#endregion
	}
}
