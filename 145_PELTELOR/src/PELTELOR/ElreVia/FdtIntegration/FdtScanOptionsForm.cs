/*
 * A dialog that collects a scan timeout and a choice of full-range, manual-range or GUI-based
 * scanning, with start and end addresses for the manual range. Initialize fills the controls while
 * m_bReload suppresses the change handlers. After that, every text or radio change runs
 * UpdateControlStates, which validates all three boxes, copies valid text into the fields and
 * enables OK only when none has an error. On OK, the addresses are cleared unless manual range is
 * chosen, and the properties expose the resulting values.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public partial class FdtScanOptionsForm : Form
    {
        /// <summary>
        /// These defaults are kept when Initialize receives an empty start or end address.
        /// </summary>
        private string m_stStartAddress = "0";
        private string m_stEndAddress = "10";
        private Int32 m_nScanTimeout = 30;
        /// <summary>
        /// Starts true so change events raised before Initialize finishes do nothing.
        /// </summary>
        private bool m_bReload = true;

        public FdtScanOptionsForm()
        {
            InitializeComponent();
        }

        public void Initialize(Int32 nScanTimeout, string stStartAddress, string stEndAddress)
        {
            // Setting Text and Checked below raises the change handlers, and this flag makes them
            // return early until setup is done.
            m_bReload = true;    // do not update anything yet

            // Set up initial maximum scan time
            m_nScanTimeout = nScanTimeout;
            _tbScanTimeout.Text = m_nScanTimeout.ToString();

            // set up default scan router
            _rbFullRange.Checked = true;

             // default special scan address range
            if (stStartAddress != String.Empty)
                m_stStartAddress = stStartAddress;
            _tbStart.Text = m_stStartAddress;
            _tbStart.Enabled = false;

            if (stEndAddress != String.Empty)
                m_stEndAddress = stEndAddress;
            _tbEnd.Text = m_stEndAddress;
            _tbEnd.Enabled = false;

            // Set up error providers
            err.SetIconAlignment(this._tbScanTimeout, ErrorIconAlignment.MiddleLeft);
            err.SetIconAlignment(this._tbStart, ErrorIconAlignment.MiddleLeft);
            err.SetIconAlignment(this._tbEnd, ErrorIconAlignment.MiddleLeft);
            m_bReload = false;
        }

        public bool UseFullAddressing
        {
            get
            {
                return _rbFullRange.Checked;
            }
        }
        public string StartAddress
        {
            get
            {
                return m_stStartAddress;
            }
        }
        public string EndAddress
        {
            get
            {
                return m_stEndAddress;
            }
        }
        public Int32 TimeOut
        {
            get
            {
                return m_nScanTimeout;
            }
        }


        private void _rbFullRange_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _rbManualRange_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _rbUseGui_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void UpdateControlStates()
        {
            if (!m_bReload)
            {
                _btOk.Enabled = true;

                // Full-range and GUI scans both ignore the address boxes, so the boxes are
                // disabled.
                if (_rbFullRange.Checked || _rbUseGui.Checked)
                {
                    _tbStart.Enabled = false;
                    _tbEnd.Enabled = false;
                }
                else
                {
                    _tbStart.Enabled = true;
                    _tbEnd.Enabled = true;
                }

                try
                {
                    // The start address must parse as Int32. On failure, an error is shown and
                    // m_stStartAddress keeps its last valid value, so typing "12a" after "12"
                    // leaves "12" stored.
                    System.Convert.ToInt32(_tbStart.Text);
                    m_stStartAddress = _tbStart.Text;
                    err.SetError(_tbStart, String.Empty);
                }
                catch 
                {
                    err.SetError(_tbStart, Strings.InvalidEntry);
                }

                try
                {
                    System.Convert.ToInt32(_tbEnd.Text);
                    m_stEndAddress = _tbEnd.Text;
                    err.SetError(_tbEnd, String.Empty);
                }
                catch
                {
                    err.SetError(_tbEnd, Strings.InvalidEntry);
                }

                try
                {
                    // The timeout is parsed as Int16 even though it is stored as Int32, so any
                    // value above 32767 is flagged as invalid.
                    m_nScanTimeout = System.Convert.ToInt16(_tbScanTimeout.Text);
                    err.SetError(_tbScanTimeout, String.Empty);
                }
                catch
                {
                    err.SetError(_tbScanTimeout, Strings.InvalidEntry);
                }

                // OK is enabled only when all three boxes carry an empty error string.
                if (err.GetError(_tbScanTimeout) == String.Empty &&
                    err.GetError(_tbStart) == String.Empty &&
                    err.GetError(_tbEnd) == String.Empty)
                    _btOk.Enabled = true;
                else
                    _btOk.Enabled = false;
            }
        }

        private void _tbStart_TextChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _tbEnd_TextChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _tbScanTimeout_TextChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _btOk_Click(object sender, EventArgs e)
        {
            // For full-range or GUI scans, callers see empty StartAddress and EndAddress. The
            // button's DialogResult of OK then closes the dialog.
            if (_rbFullRange.Checked || _rbUseGui.Checked)
            {
                m_stStartAddress = string.Empty;
                m_stEndAddress = string.Empty;
            }


        }
    }
}
