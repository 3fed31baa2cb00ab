/*
 * Modal dialog that collects one new SDO parameter range: access type, name, element count, data
 * type and object-dictionary index. The caller passes the existing ranges and a set of deleted
 * indices to the constructor, assigns SdoRangeList for the name checks, and after ShowDialog
 * returns OK reads the result with GetForm. On Shown the controls get their defaults, and checking
 * the readable button triggers an index suggestion that skips indices already taken in the
 * dictionary or among existing ranges, unless those indices are marked deleted. The name is
 * checked while typing and again on OK, and the index is checked when the index control validates.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation;

using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    public partial class FormAddSDORange : Form
    {
        /// <summary>
        /// Existing ranges keyed by object index and filled in the constructor; CheckIndex uses
        /// them for collision checks, while name checks use _liSdoRange instead.
        /// </summary>
        private Dictionary<uint, SDOParameter>                      _dtSDORanges;
        private CANObjectDictionary                                 _OD;
        /// <summary>
        /// Indices removed earlier in the calling dialog; an index in this set counts as free even
        /// if the dictionary or _dtSDORanges still holds it.
        /// </summary>
        private HashSet<uint>                                       _hDeletedObjects;

        public FormAddSDORange(List<SDOParameter> lSDORanges, CANObjectDictionary OD, HashSet<uint> DeletedObjects)
        {
            this.InitializeComponent();
            _dtSDORanges    = new Dictionary<uint, SDOParameter>();
            _OD             = OD;
            _hDeletedObjects = DeletedObjects;
            foreach (SDOParameter item in lSDORanges)
            {
                // Dictionary.Add throws ArgumentException if two ranges in the passed list share
                // the same uiIndex.
                _dtSDORanges.Add(item.uiIndex, item);
            }
        }

    #region Methoden

        /// <summary>
        /// Bestätigungsbutton geklickt; Dialog OK beenden
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Eventargumente</param>
        private void _btOK_Click(object sender, EventArgs e)
        {
            if (!PELTELOR.ElreVia.DeviceEditorCANbusDevice.IECHelper.CheckIecIdentifier(_tbRangeName.Text)
                || !checkRangeName(_tbRangeName.Text))
            {
                // DialogResult None keeps the modal dialog open so the name can be corrected; the
                // error icon comes from the TextChanged handler.
                DialogResult = DialogResult.None;
                return;
            }
            DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        ///  Überprüfung, ob der Name ein gültiger Bezeichner ist
        /// </summary>
        private void _tbRangeName_TextChanged(object sender, EventArgs e)
        {
            // Syntax is checked first, so a name that is not a valid identifier shows that error
            // even if it also collides with an existing name.
            if (!PELTELOR.ElreVia.DeviceEditorCANbusDevice.IECHelper.CheckIecIdentifier(_tbRangeName.Text))
            {
                errorProvider1.SetError(_tbRangeName, Strings.ErrorNotIdentfier);
            }
            else
            {
                if (checkRangeName(_tbRangeName.Text) == false)
                {
                    errorProvider1.SetError(_tbRangeName, Strings.ErrorNameAlreadyDefined);
                }
                else
                {
                    errorProvider1.SetError(_tbRangeName, null);
                }
            }
        }

        public List<SDOParameter>                                  SdoRangeList
        {
            // There is only a setter: it replaces the list that checkRangeName and
            // CalcMaximumCount read, and until it is assigned they see the empty list created with
            // the field.
            set { this._liSdoRange = value; }
        }

        /// <summary>
        /// Zugriff auf Dialogparameter.
        /// </summary>
        /// <param name="sdoRange"> Rückgabewert: 
        /// Definition des SDO-Parameterbereichs.</param>
        public void GetForm(
                out SDOParameter sdoRange)
        {
            // The numeric controls' decimal values are cast down; the designer limits of 1 to 254
            // for the count and 0x2000 to 0xFFFF for the index keep the casts in range.
            sdoRange = new SDOParameter();
            // Any state other than readable being checked yields Writeable.
            sdoRange.accessType     = _rbReadable.Checked ? SDOAccessType.Readable : SDOAccessType.Writeable;
            sdoRange.nCount         = (int)_numCount.Value;
            sdoRange.stDatatype     = _cbDatatype.Text;
            sdoRange.stRangeName    = _tbRangeName.Text;
            sdoRange.uiIndex        = (uint)_numObjectIndex.Value;
        }
        #endregion

        #region private Methoden

        private void SetRangeNameDefault(string stRangeFormat)
        {
            // Appends 1, 2, 3 and so on to the format string and takes the first name that
            // checkRangeName accepts; for example, if a range named with suffix 1 exists in any
            // letter case, suffix 2 is proposed. If no number is accepted, the text box stays
            // unchanged.
            for (int i = 1; i < Int32.MaxValue; i++)
            {
                string stProposal = stRangeFormat + i.ToString();
                if (this.checkRangeName(stProposal))
                {
                    _tbRangeName.Text = stProposal;
                    return;
                }
            }
        }

        /// <summary>
        /// Liefert einen Vorschlag für den Parameterindex zurück
        /// </summary>
        /// <returns>Vorschlag für den Parameterindex</returns>
        private uint GetObjectIndexSuggestion(SDOAccessType SDOType)
        {
            uint nRangeIndex;
            if (SDOType == SDOAccessType.Readable)
            {
                // Readable ranges start their search at 0x5800 and writeable ones at 0x5000.
                nRangeIndex = 0x5800;
            }
            else
            {
                nRangeIndex = 0x5000;
            }

            // Walks upward until CheckIndex accepts an index; for example, if 0x5800 and 0x5801
            // are taken and not deleted, 0x5802 is returned.
            for (; nRangeIndex <= UInt16.MaxValue; nRangeIndex++)
            {
                string message;
                if (this.CheckIndex(nRangeIndex, out message) == true)
                    break;
            }
            return nRangeIndex;
        }

        /// <summary>
        /// Prüft, ob der Index verwendet werden kann.
        /// </summary>
        private bool CheckIndex(uint uiIndex, out string stMessage)
        {
            // An index counts as taken if an existing range uses it or the object dictionary
            // returns an object for it, unless the index has been deleted in the calling dialog.
            if (this._dtSDORanges.ContainsKey(uiIndex) || _OD.GetObject(uiIndex) != null)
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
        /// Prüft, ob der Bezeichner nicht bereits belegt ist
        /// </summary>
        private bool checkRangeName(string stRangeName)
        {
            foreach(SDOParameter sdoParam in _liSdoRange)
            {
                // The comparison ignores case, so Range1 and RANGE1 count as the same name.
                if (sdoParam.stRangeName.ToLowerInvariant() == stRangeName.ToLowerInvariant())
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Eingriff von außen in die Eigenschaften des Dialoges bei der Anzeige
        /// </summary>
        /// <param name="sender">der Sender; unser Dialog</param>
        /// <param name="e">Eventargumente</param>
        private void FormAddSDORange_Shown(object sender, EventArgs e)
        {
            // With DropDownList style, setting Text below selects only an entry that is already in
            // the list, so the items must be added first.
            _cbDatatype.Items.AddRange(new object[] {"USINT", "UINT", "UDINT",
            "SINT", "INT", "DINT"});
            SetRangeNameDefault(Strings.SdoRangeDefault);
            _numCount.Minimum = 1;
            _numCount.Maximum = 254;
            _numCount.Value = 1;
            _cbDatatype.Text = "USINT";
            // Checking the readable button fires its CheckedChanged handler if it was not already
            // checked, and that handler sets the suggested index.
            _rbReadable.Checked = true;
            CalcMaximumCount();
        }

        /// <summary>
        /// Ermittelt die Anzahl der belegten SDO-Bereiche der gewählten Zugriffsart und gibt den Bestätigungsbutton frei.
        /// </summary>
        private void CalcMaximumCount()
        {

            uint nMaxItemNumber = 1;
            if (_rbReadable.Checked)
            {
                nMaxItemNumber  += SimpleSlaveODCreator.GetNumberSDOInput(_liSdoRange);
            }
            else
            {
                nMaxItemNumber  += SimpleSlaveODCreator.GetNumberSDOOutput(_liSdoRange);
            }
            _btOK.Enabled = true;
        }

        /// <summary>
        /// Hook in the index control Validating method
        /// </summary>
        void _numODIndex_Validating(object sender, CancelEventArgs e)
        {
            string message;
			            
			if (!CheckIndex((uint)_numObjectIndex.Value, out message))
            {
				// Cancelling keeps focus in the index control until a free index is entered; the
				// text is selected so it can be overtyped.
				e.Cancel = true;
				_numObjectIndex.Select(0, _numObjectIndex.Text.Length);
                errorProvider1.SetError(_numObjectIndex, message);
			}
        }
        
		void _numODIndex_Validated(object sender, EventArgs e)
        {
			// Clears the error icon once the index has passed validation.
			errorProvider1.SetError(_numObjectIndex, "");
		}
        #endregion

        /// <summary>
        /// Runs on every change of the checked state, in either direction, and recomputes the
        /// suggestion from the readable base 0x5800.
        /// </summary>
        private void _rbReadable_CheckedChanged(object sender, EventArgs e)
        {
            this.CalcMaximumCount();
            _numObjectIndex.Value = GetObjectIndexSuggestion(SDOAccessType.Readable); 
        }

        /// <summary>
        /// Runs on every change of the checked state, in either direction, and recomputes the
        /// suggestion from the writeable base 0x5000.
        /// </summary>
        private void _rbWriteable_CheckedChanged(object sender, EventArgs e)
        {
            this.CalcMaximumCount();
            _numObjectIndex.Value = GetObjectIndexSuggestion(SDOAccessType.Writeable); 
        }
    }
}
