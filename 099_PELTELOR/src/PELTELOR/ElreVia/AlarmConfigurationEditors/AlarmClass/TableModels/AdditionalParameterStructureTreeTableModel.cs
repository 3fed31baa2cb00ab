namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels {
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Controls.Controls;

/// <summary>
/// This table holds one root row per IStructureComponentAssignment. Edits are not applied here but
/// raised through AdditionalParameterStructureChanged.
/// </summary>
public sealed class AdditionalParameterStructureTreeTableModel : AbstractTreeTableModel {
    internal delegate void AdditionalParameterStructureEventHandler(
        AdditionalParameterStructureTreeTableNode node,
        int iRow,
        int iCol,
        object value
    );

    /// <summary>
    /// Columns are appended in the order of the COLIDX_ constants in
    /// AdditionalParameterStructureTableColumns: 0 lvalue, 1 type, 2 mandatory, 3 rvalue.
    /// Reordering these calls breaks that mapping. Only the rvalue column passes true as the last
    /// argument.
    /// </summary>
    internal AdditionalParameterStructureTreeTableModel(
        int             iProjectHandle,
        Guid            applObjectGuid,
        IInputAssistantCategory[]   inputAssistantCategories,
        IInputAssistantCategory[]   intelliSenseCategories
    ) {
        // create the four columns containing the structure parameters (lvalue, type, mandatory, rvalue)
        // and define whether they are editable or not.

        // LValue column
        UnderlyingModel.AddColumn(
            Strings.AdditionalParameterStructureLValue_Title,    // Caption for the column
            HorizontalAlignment.Left,                            // How to align the column content
            new MinimumWidthLabelTreeTableViewRenderer( 170 ),   // Renderer class used to draw the column content
            TextBoxTreeTableViewEditor.TextBox,                  // Editor class used to modify the columns content
            false                                                // Visibility state
        );

        // write the type as a label without rendering anything
        UnderlyingModel.AddColumn(
            Strings.AdditionalParameterStructureType_Title,      // Caption for the column
            HorizontalAlignment.Left,                            // How to align the column content
            new StructureComponentTypeTreeTableViewRenderer( 110 ), // Renderer class used to draw the column content
            TextBoxTreeTableViewEditor.TextBox,                  // Editor class used to modify the columns content
            false                                                // Visibility state
        );

        // adding a check mark for the mandatory flag
        UnderlyingModel.AddColumn(
            Strings.AdditionalParameterStructureMandatory_Title, // Caption for the column
            HorizontalAlignment.Center,                          // How to align the column content
            CheckBoxTreeTableViewRenderer.CheckBox,              // Renderer class used to draw the column content
            CheckBoxTreeTableViewEditor.CheckBox,                // Editor class used to modify the columns content
            false                                                // Visibility state
        );

        // Adding a combobox. rvalue could be assigned a constant, a variable or a function,
        // therefore a combobox is chosen instead of a textbox.
        StructureComponentRValueTreeTableViewRendererEditor rendererAndEditor =
                new StructureComponentRValueTreeTableViewRendererEditor(
            iProjectHandle,
            applObjectGuid,
            inputAssistantCategories,
            intelliSenseCategories,
            320,            // maximum width of combobox list
                new IsRowActive(this.IsAlwaysEditable)
        );

        // The same object both renders and edits the rvalue cell.
        UnderlyingModel.AddColumn(
            Strings.AdditionalParameterStructureRValue_Title,    // Caption for the column
            HorizontalAlignment.Left,                            // How to align the column content
            rendererAndEditor,                                   // Renderer class used to draw the column content
            rendererAndEditor,                                   // Editor class used to modify the columns content
            true                                                 // Visibility state
        );

    }


    /// <summary>
    /// This replaces all rows. The count is taken first and index 0 is removed each time, because
    /// every removal shifts the remaining rows up; removing at index i would skip rows. A null or
    /// empty array leaves the table empty.
    /// </summary>
    internal void SetStructureComponentAssignments( IStructureComponentAssignment[] structureComponentAssignments ) {
        int iCount;

        iCount = UnderlyingModel.Sentinel.ChildCount;
        for ( int i=0; i < iCount; i++ ) {
            // Delete existing rows
            UnderlyingModel.RemoveRootNode( 0 );
        }

        if (    structureComponentAssignments != null 
             && 0 < structureComponentAssignments.Length 
        ) {
            for ( int i=0; i < structureComponentAssignments.Length; i++ ) {
                AdditionalParameterStructureTreeTableNode additionalParameterStructureTableNode =
                                           new AdditionalParameterStructureTreeTableNode(
                                             structureComponentAssignments[ i ],
                                             this
                );

                // Rows are added in array order, so row i shows assignment i.
                UnderlyingModel.AddRootNode( additionalParameterStructureTableNode );
            }
        }
    }

    /// <summary>
    /// Every row counts as active for the rvalue renderer and editor. Whether a cell can be edited
    /// is still decided by the node's IsEditable.
    /// </summary>
    private bool IsAlwaysEditable( TreeTableViewNode node ) {
        return true;
    }

    /// <summary>
    /// The node must be a root row, since its index is looked up in the Sentinel.
    /// </summary>
    internal void RaiseChanged(AdditionalParameterStructureTreeTableNode node) {
        TreeTableModelEventArgs eventArgs;

        eventArgs = new TreeTableModelEventArgs(
                                      Sentinel,
                                      Sentinel.GetIndex( node ),
                                      node );
        RaiseChanged( eventArgs );
    }

    internal event AdditionalParameterStructureEventHandler AdditionalParameterStructureChanged;

    
    internal void RaiseAdditionalParameterStructureChanged(
        AdditionalParameterStructureTreeTableNode node,
        int iRow,
        int iCol,
        object value
    ) {
        // Without a subscriber the edit is lost, because the node does not write to the assignment
        // itself.
        if ( AdditionalParameterStructureChanged != null ) {
            AdditionalParameterStructureChanged( node, iRow, iCol, value );
        }
    }

    /// <summary>
    /// This label renderer puts a lower bound on the width it proposes, unless a stored column
    /// width exists.
    /// </summary>
    private sealed class MinimumWidthLabelTreeTableViewRenderer
                   : ColumnWidthPreservingTreeTableRenderer {
        private int _iMinWidth;

        internal MinimumWidthLabelTreeTableViewRenderer( int iMinWidth ) 
                    : base( false ) {
            _iMinWidth = iMinWidth;
        }

        public override int GetPreferredWidth( TreeTableViewNode node, 
                                          int nColumnIndex, 
                                          Graphics g 
        ) {
            int iColWidth;

            // A stored width is returned unchanged, even when it is below the minimum.
            if (  IsStoredColumnWidthAvailable( node, nColumnIndex ) ) {
                iColWidth = base.GetPreferredWidth( node, nColumnIndex, g );
            } else {
                iColWidth = base.GetPreferredWidth( node, nColumnIndex, g );
                // Otherwise the width is at least _iMinWidth. With a minimum of 170, a base width
                // of 120 becomes 170 while 200 stays 200.
                if ( _iMinWidth >= iColWidth ) {
                    // base.GetPreferredWidth returns the width that will be 
                    // applied the next time this column is rendered. Since
                    // MinimumWidthLabelTreeTableViewRenderer changes this
                    // by applying as a minimum width, this needs to be consistent.
                    // The only change to the base class' method result is substituted
                    // by the desired value if it is smaller PreferredWidth.
                    iColWidth = _iMinWidth;
                }
            }

            return iColWidth;
        }
    }
}
}
