/*
 * Shows one structure component assignment as a row of the additional parameter structure tree
 * table. GetValue reads the lvalue, type, mandatory flag and rvalue straight from the assignment,
 * using the shared column constants. Edits do not touch the assignment here: SetValue passes the
 * node, its current row, the column and the new value to the owning model, which forwards them to
 * AdditionalParameterStructureChanged subscribers. Only the rvalue cell is editable, and only when
 * the type renderer supports the component's type.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels {
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels.Renderer;
using PELTELOR.ElreVia.Controls.Controls;

internal sealed class AdditionalParameterStructureTreeTableNode
               : AlarmObjectTreeTableNode, ITreeTableNode {
    private IStructureComponentAssignment _structureComponentAssignment;
    private AdditionalParameterStructureTreeTableModel  _owningModel;

    internal AdditionalParameterStructureTreeTableNode(
        IStructureComponentAssignment      structureComponentAssignment,
        AdditionalParameterStructureTreeTableModel owningModel
    ) {
        _structureComponentAssignment = structureComponentAssignment;
        _owningModel = owningModel;
    }

    internal IStructureComponentAssignment StructureComponentAssignment {
        get { return _structureComponentAssignment; }
    }

    #region Implementation of ITreeTableNode
    /// <summary>
    /// The row index comes from the owning model's sentinel, which gives the node's position among
    /// the root nodes; the node itself stores no position.
    /// </summary>
    public int GetIndex( ITreeTableNode node )
    {
        return _owningModel.Sentinel.GetIndex( node );
    }
    
    public object GetValue( int nColumnIndex )
    {
        // A column index outside 0 to 3 yields an empty string rather than null.
        object oRtnVal = string.Empty;

        switch( nColumnIndex )
        {
            case AdditionalParameterStructureTableColumns.COLIDX_LVALUE:
                oRtnVal = _structureComponentAssignment.LValue;
                break;
            case AdditionalParameterStructureTableColumns.COLIDX_TYPE:
                oRtnVal = _structureComponentAssignment.Type;
                break;
            case AdditionalParameterStructureTableColumns.COLIDX_RVALUE:
                oRtnVal = _structureComponentAssignment.RValue;
                break;
            case AdditionalParameterStructureTableColumns.COLIDX_MANDATORY:
                oRtnVal = _structureComponentAssignment.Mandatory;    
                break;
            default:
                break;
        }

        return oRtnVal;
    }

    public bool IsEditable( int nColumnIndex )
    {
        if ( AdditionalParameterStructureTableColumns.COLIDX_RVALUE != nColumnIndex ) {
            return false;
        } else {
            return ( StructureComponentTypeTreeTableViewRenderer.IsSupportedType(
                            _structureComponentAssignment.Type 
            ) );
        }
    }

    public void SetValue( int nColumnIndex, object value )
    {
        // The index is looked up on every edit, so the reported row stays correct after earlier
        // rows are removed.
        int iChNodeIdx = GetIndex( this );

        _owningModel.RaiseAdditionalParameterStructureChanged(
            this,
            iChNodeIdx,
            nColumnIndex,
            value
        );
    }
    #endregion
}
}
