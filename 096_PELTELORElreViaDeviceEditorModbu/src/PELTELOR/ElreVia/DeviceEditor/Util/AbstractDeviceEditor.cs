/*
 * Base for connector editors that stores the connector ID, a parameter filter delegate and the
 * parent frame. It leaves pages, Reload, Save and parameter-change handling to subclasses.
 * Assigning the frame moves the OnParameterChanged subscription from the old frame to the new one,
 * so the handler hears at most one frame.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using System.Windows.Forms;



namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    public abstract class AbstractDeviceEditor : IConnectorEditor, IBaseDeviceEditor
    {
        public abstract bool HideGenericEditor { get; }

        public abstract IEditorPage[] Pages { get; }

        public abstract void Reload();

        public abstract void Save(bool bCommit);

        private HideParameterDelegate _ParameterDelegate = null;
        public HideParameterDelegate ParameterDelegate
        {
            get
            {
                return _ParameterDelegate;
            }
            set
            {
                _ParameterDelegate = value;
            }
        }

        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }

        private int _ConnectorId;
        public int ConnectorId
        {
            get
            {
                return _ConnectorId;
            }
            set
            {
                _ConnectorId = value;
            }
        }

        private IConnectorEditorFrame _ParentFrame = null;

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                // The frame must also be an IParameterSetEditorFrame, or the cast throws.
                // Assigning null detaches the handler but returns before the field changes, so the
                // getter still returns the old frame.
                if (_ParentFrame != null)
                    ((IParameterSetEditorFrame)_ParentFrame).ParameterChanged -= OnParameterChanged;

                if (value == null)
                    return;

                _ParentFrame = value;
                ((IParameterSetEditorFrame)_ParentFrame).ParameterChanged += OnParameterChanged;
            }
        }

        protected abstract void OnParameterChanged(object sender, PELTELOR.ElreVia.DeviceObject.ParameterChangedEventArgs e);
    }
}
