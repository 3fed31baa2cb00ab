/*
 * Pairs one style document's model with the control that edits it, and tracks the file path they
 * belong to. Instances come only from LoadFromFile or CreateNew. Each builds both components,
 * fills the model, and only then hands the model to the control. Save and standard-command calls
 * are forwarded to the model or the control. The model's ModifiedChanged event is re-raised so
 * MainForm can refresh its caption.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Core.Components;
using System.IO;

namespace PELTELOR.VisualStylesEditor
{
    class ControlAndModel
    {
        private IStyleContentControl _control;
        private IStyleContentModel _model;
        private string _path;

        public static ControlAndModel LoadFromFile(string path)
        {
            ControlAndModel ret = new ControlAndModel(path);
            ret._model.Load(path);
            ret._control.SetModel(ret._model);
            return ret;
        }

        public static ControlAndModel CreateNew(string path, string optVisuProfile)
        {
            ControlAndModel ret = new ControlAndModel(path);
			ret._model.CreateNew(path, optVisuProfile);
            ret._control.SetModel(ret._model);
            return ret;
        }

        /// <summary>
        /// Both components are created by Guid through the component manager and cast to their
        /// interfaces. Subscribing to ModifiedChanged here puts the relay in place before Load or
        /// CreateNew runs.
        /// </summary>
        private ControlAndModel(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (path == string.Empty)
                throw new ArgumentException("Filepath must not be empty", "stPath");

            _control = (IStyleContentControl)
                ComponentManager.Singleton.CreateInstance(Guids.StyleContentControl);
            _model = (IStyleContentModel)
                ComponentManager.Singleton.CreateInstance(Guids.StyleContentModel);
            _model.ModifiedChanged += OnModifiedChanged;
            _path = path;
        }

        public string Path
        {
            get { return _path; }
        }

        public Control Control
        {
            get { return _control.Control; }
        }

        public bool CanExecuteStandardCommand(Guid gdCommand)
        {
            return _control.CanExecuteStandardCommand(gdCommand);
        }

        public void ExecuteStandardCommand(Guid gdCommand)
        {
            _control.ExecuteStandardCommand(gdCommand);
        }

        public bool Save()
        {
            return SaveAs(_path);
        }

        /// <summary>
        /// _path takes the new value whatever Save returns, so a later Save and the caption use
        /// this path even after a save that returned false.
        /// </summary>
        public bool SaveAs(string stPath)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            if (stPath == string.Empty)
                throw new ArgumentException("Filepath must not be empty", "stPath");

            bool bSaved = _model.Save(stPath);
            _path = stPath;
            return bSaved;
        }

        /// <summary>
        /// Detaches the model from the control but leaves this object's subscription to the model's
        /// ModifiedChanged in place.
        /// </summary>
        public void Close()
        {
            _control.SetModel(null);
        }


		public string Validate()
		{
			return _model.Validate();
		}

        public bool Modified
        {
            get { return _model.Modified; }
        }

        public event EventHandler ModifiedChanged;

        private void OnModifiedChanged(object sender, EventArgs e)
        {
            // Re-raised with this object as the sender, so handlers receive the wrapper rather
            // than the model.
            if (ModifiedChanged != null)
            {
                ModifiedChanged(this, e);
            }
        }
    }
}
