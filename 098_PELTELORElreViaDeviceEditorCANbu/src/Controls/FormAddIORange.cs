/*
 * Dialog that collects one new I/O range: its direction, name, element count, data type, object
 * index and whether it starts a new PDO. The caller passes existing ranges, the object dictionary
 * and deleted indices to the constructor, sets IoRangeList for the name and size checks, and reads
 * the result through GetForm after an OK result. Each change to direction, count, data type or the
 * new-PDO box reruns CalcMaximumCount. It caps the count so the PDO bytes stay within the limit,
 * and it locks the inputs when nothing fits. Name and index problems are shown through
 * errorProvider1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    public partial class FormAddIORange : Form
    {
        #region private variables
        /// <summary>
        /// Used for name uniqueness and the byte totals. It stays empty until IoRangeList is set,
        /// so before that every name passes and the existing byte total is zero.
        /// </summary>
        List<IORange> _liIoRange = new List<IORange>();
        /// <summary>
        /// Filled once in the constructor and used only for index collision checks.
        /// </summary>
        Dictionary<uint, IORange> _dtIoRanges;
        /// <summary>
        /// Indices listed here count as free even if they still appear in the ranges or in the
        /// dictionary.
        /// </summary>
        HashSet<uint> _hDeletedObjects;
        CANObjectDictionary _OD;
        #endregion

        #region constructor
        /// <summary>
        /// Dictionary.Add throws ArgumentException if two of the given ranges share the same
        /// uiIndex.
        /// </summary>
        public FormAddIORange(List<IORange> lIoRanges, CANObjectDictionary OD, HashSet<uint> DeletedObjects)
        {
            InitializeComponent();

            _dtIoRanges = new Dictionary<uint, IORange>();
            _OD = OD;

            foreach (IORange range in lIoRanges)
            {
                _dtIoRanges.Add(range.uiIndex, range);
            }

            _hDeletedObjects = DeletedObjects;
        }
        #endregion

        #region private methodes
        /// <summary>
        /// While the name field carries an error the dialog stays open. Otherwise it closes with OK
        /// so the caller can read the values through GetForm.
        /// </summary>
        private void _btOK_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.errorProvider1.GetError(this._tbRangeName)))
            {
                errorProvider1.SetError(this._tbRangeName,this.errorProvider1.GetError(this._tbRangeName));
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// The identifier check runs first, so a name that is both invalid and a duplicate reports
        /// only the identifier error. Passing null as the message clears the mark.
        /// </summary>
        private void _tbRangeName_TextChanged(object sender, EventArgs e)
        {
            string stErrorText = Strings.ErrorNameAlreadyDefined;
            if (!IECHelper.CheckIecIdentifier(_tbRangeName.Text))
            {
                errorProvider1.SetError(this._tbRangeName, Strings.ErrorNotIdentfier);
                return;
            }
            else if (!checkRangeName(_tbRangeName.Text))
            {
                errorProvider1.SetError(this._tbRangeName, stErrorText);
                return;
            }
            errorProvider1.SetError(this._tbRangeName, null);
        }
        #endregion

        #region public methodes
        public List<IORange> IoRangeList
        {
            set
            {
                this._liIoRange = value;
            }
        }

        /// <summary>
        /// Builds a fresh IORange from the current control values. CalcMaximumCount also calls this
        /// to make a trial range, then overrides its count and new-PDO flag.
        /// </summary>
        public void GetForm(out IORange ioRange)
        {
            ioRange = new IORange();
            ioRange.bForceNewPdo = this._ckbForceNewPDO.Checked;
            ioRange.IOType = this._rbInput.Checked ? IORangeEnum.Input : IORangeEnum.Output;
            ioRange.nCount = (Int32)this._numCount.Value;
            ioRange.stDatatype = this._cbDatatype.Text;
            ioRange.stRangeName = this._tbRangeName.Text;
            ioRange.uiIndex = (uint)this._numObjectIndex.Value;
        }
        #endregion

        /// <summary>
        /// The defaults are set before the input button is checked. Checking it fires
        /// _rbInput_CheckedChanged, which suggests a name and index and recalculates the maximum
        /// count from these values.
        /// </summary>
        private void FormAddIORange_Shown(object sender, EventArgs e)
        {
            this._cbDatatype.Items.AddRange(new object[] {"USINT",
		                                            "UINT",
		                                            "UDINT",
													"ULINT",
		                                            "SINT",
		                                            "INT",
		                                            "DINT",
													"LINT",
		                                            "REAL",
													"LREAL"});

            this.SetRangeNameDefault(Strings.IoRangeInputsDefault);

            this._numCount.Minimum = 1;
            this._numCount.Maximum = 254;
            this._numCount.Value = 1;
            this._ckbForceNewPDO.Checked = true;
            this._cbDatatype.Text = "USINT";
            this._rbInput.Checked = true;
            this.CalcMaximumCount();
        }

        /// <summary>
        /// Runs on both check and uncheck, but only a newly checked button replaces the name with
        /// the next free default. The new-PDO box is re-enabled and rechecked here, and
        /// CalcMaximumCount may disable it again.
        /// </summary>
        private void _rbOutput_CheckedChanged(object sender, EventArgs e)
        {
            if(_rbOutput.Checked)
            {
                this.SetRangeNameDefault(Strings.IoRangeOutputsDefault);
            }
            this._ckbForceNewPDO.Enabled = true;
            this._ckbForceNewPDO.Checked = true;
            this.CalcMaximumCount();

            // If no index is free, the suggestion of 0x10000 is clamped by
            // NumericalHexControl.Value to the control's maximum of 0xFFFF.
            this._numObjectIndex.Value = GetObjectIndexSuggestion(IORangeEnum.Output);
        }

        private void _rbInput_CheckedChanged(object sender, EventArgs e)
        {
            if (_rbInput.Checked)
            {
                this.SetRangeNameDefault(Strings.IoRangeInputsDefault);
            }
            this._ckbForceNewPDO.Enabled = true;
            this._ckbForceNewPDO.Checked = true;
            this.CalcMaximumCount();

            this._numObjectIndex.Value = GetObjectIndexSuggestion(IORangeEnum.Input);
        }

        /// <summary>
        /// Scans upward from 0x3800 for inputs or 0x3000 for outputs and returns the first index
        /// that CheckIndex accepts. For example, outputs with 0x3000 and 0x3001 taken get 0x3002.
        /// If every index is taken, the loop ends and returns 0x10000.
        /// </summary>
        uint GetObjectIndexSuggestion(IORangeEnum IoType)
        {
            uint uiIndex = IoType == IORangeEnum.Input ? 0x3800u : 0x3000u;
            for (; uiIndex <= 0xFFFF; uiIndex++)
            {
                string stMessage;
                if (this.CheckIndex(uiIndex, out stMessage))
                    break;
            }
            return uiIndex;
        }

        /// <summary>
        /// An index is taken when an existing range or a dictionary object uses it, unless it is in
        /// the deleted set. On success stMessage is empty.
        /// </summary>
        bool CheckIndex(uint uiIndex, out string stMessage)
        {
            if (_dtIoRanges.ContainsKey(uiIndex) || _OD.GetObject(uiIndex) != null)
            {
                if (this._hDeletedObjects.Contains(uiIndex) == false)
                {
                    stMessage = Strings.IndexAlreadyInUse;
                    return false;
                }
            }
            stMessage = String.Empty;
            return true;
        }

        /// <summary>
        /// Appends 1, 2, and so on to the prefix and uses the first unused name. With prefix P and
        /// existing ranges P1 and p2, the field becomes P3, because checkRangeName ignores case.
        /// </summary>
        private void SetRangeNameDefault(string stRangeFormat)
        {
            for (int nRangeNumber = 1; nRangeNumber < Int32.MaxValue; nRangeNumber++ )
            {
                string stRangeName = stRangeFormat + nRangeNumber.ToString();
                if (this.checkRangeName(stRangeName))
                {
                    this._tbRangeName.Text = stRangeName;
                    return;
                }
            }
        }

        /// <summary>
        /// Names are compared after invariant lowercasing, so names differing only in case count as
        /// the same.
        /// </summary>
        private bool checkRangeName(string stRangeName)
        {
            foreach (IORange ioRange in this._liIoRange)
            {
                if (ioRange.stRangeName.ToLowerInvariant() == stRangeName.ToLowerInvariant())
                    return false;
            }
            return true;
        }

        private void _numCount_ValueChanged(object sender, EventArgs e)
        {
            this.CalcMaximumCount();
        }

        private void _cbDatatype_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.CalcMaximumCount();
        }

        /// <summary>
        /// The user's new-PDO choice is tried first. The fallbacks below decide whether the box and
        /// the other inputs stay usable.
        /// </summary>
        private void CalcMaximumCount()
        {
            int nMaximumCount = CalcMaximumCount(this._ckbForceNewPDO.Checked);
            // Nothing fits with the current box state. When the box is checked, an unforced layout
            // is tried. If that fits, the box is unchecked and locked, and unchecking raises
            // _ckbForceNewPDO_CheckedChanged, which re-enters this method with the box unchecked.
            if (nMaximumCount == 0)
            {
                if (this._ckbForceNewPDO.Checked)
                {
                    nMaximumCount = CalcMaximumCount(false);
                    if (nMaximumCount > 0)
                    {
                        this._ckbForceNewPDO.Checked = false;
                        this._ckbForceNewPDO.Enabled = false;
                        this.OKButton(true);
                    }
                    else
                        this.OKButton(false);
                }
                else
                    this.OKButton(false);
            }
            else
            {
                // The count fits. If the box is unchecked and a forced layout would not fit, the
                // box is disabled so the user cannot switch to a layout without room.
                if (!this._ckbForceNewPDO.Checked)
                {
                    int nMaximumCount2 = CalcMaximumCount(true);
                    if (nMaximumCount2 == 0)
                    {
                        this._ckbForceNewPDO.Enabled = false;
                    }
                }

                this.OKButton(true);
                // If the new Maximum is below the current value, NumericUpDown lowers the value.
                // That raises ValueChanged and triggers another recalculation.
                this._numCount.Maximum = nMaximumCount;
            }
        }

        /// <summary>
        /// The radio buttons stay enabled so that switching direction can unlock the dialog again.
        /// Enabling leaves the new-PDO box as it is, because the radio handlers and
        /// CalcMaximumCount manage it.
        /// </summary>
        private void OKButton(bool bEnable)
        {
            this._btOK.Enabled = bEnable;
            this._tbRangeName.Enabled = bEnable;
            this._numObjectIndex.Enabled = bEnable;
            this._numCount.Enabled = bEnable;
            this._cbDatatype.Enabled = bEnable;

            if (!bEnable)
                _ckbForceNewPDO.Enabled = false;
        }

        /// <summary>
        /// Counts the EDS-owned PDOs of the chosen direction (Tx for inputs, Rx for outputs) and
        /// takes the byte total SimpleSlaveODCreator reports for the existing ranges. That total is
        /// rounded up to a multiple of 8 when forcing a new PDO, and 8 is added per counted PDO.
        /// Counts from 1 to 254 are then tried for the trial range until the total plus its size
        /// exceeds 8 * MAXPDOCOUNT.
        /// </summary>
        private int CalcMaximumCount(bool bForceNewPdo)
        {
            uint uiNumberOutputPdo = 0;
            uint uiNumberInputPdo = 0;

            PDOInfo pdoInfo = new PDOInfo(this._OD);
            foreach (PDOObject pdoObject in pdoInfo.lTxPDOList.Values)
            {
                if (pdoObject.eOwner == ObjectOwner.EDS)
                {
                    uiNumberInputPdo++;
                }
            }

            foreach (PDOObject pdoObject in pdoInfo.lRxPDOList.Values)
            {
                if (pdoObject.eOwner == ObjectOwner.EDS)
                {
                    uiNumberOutputPdo++;
                }
            }

            uint uiBitSumUsedByIOranges = 0;
            if (this._rbInput.Checked)
                uiBitSumUsedByIOranges = SimpleSlaveODCreator.GetNumberBytesTxPdos(this._liIoRange);
            else
                uiBitSumUsedByIOranges = SimpleSlaveODCreator.GetNumberBytesRxPdos(this._liIoRange);

            // For example, a total of 13 becomes 16 while 16 stays 16, so a forced range starts on
            // a fresh 8-byte boundary.
            if (bForceNewPdo && ((uiBitSumUsedByIOranges % 8) != 0))
                uiBitSumUsedByIOranges = ((uiBitSumUsedByIOranges + 7) / 8) * 8;

            IORange ioRange;
            this.GetForm(out ioRange);
            ioRange.bForceNewPdo = bForceNewPdo;

            // Each EDS-owned PDO counted above reserves 8 more.
            if (this._rbInput.Checked)
                uiBitSumUsedByIOranges += (uiNumberInputPdo * 8);
            else
                uiBitSumUsedByIOranges += (uiNumberOutputPdo * 8);

            int nRangeCount;
            for (nRangeCount = 1; nRangeCount <= 254; nRangeCount++)
            {
                ioRange.nCount = nRangeCount;
                uint uiNumberBytes = SimpleSlaveODCreator.CalcNumberIoRange(ioRange);
                if (uiBitSumUsedByIOranges + uiNumberBytes > (8 * CANConstants.MAXPDOCOUNT))
                    break;
            }

            // If count 5 is the first to overflow, the loop stops at 5 and returns 4. If no count
            // overflows, the loop exits at 255 and returns 254. If even a count of 1 overflows,
            // the result is 0.
            if (nRangeCount > 1)
                return nRangeCount - 1;
            else
                return 0;
        }

        private void _ckbForceNewPDO_CheckedChanged(object sender, EventArgs e)
        {
            this.CalcMaximumCount();
        }

        /// <summary>
        /// Cancelling keeps focus in the field and selects its text for retyping. The error mark
        /// stays until the Validated handler clears it.
        /// </summary>
        private void _numObjectIndex_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string strMessage;
            if (!CheckIndex((uint)_numObjectIndex.Value, out strMessage))
            {
                e.Cancel = true;
                _numObjectIndex.Select(0, _numObjectIndex.Text.Length);
                errorProvider1.SetError(_numObjectIndex, strMessage);
            }
        }

        private void _numObjectIndex_Validated(object sender, EventArgs e)
        {
            errorProvider1.SetError(_numObjectIndex, "");
        }
    }
}
