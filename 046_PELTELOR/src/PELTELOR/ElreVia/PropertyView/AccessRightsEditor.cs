/*
 * Edits an access-rights cell through a modal dialog, not an in-cell control. BeginEdit reads the
 * cell's ArrayList and builds dialog entries from it and the owner Guid. It then ends the in-place
 * edit, shows the dialog and writes the result straight to the model node. Both BeginEdit and
 * AcceptEdit return null, so no edited value passes through the accept path.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
    public class AccessRightsEditor : ITreeTableViewEditor
    {
        #region Properties
        /// <summary>
        /// Owner Guid handed to the input dialog. GenericPropertyViewEditor passes Guid.Empty when
        /// the item's tag is not an IUserManagementTag.
        /// </summary>
        private Guid _parentGuid;
        #endregion


        #region Methods
        public AccessRightsEditor(Guid ParentGuid)
        {
            _parentGuid = ParentGuid;
        }
        #endregion


        #region ITreeTableViewEditor Members

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return null;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");


            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            NodeIndexCellData AccessRightsNodeData = new NodeIndexCellData(node, nColumnIndex);
            if (AccessRightsNodeData != null)
            {
                ArrayList El = new ArrayList();
                // The cell value is cast directly, so a value that is not an ArrayList throws
                // InvalidCastException here.
                El = (ArrayList)node.CellValues[nColumnIndex];
                InputForAccessRightsDialog inputDialog = new InputForAccessRightsDialog(El, _parentGuid, true);
                ArrayList arAll = inputDialog.GetEntriesForPropertyDialog();
                // With no user management configured, no dialog is shown and the cell keeps its
                // value.
                if (inputDialog.NoUserMgmtConfigured == false)
                {
                    using (AccessRightsDialog dlg = new AccessRightsDialog(arAll, inputDialog.ShowErrorProvider, OptionsHelperAccessRights.UseGroupHierarchy))
                    {
                        ITreeTableNode modelNode = view.GetModelNode(AccessRightsNodeData.Node);
                        if (modelNode == null)
                            throw new ArgumentException("The node is not associated to a model node.");

                        // Closes the in-place edit before the modal dialog opens, so the result
                        // reaches the cell only through SetValue on the model node.
                        AccessRightsNodeData.Node.EndEdit(AccessRightsNodeData.ColumnIndex, true);

                        if (dlg.ShowDialog(view) == DialogResult.OK)
                        {
                            // Resetting to default stores an empty list; otherwise the groups and
                            // rights chosen in the dialog are stored.
                            if (dlg.SetNodeToDefault() == false)
                            {
                                modelNode.SetValue(AccessRightsNodeData.ColumnIndex, dlg.GroupsAndRights);
                            }
                            else
                            {
                                modelNode.SetValue(AccessRightsNodeData.ColumnIndex, new ArrayList());
                            }
                        }
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Returns true, so a single click opens the dialog.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }
        #endregion
    }
}
