using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Base of the Sercos III connector editors: keeps the frame and connector id and the
    /// proprietary parameters (Conditions) that the pages of the derived editors share.
    /// </summary>
    public class Sercos3BaseEditor : IConnectorEditor, IBaseDeviceEditor
    {
        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;
        private Sercos3Conditions _conditions = new Sercos3Conditions();

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _ParentFrame; }
            set
            {
                // A null frame is ignored, as in Sercos3ModulSafetyEditorBase.
                if (value != null)
                    _ParentFrame = value;
            }
        }

        public int ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }

        public Sercos3Conditions Conditions
        {
            get { return _conditions; }
        }

        public virtual bool HideGenericEditor
        {
            get { return false; }
        }

        public virtual IEditorPage[] Pages
        {
            get { return new IEditorPage[0]; }
        }

        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }

        public virtual void Reload()
        {
            _conditions = new Sercos3Conditions();
        }

        public virtual void Save(bool bCommit)
        {
            if (bCommit)
                _conditions.ParameterChange = false;
        }
    }

    /// <summary>The proprietary parameters of the edited connector and whether one was changed.</summary>
    public class Sercos3Conditions
    {
        private List<SercosPropritaryParameterSet> _parameters = new List<SercosPropritaryParameterSet>();

        public List<SercosPropritaryParameterSet> Parameters
        {
            get { return _parameters; }
        }

        public bool ParameterChange { get; set; }
    }

    /// <summary>A proprietary parameter: the IDN it is written to and its value.</summary>
    public class SercosPropritaryParameterSet
    {
        private EIDN _eidn = new EIDN();
        private string _stValue = string.Empty;

        public EIDN EIDN
        {
            get { return _eidn; }
            set { _eidn = value; }
        }

        public string GetValue
        {
            get { return _stValue; }
        }

        public void SetValue(string stValue)
        {
            _stValue = stValue;
        }
    }
}
