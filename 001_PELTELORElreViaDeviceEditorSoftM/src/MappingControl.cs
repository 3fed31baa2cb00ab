/*
 * Shows the device's input and output mapping tables in two grids and keeps them in step with the
 * host parameters through an ISoftMotionService. Initialize must run first: it stores the service,
 * builds both tables and records the row counts, and the later calls pass those counts back in.
 * ReadParams copies parameters into the grids. Grid edits and the auto-map checkbox write back the
 * other way. m_bUpdatingData blocks re-entry, so setting m_cbAutoMap.Checked inside ReadParams
 * does not run AutoMapChanged and write the value straight back.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    internal partial class MappingControl : UserControl
    {
        #region Fields
        ISoftMotionService m_sms;
        /// <summary>
        /// Set for the length of any read or write pass. Each handler returns at once while it is
        /// true.
        /// </summary>
        bool m_bUpdatingData;
        /// <summary>
        /// Row counts returned by SetMappingTable. UpdateMappingTable may change them through ref,
        /// and every later read or write of the grids uses them.
        /// </summary>
        int m_iNumberInputs;
        int m_iNumberOutputs;

        #endregion

        public MappingControl()
        {
            InitializeComponent();

            m_iNumberInputs = 0;
            m_iNumberOutputs = 0;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Takes the fixed chrome (28+6+3+32 = 69 px) from the height and splits the rest
            // between the two grids. For Height 200 this gives 131, so inputs get 131/2 = 65 and
            // outputs get (131+1)/2 = 66.
            int availableHeight = Height - 28 - 6 - 3 - 32;    //Buttons height and space + label + space above + space under + space under grid
            // Below 4 px of free space the layout is left as it was rather than given negative
            // heights.
            if (availableHeight >= 0 + 4)   //Minimum Height to be set: 2 DataGridViews with height 0 and 2 pixels free for each
            {
                m_dgvInputs.Height = availableHeight / 2;      //round down
                lOutputs.Top = m_dgvInputs.Bottom + 6;
                m_dgvOutputs.Top = lOutputs.Bottom + 3;
                m_dgvOutputs.Height = (availableHeight + 1) / 2;   //round up
            }
        }

        #region PublicMethodes

        public void Initialize(ISoftMotionService sms)
        {
            Debug.Assert(sms != null);
            m_sms = sms;
            // The tables are created before the config is read into them, because the read needs
            // the counts that are returned here.
            m_iNumberInputs = m_sms.SetMappingTable("Inputs", DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS, m_dgvInputs);
            m_iNumberOutputs = m_sms.SetMappingTable("Outputs", DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS, m_dgvOutputs);
            m_sms.ReadMappingParamsFromConfig(m_iNumberInputs, DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS, m_dgvInputs);
            m_sms.ReadMappingParamsFromConfig(m_iNumberOutputs, DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS, m_dgvOutputs);
        }

        public bool HasMappings()
        {
            // True only when at least one row exists and all three host parameters are present. It
            // is false before Initialize, because ParamsPresent then returns false.
            return ((m_iNumberInputs + m_iNumberOutputs) > 0 && ParamsPresent());
        }

        public void ReadParams()
        {
            if (!m_bUpdatingData && (m_sms != null))
            {
                m_bUpdatingData = true;

                // Without the parameters, the checkbox and grids are left untouched.
                if (ParamsPresent())
                {
                    m_cbAutoMap.Enabled = true;

                    IConnector readConn = m_sms.Connector;
                    // The comparison ignores case, so "true" and "True" also check the box. Any
                    // other value clears it.
                    m_cbAutoMap.Checked = readConn.HostParameterSet.GetParameter((long)DeviceParameter.AUTOMATICMAPPING).Value.ToUpper().Equals("TRUE");

                    m_sms.ReadMappingParamsFromConfig(m_iNumberInputs, DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS, m_dgvInputs);
                    m_sms.ReadMappingParamsFromConfig(m_iNumberOutputs, DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS, m_dgvOutputs);

                    // Runs after the config read so that the grid contents and counts reflect the
                    // current parameters.
                    m_sms.UpdateMappingTable(m_dgvInputs, m_dgvOutputs, ref m_iNumberInputs, ref m_iNumberOutputs);
                }

                m_bUpdatingData = false;
            }
        }

        #endregion

        #region ParameterMethods
        private bool ParamsPresent()
        {
            if (m_sms != null)
            {
                IConnector conn = m_sms.Connector;
                // All three parameters must exist. The read and write paths use each of them.
                return (
                    conn.HostParameterSet.Contains((long)DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS) &&
                    conn.HostParameterSet.Contains((long)DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS) &&
                    conn.HostParameterSet.Contains((long)DeviceParameter.AUTOMATICMAPPING)
                    );
            }
            return false;
        }
        #endregion

        #region Viewevents
        
        private void AutoMapChanged(object sender, EventArgs e)
        {
            if (!m_bUpdatingData && (m_sms != null))
            {
                m_bUpdatingData = true;
                // A writable connector is requested before m_sms.Connector is fetched, so the
                // parameter write below goes to that connector.
                m_sms.RequestWritableConnector();

                IConnector wConn = m_sms.Connector;
                wConn.HostParameterSet.GetParameter((long)DeviceParameter.AUTOMATICMAPPING).Value = m_cbAutoMap.Checked ? "TRUE" : "FALSE";

                // Auto mapping runs only when the box is checked. Unchecking only stores "FALSE"
                // and keeps the current mapping.
                if (m_cbAutoMap.Checked) 
                    m_sms.DoAutoMapping();

                m_sms.UpdateMappingTable(m_dgvInputs, m_dgvOutputs, ref m_iNumberInputs, ref m_iNumberOutputs);

                m_bUpdatingData = false;
            }
        }

        /// <summary>
        /// Handles CellEndEdit from both grids. Both tables are written back in every case, not
        /// only the one that was edited.
        /// </summary>
        private void MappingChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!m_bUpdatingData && (m_sms != null))
            {
                m_bUpdatingData = true;

                LanguageModelMgr.GetConverterFromIEC();
                m_sms.RequestWritableConnector();
                try
                {
                    m_sms.ReadParamsFromMappingTable(m_iNumberInputs, DeviceParameter.NUMBEROFINPUTSTANDARDMAPPINGS, m_dgvInputs);
                    m_sms.ReadParamsFromMappingTable(m_iNumberOutputs, DeviceParameter.NUMBEROFOUTPUTSTANDARDMAPPINGS, m_dgvOutputs);
                }
                catch (Exception ex)
                {                
                    Engine.MessageService.Error(ex.Message);
                }
                m_bUpdatingData = false;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        
    }
}
