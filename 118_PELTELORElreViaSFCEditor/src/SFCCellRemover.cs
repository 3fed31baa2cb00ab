using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// This class removes the cells from the cellboard belonging to the heaped
	/// elements.
	/// </summary>
	internal class SFCCellRemover : ISFCElementVisitor
	{
		private SFCGfxAdapter _adapter;

		/// <summary>
		/// Constructor of SFCCellRemover. Takes the SFCAdapter as parameter to have
		/// access to the cellboard when removing the cells.
		/// </summary>
		/// <param name="adapter">The SFCAdapter</param>
		public SFCCellRemover(SFCGfxAdapter adapter)
		{
			_adapter = adapter;
		}
		
		#region Implementation of ISFCElementVisitor
		/// <summary>
		/// A command to get the segment's sub elements to remove.
		/// Only segment is required to access the sub elements.
		/// </summary>
		/// 
		/// <param name="sfcsegment">The visited segment</param>
		public void VisitSegment(ISFCSegment sfcsegment){
			// A segment has no cell of its own, so only its elements are visited, in order. A
			// branch nested inside a segment recurses back through VisitBranch.
			for(int i=0;i<sfcsegment.ElementCount;i++){
				sfcsegment.GetElement(i).Accept(this);
			}
		}
		
		/// <summary>
		/// A command to remove the branch cell from the cellboard, as well as the
		/// cells of it's sub segments and the sub cells.
		/// </summary>
		/// <param name="sfcbranch">The visited branch</param>
		public void VisitBranch(ISFCBranch sfcbranch){
			SFCBranchCell sfcbranchcell=_adapter.GetCell(sfcbranch.Id) as SFCBranchCell;
			// The as cast gives null when the cell for this id is not a branch cell. Then nothing
			// is removed, but the segments below are still walked.
			if(sfcbranchcell!=null)
				_adapter.RemoveCell(sfcbranchcell);
			for(int i=0;i<sfcbranch.SegmentCount;i++){
				ISFCSegment sfcsegment=sfcbranch.GetSegment(i);
				sfcsegment.Accept(this);
			}
		}
		
		/// <summary>
		/// A command to remove the transition cell from the cellboard.
		/// </summary>
		/// <param name="sfctrans">The visited transition</param>
		public void VisitTransition(ISFCTransition sfctrans){
			SFCTransitionCell sfctranscell=_adapter.GetCell(sfctrans.Id) as SFCTransitionCell;
			// A null cast result means no transition cell matches this id, and the visit then does
			// nothing.
			if(sfctranscell!=null)
				_adapter.RemoveCell(sfctranscell);
		}
		
		/// <summary>
		/// A command to remove the jump cell from the cellboard.
		/// </summary>
		/// <param name="sfcjump">The visited jump</param>
		public void VisitJump(ISFCJump sfcjump){
			SFCJumpCell sfcjumpcell=_adapter.GetCell(sfcjump.Id) as SFCJumpCell;
			if(sfcjumpcell!=null)
				_adapter.RemoveCell(sfcjumpcell);
		}
		
		/// <summary>
		/// A command to remove the step cell from the cellboard and the cells of all
		/// actions belonging to this step.
		/// </summary>
		/// <param name="sfcstep">The visited step</param>
		public void VisitStep(ISFCStep sfcstep){
			SFCStepCell sfcstepcell=_adapter.GetCell(sfcstep.Id) as SFCStepCell;
			if(sfcstepcell!=null)
				_adapter.RemoveCell(sfcstepcell);
			// Action cells are separate from the step cell, so each action association is visited
			// to remove its own cell. A step with no actions skips this loop.
			for(int i=0;i<sfcstep.ActionCount;i++){
				sfcstep.GetActionAssociation(i).Accept(this);
			}
		}
		
		/// <summary>
		/// A command to remove the action cell from the cellboard.
		/// </summary>
		/// <param name="sfcaa">The visited action</param>
		public void VisitActionAssociation(ISFCActionAssociation sfcaa){
			SFCActionCell sfcactioncell=_adapter.GetCell(sfcaa.Id) as SFCActionCell;
			if(sfcactioncell!=null)
				_adapter.RemoveCell(sfcactioncell);
		}
		
		/// <summary>
		/// A command to remove the macro cell from the cellboard.
		/// </summary>
		/// <param name="sfcmacro">The visited macro</param>
		public void VisitMacro(ISFCMacro sfcmacro){
			SFCMacroCell sfcmacrocell=_adapter.GetCell(sfcmacro.Id) as SFCMacroCell;
			if(sfcmacrocell!=null)
				_adapter.RemoveCell(sfcmacrocell);
		}
		#endregion
	}
}
