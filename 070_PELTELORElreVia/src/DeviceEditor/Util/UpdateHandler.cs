using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    /// <summary>
    /// Class that handles data loading and saving for the model.
    /// </summary>
    public class UpdateHandler : IDisposable
    {
        IConnectorEditor _editor;
        IParameterDataModel _model;

        bool _bModelChanged;
        bool _bEditable;
        bool _bLoading;
        bool _bSaving;

        public IConnectorEditor Editor
        {
            get { return _editor; }
        }

        /// <summary>
        /// This constructor sets up the handler and binds it to the given editor and model.
        /// </summary>
        public UpdateHandler(IConnectorEditor editor, IParameterDataModel model)
        {
            _editor = editor;
            // Subscribes to both the frame and the model. Dispose must be called to detach, or the
            // handler stays referenced by both.
            _editor.ConnectorEditorFrame.ParameterChanged += new ParameterChangedEventHandler(OnParameterChanged);
            _model = model;
            _model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnModelChanged);
        }

        public void OnParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            long lParId = e.Parameter.Id;
            // Parameter changes raised by our own save are ignored, so saving does not reload and
            // overwrite the model halfway through.
            if (!_bSaving)
            {
                if (_model.CheckReload(sender, e))
                    LoadData();
            }
        }

        private void OnModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the first change after a load or save is handled. Changes raised by the model's
            // setters during LoadData are ignored.
            if (!_bModelChanged && !_bLoading)
            {
                _bModelChanged = true;
                // Without a writable connector, the edit is undone by reloading from the read-only
                // connector.
                _bEditable = GetConnector(true) != null;
                if (!_bEditable)
                    LoadData();
            }
        }

        /// <summary>
        /// Load data from the editor's connector.
        /// Other connectors or groups are not taken into account.
        /// </summary>
        private void LoadData()
        {
            if (!_bLoading)
            {
                // Guards against re-entry, since the model's setters raise PropertyChanged while
                // loading.
                _bLoading = true;
                try
                {
                    _model.LoadData(GetConnector(false));
                }
                finally
                {
                    _bLoading = false;
                    // Freshly loaded values count as unmodified.
                    _bModelChanged = false;
                }
            }
        }

        /// <summary>
        /// Saves data to the editor's connector.
        /// Other connectors or groups are not taken into account.
        /// </summary>
        public void SaveData(bool force)
        {
            // Without force, nothing is written unless the model changed since the last load or
            // save.
            if (_bModelChanged || force)
            {
                _bSaving = true;
                try
                {
                    _model.SaveData(GetConnector(true));
                }
                finally
                {
                    _bSaving = false;
                    _bModelChanged = false;
                }
            }
        }

        /// <summary>
        /// Convenience method to retrieve the editor's connector from our editor's frame.
        /// </summary>
        /// <param name="writable">Write access to the connector?</param>
        public IConnector GetConnector(bool writable)
        {
            IConnector descriptor = null;
            if (_editor != null)
            {
                descriptor = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, writable);
            }
            return descriptor;
        }

        /// <summary>
        /// Unregister from our editor and model.
        /// </summary>
        public void Dispose()
        {
            if (_editor != null)
            {
                _editor.ConnectorEditorFrame.ParameterChanged -= OnParameterChanged;
            }
            if (_model != null)
            {
                _model.PropertyChanged -= OnModelChanged;
            }
        }

        public void Reload()
        {
            LoadData();
        }

        public void Save(bool bCommit)
        {
            // Save(false) does nothing.
            if(bCommit)
                SaveData(true);
        }
    }
}
