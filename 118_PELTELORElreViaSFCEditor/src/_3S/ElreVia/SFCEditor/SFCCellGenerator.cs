/*
 * Builds the graphic cells of an SFC chart by visiting its element tree. VisitSegment sends each
 * element to its Accept, which calls back the matching Visit method. Each Visit method creates a
 * container cell tagged with the element id and registers it with the adapter. It then adds child
 * text cells tagged with the attribute id they edit, attaching the text-changed and double-click
 * handlers when they are given. Optional property and monitoring cells go into the container's own
 * cell list. Branches and steps recurse into their segments and action associations. Macro
 * contents are visited only in print mode, where each macro's title cell is also recorded in
 * MacroTitles.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.CommonUtility.GenericValue;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCEditor
{
	internal class SFCCellGenerator : ISFCElementVisitor
	{
		private SFCGfxAdapter _adapter;
		/// <summary>
		/// Attached to every editable text cell when not null, so edits report back to the caller.
		/// </summary>
		private EventHandler<GfxCellTextChangedEventArgs> _ehTextChanged;
		private EventHandler _ehDblClick;
		/// <summary>
		/// Supplies each element's class key, which selects the display options for its attributes.
		/// </summary>
		private ISFCElementFactory2 _factory;
		private LDictionary<long, SFCTextInfoCell> _macroTitles;    // to get/ add the macro title cell to the collection
		
		
		/// <summary>
		/// Either handler may be null; the cells are then built without that event attached.
		/// </summary>
		public SFCCellGenerator(SFCGfxAdapter adapter, EventHandler<GfxCellTextChangedEventArgs> ehTextChanged, EventHandler ehDblClick)
		{
			this._adapter = adapter;
			this._ehTextChanged = ehTextChanged;
			this._ehDblClick = ehDblClick;
			this._factory = ComponentManager.Singleton.CreateInstance(Common.GUID_SFCELEMENTFACTORY) as ISFCElementFactory2;
		}

        /// <summary>
        /// Adds the specified element's properties to the parent cell - the attributes are added as SFCPropertyTextCell-Cells
        /// </summary>
        /// <param name="cell">The parent cell</param>
        /// <param name="element">The SFC element</param>
        protected void AddElementPropertyCells(SFCCell cell, ISFCElement element)
        {
            // Each attribute gets a text cell only when the options ask to show its value for this
            // element class.
            ISFCAttribute[] attributes = element.Attributes;
            foreach (ISFCAttribute attr in attributes)
            {
                if (OptionsHelper.GetShowPropertyValue(_factory.GetElementClassKey(element), attr.AttributeId))
                {
                    SFCPropertyTextCell textCell = new SFCPropertyTextCell(_adapter);
                    // Enum values show their display identifier for the long value; all other
                    // values show their symbolic value.
                    if (attr.Value is IEnumValue)
                    {
                        IEnumValue ev = attr.Value as IEnumValue;
                        textCell.Text = ev.GetDisplayIdentifier(ev.LongValue);
                    }
                    else
                    {
                        textCell.Text = attr.Value.SymbolicValue;
                    }
                    // Tagged IDVOID and not locally enabled, so the cell only displays the value
                    // and is not tied to an editable attribute.
                    textCell.Tag = _adapter.Implementation.IDVOID;
                    textCell.AttributeGuid = attr.AttributeId;
                    textCell.Attributes = _adapter.PropertyTextAttrs;
                    textCell.Alignment = StringAlignment.Near;
                    ISFCAttributeDescription3 vad = _adapter.Implementation.GetAttributeDescription(attr.AttributeId) as ISFCAttributeDescription3;
                    // Multi-line attributes are aligned to the top so several lines read from the
                    // top down.
                    if (vad != null && vad.MultiLineEdit)
                        textCell.LineAlignment = StringAlignment.Near;
					textCell.LocalEnabled = false;
                    cell.Cells.Add(textCell);
                    
                    // The attribute's title is shown next to the value only when the show-name
                    // option is also set.
                    if (OptionsHelper.GetShowPropertyName(_factory.GetElementClassKey( element), attr.AttributeId))
                    {
                        ISFCAttributeDescription ad = _adapter.Implementation.GetAttributeDescription(attr.AttributeId);
                        textCell.PropertyName = ad.Title;
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds actual monitoring-values
        /// </summary>
        protected void AddMonitoringValueCells(SFCCell cell, ISFCStep sfcstep)
        {
            // Only when the online step-time option is on. The expression is the step variable
            // plus ".t", so a step variable Step1 monitors Step1.t.
            if (OptionsHelper.ShowOnlineStepTime)
            {
                SFCMonitoringTextCell SFCMonitoringTextCell = new SFCMonitoringTextCell(_adapter);
                SFCMonitoringTextCell.Tag = _adapter.Implementation.IDVOID;
                SFCMonitoringTextCell.Attributes = _adapter.OperandTextAttrs;
                SFCMonitoringTextCell.Alignment = StringAlignment.Near;
                SFCMonitoringTextCell.LocalEnabled = false;
                SFCMonitoringTextCell.Expression = sfcstep.VariableName + ".t";
                cell.Cells.Add(SFCMonitoringTextCell);
            }
        }

        #region Properties
        /// <summary>
        /// Returns the MacroTitles - let the specific graph generator to access the created titlecells
        /// </summary>
        public LDictionary<long, SFCTextInfoCell> MacroTitles
        {
            // Null until a macro has been visited in print mode. Keys are macro ids.
            get { return this._macroTitles; }
        }
        #endregion

        #region ISFCElementVisitor Members

        /// <summary>
        /// Elements are visited in segment order, and each one's Accept dispatches to the matching
        /// Visit method below.
        /// </summary>
        public void VisitSegment(ISFCSegment sfcsegment)
        {
            for (int i = 0; i < sfcsegment.ElementCount; i++)
                sfcsegment.GetElement(i).Accept(this);
        }

        /// <summary>
        /// The branch cell is registered before its text and property cells. After them, each of
        /// its segments is visited in turn so the branch's contents follow it.
        /// </summary>
        public void VisitBranch(ISFCBranch sfcbranch)
        {
            SFCBranchCell branchCell = new SFCBranchCell( _adapter);
            branchCell.Tag = sfcbranch.Id;
            branchCell.Attributes = _adapter.ConnectionAttrs;
			if (this._ehDblClick != null)
				branchCell.DoubleClick += this._ehDblClick;
			_adapter.AddCell(branchCell);
			
			SFCTextCell branchTextCell = new SFCBranchTextCell(_adapter);
			branchTextCell.Text = sfcbranch.Name.Value.Value;
            branchTextCell.Tag = sfcbranch.Name.Id;
            branchTextCell.Attributes = _adapter.OperandTextAttrs;
            branchTextCell.Alignment = StringAlignment.Near;
			if (this._ehTextChanged != null)
				branchTextCell.TextChanged += this._ehTextChanged;
			_adapter.AddCell( branchCell, branchTextCell);
			
            AddElementPropertyCells(branchCell, sfcbranch);
			
			for( int i=0;i<sfcbranch.SegmentCount;i++)
				sfcbranch.GetSegment( i ).Accept( this );
		}
		
		public void VisitTransition(ISFCTransition sfctrans)
		{
			SFCTransitionCell transitionCell = new SFCTransitionCell( _adapter);
			transitionCell.Tag = sfctrans.Id;
			transitionCell.Attributes = _adapter.ConnectionAttrs;
			if( this._ehDblClick != null)
				transitionCell.DoubleClick += this._ehDblClick;
			_adapter.AddCell(transitionCell);
			
			// Transitions and jumps share the same text cell type, sized to their text rather than
			// fixed.
			SFCTextCell transitionTextCell = new SFCLeftFatherTextCell( _adapter);
			transitionTextCell.Text = sfctrans.Name.Value.Value;
			transitionTextCell.Tag = sfctrans.Name.Id;
			transitionTextCell.FixedSize = false;
			transitionTextCell.Attributes = _adapter.OperandTextAttrs;
			transitionTextCell.Alignment = StringAlignment.Near;
			if (this._ehTextChanged != null)
				transitionTextCell.TextChanged += this._ehTextChanged;
			_adapter.AddCell(transitionCell, transitionTextCell);
			
			AddElementPropertyCells(transitionCell, sfctrans);
		}
		
		public void VisitJump(ISFCJump sfcjump)
		{
			SFCJumpCell jumpCell = new SFCJumpCell( _adapter);
			jumpCell.Tag = sfcjump.Id;
			jumpCell.Attributes = _adapter.ConnectionAttrs;
			if (this._ehDblClick != null)
				jumpCell.DoubleClick += this._ehDblClick;
			_adapter.AddCell(jumpCell);
			
			SFCTextCell jumpTextCell = new SFCLeftFatherTextCell( _adapter);
			jumpTextCell.Text = sfcjump.Name.Value.Value;
			jumpTextCell.Tag = sfcjump.Name.Id;
			jumpTextCell.FixedSize = false;
			jumpTextCell.Attributes = _adapter.OperandTextAttrs;
			jumpTextCell.Alignment = StringAlignment.Near;
			if (this._ehTextChanged != null)
				jumpTextCell.TextChanged += this._ehTextChanged;
			_adapter.AddCell(jumpCell, jumpTextCell);
			
			AddElementPropertyCells(jumpCell, sfcjump);
		}
		
		/// <summary>
		/// Cells are added in this order: step box, name, entry action, exit action, monitoring
		/// value, properties, then each action association.
		/// </summary>
		public void VisitStep(ISFCStep sfcstep)
		{
			SFCStepCell stepCell = new SFCStepCell( _adapter);
			stepCell.Tag = sfcstep.Id;
			stepCell.Attributes = _adapter.StepBoxAttrs;
			if (this._ehDblClick != null)
				stepCell.DoubleClick += this._ehDblClick;
			_adapter.AddCell(stepCell);
			
			SFCStepTextCell stepTextCell = new SFCStepTextCell( _adapter);
			stepTextCell.Text = sfcstep.Name.Value.Value;
			stepTextCell.Tag = sfcstep.Name.Id;
			stepTextCell.Attributes = _adapter.StepTextAttrs;
			stepTextCell.Alignment = StringAlignment.Center;
			if (this._ehTextChanged != null)
				stepTextCell.TextChanged += this._ehTextChanged;
			_adapter.AddCell(stepCell, stepTextCell);

			// The true flag marks the entry-action cell; the exit-action cell below gets false.
			SFCInternalActionCell stepEntryAction = new SFCInternalActionCell( _adapter, true);
			stepEntryAction.Tag = sfcstep.EntryAction.Id;
			stepEntryAction.Attributes = _adapter.StepTextAttrs;
			if (this._ehDblClick != null)
				stepEntryAction.DoubleClick += this._ehDblClick;
			_adapter.AddCell(stepCell, stepEntryAction);

			SFCInternalActionCell stepExitAction = new SFCInternalActionCell( _adapter, false);
			stepExitAction.Tag = sfcstep.ExitAction.Id;
			stepExitAction.Attributes = _adapter.StepTextAttrs;
			if (this._ehDblClick != null)
				stepExitAction.DoubleClick += this._ehDblClick;
			_adapter.AddCell(stepCell, stepExitAction);

            AddMonitoringValueCells(stepCell, sfcstep);

			AddElementPropertyCells(stepCell, sfcstep);
			
			for (int i = 0; i < sfcstep.ActionCount; i++)
				sfcstep.GetActionAssociation(i).Accept(this);
		}

		/// <summary>
		/// An action association gets a qualifier text cell and then a name text cell, both
		/// editable.
		/// </summary>
		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			SFCActionCell actionCell = new SFCActionCell( _adapter);
			actionCell.Tag = sfcaa.Id;
			actionCell.Attributes = _adapter.StepBoxAttrs;
			if (this._ehDblClick != null)
				actionCell.DoubleClick += this._ehDblClick;
			_adapter.AddCell(actionCell);
			
			SFCTextCell actionQualifierTextCell = new SFCQualifierTextCell( _adapter);
			actionQualifierTextCell.Text = sfcaa.Qualifier.Value.Value;
			actionQualifierTextCell.Tag = sfcaa.Qualifier.Id;
			actionQualifierTextCell.Attributes = _adapter.OperandTextAttrs;
			actionQualifierTextCell.Alignment = StringAlignment.Near;
			if (this._ehTextChanged != null)
				actionQualifierTextCell.TextChanged += this._ehTextChanged;
			_adapter.AddCell(actionCell, actionQualifierTextCell);

			SFCTextCell actionTextCell = new SFCActionTextCell( _adapter);
			actionTextCell.Text = sfcaa.Name.Value.Value;
			actionTextCell.Tag = sfcaa.Name.Id;
			actionTextCell.Attributes = _adapter.OperandTextAttrs;
			actionTextCell.Alignment = StringAlignment.Near;
			if (this._ehTextChanged != null)
				actionTextCell.TextChanged += this._ehTextChanged;
			_adapter.AddCell(actionCell, actionTextCell);
			
			AddElementPropertyCells(actionCell, sfcaa);
		}
		/// <summary>
		/// Builds the macro box and its name cell. In print mode it also adds a title and draws the
		/// macro's contents.
		/// </summary>
		public void VisitMacro(ISFCMacro sfcmacro)
		{
			SFCMacroCell macroCell = new SFCMacroCell( _adapter);
			macroCell.Tag = sfcmacro.Id;
			macroCell.Attributes = _adapter.StepBoxAttrs;
			if (this._ehDblClick != null)
				macroCell.DoubleClick += this._ehDblClick;
			_adapter.AddCell(macroCell);
			
			SFCTextCell macroTextCell = new SFCMacroTextCell( _adapter);
			macroTextCell.Text = sfcmacro.Name.Value.Value;
			macroTextCell.Tag = sfcmacro.Name.Id;
			macroTextCell.Attributes = _adapter.StepTextAttrs;
			macroTextCell.Alignment = StringAlignment.Center;
			if (this._ehTextChanged != null)
				macroTextCell.TextChanged += this._ehTextChanged;
			_adapter.AddCell(macroCell, macroTextCell);

			AddElementPropertyCells(macroCell, sfcmacro);
			
			// we have to add the macrotitle for the morph-function
			if (_adapter.PrintMode)
			{
	            SFCTextInfoCell macroTitle = new SFCTextInfoCell(_adapter);
	            // The title is the element path of the macro's segment, with the parts joined by "
	            // >  ".
	            macroTitle.Text = _adapter.Implementation.GetElementPath(sfcmacro.GetSegment(), "", "  >  ");
	            macroTitle.Tag = sfcmacro.Name.Id;
	            macroTitle.Alignment = StringAlignment.Near;
				// The title goes straight into the control's cell list rather than through
				// AddCell, so it has no parent element cell.
				_adapter.Control.Cells.Add(macroTitle);
				if (_macroTitles == null)
		            _macroTitles = new LDictionary<long, SFCTextInfoCell>();
	            _macroTitles.Add(sfcmacro.Id, macroTitle);
			
				// Visiting the macro's segment here means the cells inside a macro are generated
				// only in print mode.
				sfcmacro.GetSegment().Accept(this);
			}
		}

		#endregion
	}
}
