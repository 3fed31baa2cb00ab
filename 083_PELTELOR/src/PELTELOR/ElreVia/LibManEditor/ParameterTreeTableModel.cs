/*
 * Builds a four-column tree table model that lists the parameters of a signature for one library
 * manager item, and writes edited values back into that item. The constructor adds the Name, Type,
 * value and Comment columns. It then walks every variable of the signature and seeds each one with
 * the item's stored parameter value when one exists. A flat root row is added for each variable
 * that carries one of the listed flags, or for every visible variable when the signature is a
 * reference or pointer. Edits come back through RaiseChanged, which finds the item again by its id
 * and copies the node's value into the item's parameter dictionary before notifying listeners.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;



namespace PELTELOR.ElreVia.LibManEditor
{
    internal class ParameterTreeTableModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Mask handed to both visibility checks; it decides whether the whole signature, or a
        /// single variable, is left out of the table.
        /// </summary>
        private const GUIHidingFlags HIDING_FLAGS = unchecked((GUIHidingFlags)(-281474976251903L));
        /// <summary>
        /// The constructor tests these flags together with the signature constants below, and a
        /// variable gets a row when any one of them is set.
        /// </summary>
        private const VarFlag VARFLAG_PROPERTY = (VarFlag)8192L;
        private const VarFlag VARFLAG_RETAINPERSIST = (VarFlag)8L;
        private const VarFlag VARFLAG_RETAIN = (VarFlag)2L;
        private const VarFlag VARFLAG_STD = (VarFlag)4L;
        private const VarFlag VARFLAG_INSTWITHMETHODPROP = (VarFlag)134217728L;
        private const Operator POUTYPE_REFERENCE = (Operator)103;
        private const SignatureFlag SIGNATUREFLAG_POINTER = (SignatureFlag)2L;

        /// <summary>
        /// Asked in RaiseChanged for the object to modify; it is not checked for null.
        /// </summary>
        private ILibManEditor _owner;
        /// <summary>
        /// Id of the library item, kept so RaiseChanged can look the item up in whatever object the
        /// owner returns for modification.
        /// </summary>
        private long _lid;

        public ParameterTreeTableModel(ISignature signature, ILibManItem3 libmanitem, ILibManEditor owner, 
            bool bTopLevelItem)
        {
            // Only signature is null-checked; libmanitem is dereferenced on the next line.
            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }
            // May be null; the loop below checks for that before every lookup.
            Dictionary<string, IExpression> dictValues = libmanitem.GetParameterValues();
            _lid = libmanitem.Id;
            _owner = owner;

            UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnName"),
                HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString,
                IconTextBoxTreeTableViewEditor.TextBox, false);

            UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnType"),
                HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);

            // Only the value column depends on bTopLevelItem: nested items get a different title
            // for it and a non-editable column.
            string stTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnParamValueEditable");
            if (!bTopLevelItem)
            {
                stTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnParamValueNotEditable");
            }
            UnderlyingModel.AddColumn(stTitle,
                HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, bTopLevelItem);

            UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnComment"),
                HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);

            // A hidden signature yields a model that has its columns but no rows.
            if (VisibilityUtil.IsHiddenSignature(signature, HIDING_FLAGS))
            {
                return;
            }

            IList<VariableInfo> arParams, arInputs, arOutputs, arAll;
            Common.GetAllVariables(signature, out arParams, out arInputs, out arOutputs, out arAll);
            foreach (VariableInfo variableInfo in arAll)
            {
                if ((variableInfo == null)
                    || (VisibilityUtil.IsHiddenVariable(variableInfo.Variable, HIDING_FLAGS)))
                {
                    continue;
                }
                // A stored value replaces the variable's initial value on the VariableInfo the
                // node will show. For example, with stored {"X": 5}, the row for X displays 5. A
                // stored null leaves the signature's own value in place.
                if (dictValues != null && dictValues.ContainsKey(variableInfo.Variable.Name))
                {
                    IExpression expValue = dictValues[variableInfo.Variable.Name];
                    if (expValue != null)
                    {
                        variableInfo.ExpInitialValue = expValue;
                    }
                }
                if ((variableInfo.Variable.GetFlag(VARFLAG_PROPERTY))|| (variableInfo.Variable.GetFlag(VARFLAG_RETAINPERSIST))
                    || (variableInfo.Variable.GetFlag(VARFLAG_RETAIN)) || (variableInfo.Variable.GetFlag(VARFLAG_STD))
                    || (variableInfo.Variable.GetFlag(VARFLAG_INSTWITHMETHODPROP))
                    || signature.POUType == POUTYPE_REFERENCE || signature.GetFlag(SIGNATUREFLAG_POINTER))
                {
                    ParameterTreeTableNode parameterNode = new ParameterTreeTableNode(variableInfo, this);
                    // Every row is a root node, so the table is flat.
                    UnderlyingModel.AddRootNode(parameterNode);
                }            
            }
        }

        /// <summary>
        /// Called by ParameterTreeTableNode.SetValue after an edit, with the edited node as
        /// e.Child.
        /// </summary>
        public override void RaiseChanged(TreeTableModelEventArgs e)
        {
            IMetaObject metaObj = _owner.GetObjectToModify();
            ILibManItem3 libItem = (metaObj.Object as ILibManObject).Find(_lid) as ILibManItem3;
            if (libItem != null)
            {
                Dictionary<string, IExpression> dict = libItem.GetParameterValues();
                ParameterTreeTableNode node = e.Child as ParameterTreeTableNode;
                // Only names already present in the item's dictionary are updated; a parameter
                // with no stored entry is not added, so its edit stays on the node alone.
                if (node != null && dict.ContainsKey(node.VariableInfo.Variable.Name))
                {
                    dict[node.VariableInfo.Variable.Name] = node.VariableInfo.ExpInitialValue;
                 }
            }
            // Listeners are notified whether or not the dictionary was updated.
            base.RaiseChanged(e);
        }
    }
}
