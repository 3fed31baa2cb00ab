using PELTELOR.ElreVia.Controls;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    #region AbstractDeviceEditor

    /// <summary>
    /// Base class for a complete IConnectorEditor implementation
    /// </summary>
    public abstract class AbstractDeviceEditor : IConnectorEditor, IBaseDeviceEditor
    {
        #region IConnectorEditor Members

        /// <summary>
        /// Returns the pages being implemented by this editor
        /// </summary>
        public abstract IEditorPage[] Pages { get; }

        /// <summary>
        /// Reloads the pages
        /// </summary>
        public abstract void Reload();

        /// <summary>
        /// Saves the pages
        /// </summary>
        public abstract void Save(bool bCommit);

        private HideParameterDelegate _ParameterDelegate;

        /// <summary>
        /// Service to filter parameters
        /// </summary>
        public HideParameterDelegate ParameterDelegate
        {
            get { return _ParameterDelegate; }
            set { _ParameterDelegate = value; }
        }

        /// <summary>
        /// Returns no parameter filter
        /// </summary>
        public HideParameterDelegate GetParameterFilter()
        {
            // Always null, so editors derived from this class hide no parameters.
            // PNIOMasterConfigConnectorEditorBase builds its filter from a safety configuration
            // instead.
            return null;
        }

        private int _ConnectorId;

        /// <summary>
        /// The logical id of the connector being edited
        /// </summary>
        public int ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }

        /// <summary>
        /// The hosting editor frame
        /// </summary>
        private IConnectorEditorFrame _ParentFrame;

        /// <summary>
        /// The hosting editor frame
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _ParentFrame; }
            set
            {
                // A null value is ignored, so once a frame is set it cannot be cleared through
                // this property.
                if (value == null)
                    return;
                _ParentFrame = value;
            }
        }

        /// <summary>
        /// Descendants can hide the generic editor
        /// </summary>
        public virtual bool HideGenericEditor { get { return true; } }

        #endregion
    }

    #endregion
}
