/*
 * Edits a trace packet cell through a modal configuration dialog instead of an in-place control.
 * TraceEditorFactory builds one TraceTreeTableViewEditor and returns it for every guid. BeginEdit
 * finds the application that holds the data for the owning object and the bundle's element, shows
 * TraceConfigDialog for the bundle's packet, disposes the dialog and returns an empty control.
 * AcceptEdit then hands back the node's existing value unchanged.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem.Trace;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Trace
{
    internal sealed class TraceEditorFactory : IPropertyViewEditorFactory
    {
        #region Fields
        private TraceTreeTableViewEditor _editor;
	    #endregion

        #region Constructors
        public TraceEditorFactory(int nProjectHandle, Guid owningObjectGuid)
        {
            _editor = new TraceTreeTableViewEditor(nProjectHandle, owningObjectGuid);
        }
	    #endregion

        #region IPropertyViewEditorFactory Members
        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return _editor;
        }
        #endregion
    }

    /// <summary>
    /// This class edits a trace packet using a configuration dialog.
    /// </summary>
    public class TraceTreeTableViewEditor : IPropertyViewEditor
    {
        #region Constants
		private static readonly Guid APPLICATION_CONFIGURATION_EVALUATOR = new Guid("{A5C89243-982C-48A0-A732-871B6E664B87}"); 
        #endregion

        #region Fields
		private Guid _gdObject;
        private int _nProjectHandle;
        /// <summary>
        /// The field is static, so one evaluator is created on first use and shared by every editor
        /// instance.
        /// </summary>
        private static IApplicationConfigurationEvaluator s_ApplicationConfigurationEvaluator = null;

        private static IApplicationConfigurationEvaluator ApplicationConfigurationEvaluator
        {
            get
            {
                if (s_ApplicationConfigurationEvaluator == null)
                {
                    s_ApplicationConfigurationEvaluator = Core.Components.ComponentManager.Singleton.CreateInstance(APPLICATION_CONFIGURATION_EVALUATOR) as IApplicationConfigurationEvaluator;
                }
                return s_ApplicationConfigurationEvaluator;
            }
        }
        #endregion

        #region Constructors
        public TraceTreeTableViewEditor(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _gdObject = objectGuid;
        }
        #endregion

        #region IPropertyViewEditor Members
        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ElementPacketBundle epb = nodeDescription.Value as ElementPacketBundle;

            // Nothing is shown when the value is not a bundle or when no primary project is open;
            // the project handle used below is read from the primary project at each edit.
            if (epb != null && SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                IApplicationConfigurationEvaluator appConfigEval = ApplicationConfigurationEvaluator;
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, _gdObject);
                IMetaObjectStub moStubApp = appConfigEval.GetDataContainingApplication(mo, epb.Element);
                // Guid.Empty is passed to the dialog when no application containing the data is
                // found.
                Guid gdDataContainingObject = Guid.Empty;
                if (moStubApp != null)
                {
                    gdDataContainingObject = moStubApp.ObjectGuid;
                }

                TraceConfigDialog dlg = null;
                // The dialog is disposed in finally so that its window is released even if showing
                // it throws.
                try
                {
                    dlg = new TraceConfigDialog(nProjectHandle, gdDataContainingObject, epb.Packet, epb.Element);
                    dlg.ShowDialogAndStorePosition();
                }
                finally
                {
                    if (dlg != null)
                    {
                        dlg.Dispose();
                    }
                }
            }

            // The dialog has already closed by this point; the empty control only satisfies the
            // return type.
            return new Control();
        }

        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            // Returns the node's current object unchanged, so accepting the edit never replaces
            // the bundle in the cell.
            return nodeDescription.Value;
        }

        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            // This editor reports one-click editing, unlike the time editor, which returns false.
            return true;
        }
        #endregion
    }
}
