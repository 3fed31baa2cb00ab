/*
 * Couples a parameter data model to a connector editor through two event subscriptions, made in
 * the constructor and removed in Dispose. Parameter changes reported by the editor frame reload
 * the model unless a save is in progress. The first model change after a load or save marks the
 * model as changed, and the loading and saving flags keep the model's own load and save from being
 * taken as outside changes.
 */
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor.Util;
using System;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Util
{
   /// <summary>
   /// Helper Class to prevent the model(IParameterDataModel) and editor(IConnectorEditor) from reloading the 
   /// data if they are onwed by the same thread and the data has only been changed by this thread
   /// </summary>
   public class UpdateHandler : IDisposable
   {
      private IConnectorEditor
         _editor;

      private IParameterDataModel
         _model;

      private bool
         _bModelChanged;

      private bool
         _bEditable;

      private bool
         _bLoading;

      private bool
         _bSaving;

      public IConnectorEditor Editor
      {
         get
         {
            return _editor;
         }
      }

      public UpdateHandler(IConnectorEditor editor, IParameterDataModel model)
      {
         _editor = editor;
         _editor.ConnectorEditorFrame.ParameterChanged += OnParameterChanged;
         _model = model;
         _model.PropertyChanged += OnModelChanged;
      }

      public void OnParameterChanged(object sender, ParameterChangedEventArgs e)
      {
         long nParamID = e.Parameter.Id;
         // _bSaving suppresses reloads triggered by the parameter events that SaveData itself
         // causes.
         if (!_bSaving && _model.CheckReload(sender, e))
         {
            LoadData();
         }
      }

      private void OnModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // Handles only the first change after a load or save; property changes raised while
         // LoadData runs are not counted as edits.
         if (!_bModelChanged && !_bLoading)
         {
            _bModelChanged = true;
            _bEditable = GetConnector(true) != null;
            // Without a writable connector, the edit is discarded by reloading from the read-only
            // connector.
            if (!_bEditable)
               LoadData();
         }
      }

      private void LoadData()
      {
         if (!_bLoading)
         {
            // The flags are reset in finally, so a load that throws does not leave events
            // suppressed.
            _bLoading = true;
            try
            {
               _model.LoadData(this.GetConnector(false));
            }
            finally
            {
               _bLoading = false;
               _bModelChanged = false;
            }
         }
      }

      private void SaveData(bool force)
      {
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

      public IConnector GetConnector(bool writable)
      {
         IConnector device = null;
         if (_editor != null)
         {
            device = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, writable);
         }
         return device;
      }

      public void Dispose()
      {
         if (_editor != null)
            _editor.ConnectorEditorFrame.ParameterChanged -= OnParameterChanged;
         if (_model != null)
            _model.PropertyChanged -= OnModelChanged;
      }

      internal void Reload()
      {
         LoadData();
      }

      /// <summary>
      /// False does nothing; true saves even when no model change was recorded.
      /// </summary>
      internal void Save(bool bCommit)
      {
         if (bCommit)
            SaveData(true);
      }
   }
}
