/*
 * Provides the property view editor that opens the input configuration dialog for one event of a
 * visual element. BeginEdit reads the InputEditorData stored as the item's value and shows a modal
 * InputConfigurationEditor with every input action factory it can create. It returns an invisible
 * Label whose Tag carries a NodeData with the cell position, the edited actions and the OK result.
 * AcceptEdit reads that Tag back and writes the new actions into the same InputEditorData only on
 * OK, so BeginEdit must run first for the node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;


namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// The static Guid property reads this attribute. AddPropertyViewNodes sets it as the item's
    /// EditorGuid, and GenericEditorFactory then creates this editor from it.
    /// </summary>
    [TypeGuid("{6DB5B030-A186-47F5-966C-AF8CDE1ADDFD}")]
    public class TreeTableViewInputConfigurationWrapper : IPropertyViewEditor3
    {
        #region IPropertyViewEditor3 Members

        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (nodeDescription == null) throw new ArgumentNullException("nodeDescription");
            try
            {
                // GetInputEditorData ignores the column index; only the value's type decides, and
                // any value that is not InputEditorData gives null.
                InputEditorData inputEditorData = GetInputEditorData(nodeDescription.Value, nColumnIndex);
                if (inputEditorData == null) throw new InvalidOperationException("Wrong/Invalid data for visuinputconfiguration");
                // The dialog is disposed when the block ends, but its ConfiguredInputActions are
                // read into the Tag before that.
                using (InputConfigurationEditor editor = new InputConfigurationEditor())
                {
                    editor.ElementToConfigure = inputEditorData.elem;
                    editor.InputActions = AllInputActionFactories;
                    editor.ConfigurationEvent = inputEditorData.configurationEvent;
                    editor.ConfiguredInputActions = inputEditorData.selectedActions;
                    bool bRet = editor.ShowDialog(PELTELOR.ElreVia.Core.SystemInstances.FrameForm) == DialogResult.OK;

                    // This is set even on Cancel, because the modal dialog has already closed; a
                    // cancel is carried in NodeData.bOk instead.
                    bEditComplete = true;
                    // The zero-size Label is only a carrier: AcceptEdit takes the result from its
                    // Tag, not from anything shown.
                    return new Label() { Size = new Size(0, 0), Tag = new NodeData(new NodeDescriptionIndexData(nodeDescription, nColumnIndex), editor.ConfiguredInputActions, bRet) };;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including wrong node data, is reported through the message service,
                // and null is returned instead of a control.
                SystemInstances.Engine.MessageService.Error(ex.Message);
                return null;
            }
        }

        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            NodeData nodeData = control.Tag as NodeData;
            if (nodeData == null) return null;

            InputEditorData inputEditorData = GetInputEditorData(nodeDescription.Value, nodeData.celldata.ColumnIndex);
            if (inputEditorData == null) return null;
            // On Cancel the old actions stay, but the same InputEditorData is still returned as
            // the value.
            if (nodeData.bOk)  inputEditorData.selectedActions = nodeData.selection;
            return inputEditorData;
        }

        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            return true;
        }

        private InputEditorData GetInputEditorData(object value, int nColumnIndex)
        {
            InputEditorData inputEditorData = value as InputEditorData;
            return inputEditorData;
        }

        private static IInputActionFactory[] AllInputActionFactories
        {
            get
            {
                ArrayList list = new ArrayList();
                // One instance is created for each type registered under the IInputActionFactory
                // name. Types that fail to create are silently skipped, so the array can be
                // shorter than the registered list.
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IInputActionFactory).FullName, null))
                {
                    try
                    {
                        list.Add(ComponentManager.Singleton.CreateInstance(guid));
                    }
                    catch { }
                }
                IInputActionFactory[] factories = new IInputActionFactory[list.Count];
                list.CopyTo(factories);
                return factories;
            }
        }

        #endregion

        /// <summary>
        /// The attribute is read by reflection on each access, and index 0 relies on the TypeGuid
        /// attribute above being present.
        /// </summary>
        public static Guid Guid { get { return ((TypeGuidAttribute)typeof(TreeTableViewInputConfigurationWrapper).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; } }

        /// <summary>
        /// The remaining members are fixed: no button action, no text editing, a constant Configure
        /// display text and no position offset (-1).
        /// </summary>
        public Control PerformButtonClick(IWin32Window owner, Control control)
        { return null; }

        public bool IsTextEditable(Control control)
        { return false; }

        public string ConvertToString(Control control)
        { return Strings.Configure; }

        public void ConvertFromString(string stText, Control control)
        {}
        public void SetPositionOffset(long lPositionOffset, Control control)
        { }
        public long GetPositionOffset(Control control)
        { return -1; }

    }

    /// <summary>
    /// Helper class
    /// Internal data used by TreeTableViewInputConfigurationWrapper
    /// </summary>
    internal class InputEditorData
    {
        public IVisualElem elem;
        public string configurationEvent;
        /// <summary>
        /// Starts as an empty array, so readers such as AddPropertyViewNodes can use Length without
        /// a null check.
        /// </summary>
        public IInputAction[] selectedActions = new IInputAction[0];

        public override string ToString()
        { return Strings.Configure; }

    }

    /// <summary>
    /// Helper class
    /// Instance for identifying position in the tree the PropertyViewEditor pair of item/editor is located at
    /// </summary>
    public class NodeDescriptionIndexData
    {
        private IPropertyViewNodeDescription _nodeDescription;
        private int _nColumnIndex;

        public NodeDescriptionIndexData(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            _nodeDescription = nodeDescription;
            _nColumnIndex = nColumnIndex;
        }

        public IPropertyViewNodeDescription NodeDescription { get { return _nodeDescription; } }
        public int ColumnIndex { get { return _nColumnIndex; } }
    }

    /// <summary>
    /// Helper class
    /// instance used to store information on editing controls relating to parent item/editor
    /// </summary>
    internal class NodeData
    {
        /// <summary>
        /// bOk records whether the dialog closed with OK, and AcceptEdit applies selection only
        /// then. celldata keeps the column index that AcceptEdit passes to GetInputEditorData.
        /// </summary>
        public bool bOk;
        public NodeDescriptionIndexData celldata;
        public IInputAction[] selection;

        public NodeData(NodeDescriptionIndexData cd, IInputAction[] sel, bool bWasOk)
        {
            celldata = cd;
            selection = sel;
            bOk = bWasOk;
        }

    }

}
