using System;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    /// <summary>
    /// Keeps its own value, limits and increment, allowing the range 0 to 0xFFFFFFFF. Hex text is
    /// shown with a "16#" prefix. Value, Minimum, Maximum and Increment hide the NumericUpDown
    /// members instead of overriding them, so code holding a NumericUpDown reference sees the base
    /// properties.
    /// </summary>
    public class NumericalHexControl:NumericUpDown
    {
        #region private variables
        decimal _uiValue;
        decimal _uiMaximum = 0xFFFFFFFF;
        decimal _uiMinimum = 0x00000000;
        decimal _uiIncrement = 1;
        #endregion

        #region public methods
        public override string Text
        {
            set
            {
                // Writes are ignored. Any write the base class makes through Text lands here, so
                // the text set by UpdateEditText stays.
                return;
            }
            get
            {
                // The value must lie in UInt32 range, because the cast throws otherwise. For
                // example, 0x3800 shows as "16#3800".
                if (this.Hexadecimal)
                    return "16#" + Convert.ToString((Int64)(UInt32)_uiValue, 16).ToUpperInvariant();
                else
                    return _uiValue.ToString();
            }
        }

        /// <summary>
        /// Designer reset and serialize hooks, found by naming convention. A value of 0 counts as
        /// the default.
        /// </summary>
        public void ResetValue()
        {
            _uiValue = 0;
        }

        public bool ShouldSerializeValue()
        {
            return this._uiValue != 0;
        }
        #endregion

        #region public properties
        public decimal Value
        {
            get
            {
                // Re-parses the edit text first, so typed but uncommitted text is returned.
                this.ParseValue();
                return _uiValue;
            }
            set
            {
                // The new value is clamped to the limits. Text is refreshed and ValueChanged is
                // raised only when the value differs.
                if (_uiValue != value)
                {
                    decimal uiValue = value;

                    if (uiValue > _uiMaximum)
                        uiValue = _uiMaximum;

                    if (uiValue < _uiMinimum)
                        uiValue = _uiMinimum;

                    _uiValue = uiValue;

                    // update text
                    UpdateEditText();
                    OnValueChanged(EventArgs.Empty);
                }
            }
        }
        #endregion


        #region private methods
        private void ParseValue()
        {
            NumberStyles numberStyle = NumberStyles.Number;

            string stText = base.Text;
            // "16#" anywhere in the text switches to hex parsing. Without it the text is parsed as
            // decimal even when Hexadecimal is set, so "3A00" fails.
            if (stText.Contains("16#"))
            {
                stText = stText.Replace("16#", "");
                numberStyle = NumberStyles.HexNumber;
            }

            UInt32 uiValue;          // neuer parsed value

            // try parsing the value from the text
            if (UInt32.TryParse(stText, numberStyle, null, out uiValue))
            {
                if (uiValue > _uiMaximum)
                    uiValue = (UInt32)_uiMaximum;

                if (uiValue < _uiMinimum)
                    uiValue = (UInt32)_uiMinimum;

                _uiValue = uiValue;
            }
        }
        #endregion

        #region Minimum
        public void ResetMinimum()
        {
            _uiMinimum = decimal.Zero;
        }

        public bool ShouldSerializeMinimum()
        {
            return this._uiMinimum != decimal.Zero;
        }
        //
        // Zusammenfassung:
        //     Gets or sets the minimum allowed value for the control.
        //
        // Rückgabewerte:
        //     A System.Decimal value representing the minimum allowed value for the control.
        [Category("Behavior")]
        public decimal Minimum
        {
            get
            {
                return this._uiMinimum;
            }
            set
            {
                if (_uiMinimum != value)
                {
                    _uiMinimum = value;

                    // do value range check
                    if (this._uiValue < this._uiMinimum)
                    {
                        this._uiValue = this._uiMinimum;
                        this.OnValueChanged(EventArgs.Empty);
                    }

                    // update edit text
                    this.UpdateEditText();
                }
            }
        }
        #endregion

        #region Maximum
        public void ResetMaximum()
        {
            _uiMaximum = UInt32.MaxValue;
        }

        public bool ShouldSerializeMaximum()
        {
            return this._uiMaximum != UInt32.MaxValue;
        }

        //
        // Zusammenfassung:
        //     Gets or sets the maximum allowed value for the control.
        //
        // Rückgabewerte:
        //     A System.Decimal value representing the maximum allowed value for the control.
        [Category("Behavior")]
        public decimal Maximum
        {
            get
            {
                return this._uiMaximum;
            }
            set
            {
                if (_uiMaximum != value)
                {
                    _uiMaximum = value;

                    // do value range check
                    if (this._uiValue > this._uiMaximum)
                    {
                        this._uiValue = this._uiMaximum;
                        this.OnValueChanged(EventArgs.Empty);
                    }

                    // update edit text
                    this.UpdateEditText();
                }
            }
        }
        #endregion

        #region Increment
        public void ResetIncrement()
        {
            _uiIncrement = 1;
        }

        public bool ShouldSerializeIncrement()
        {
            return this._uiIncrement != 1;
        }

        //
        // Zusammenfassung:
        //     Gets or sets the value to increment or decrement the Value property
        //     when the up/down buttons are clicked.
        //
        // Rückgabewerte:
        //     A System.Decimal value representing the amount to increment or decrement. The
        //     default is 1.
        [Category("Behavior")]
        public decimal Increment
        {
            get
            {
                return this._uiIncrement;
            }
            set
            {
                // Increment is stored as given, with no check on range or sign.
                _uiIncrement = value;
            }
        }
        #endregion

        #region UpDown buttons
        //
        // Zusammenfassung:
        //     Handles Click events from the down button and decrements the value of the control
        //     by the current Increment.
        public override void DownButton()
        {
            // validate edit
            this.ValidateEditText();

            // decrement value
            this.Value -= Increment;

            // update textbox
            base.DownButton();
        }

        //
        // Zusammenfassung:
        //     Handles Click events from the up button and increments the value of the control
        //     by the current Increment.
        public override void UpButton()
        {
            // validate edit
            this.ValidateEditText();

            // increment value
            this.Value += Increment;

            // update textbox
            base.UpButton();
        }
        #endregion

        #region edit stuff handling
        //
        // Zusammenfassung:
        //     Displays the current value of the control in the appropriate format.
        protected override void UpdateEditText()
        {
            // Uses the same format as the Text getter, so the text can be parsed back by
            // ParseValue.
            if (this.Hexadecimal)
                base.Text = "16#" + Convert.ToString((Int64)(UInt32)_uiValue, 16).ToUpperInvariant();
            else
                base.Text = _uiValue.ToString();

            base.UpdateEditText();
        }

        //
        // Zusammenfassung:
        //     Ensures that the current field does not exceed minimum or maximum values
        protected override void ValidateEditText()
        {
            // Parses first, so base validation and ValueChanged see the typed value.
            this.ParseValue();

            base.ValidateEditText();

            // since the text is validated, fire the control
            OnValueChanged(EventArgs.Empty);
        }
        #endregion

        #region UI Event Handler
        //
        // Zusammenfassung:
        //     Called when a key is pressed in the text box.
        //
        // Parameter:
        //   source:
        //     Event source.
        //
        //   e:
        //     Event arguments.
        protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
        {
            TextBox textBox = source as TextBox;

            // accept '#'; x - symbol is only accepted once
            if (e.KeyChar == '#' && !textBox.Text.Contains("#"))
                return;

            // Enter commits the typed text.
            if (e.KeyChar == '\r')
            {
                ValidateEditText();
            }
            // Escape restores the text from the stored value and discards the edit.
            if (e.KeyChar == (char)Keys.Escape)
                UpdateEditText();

            // base handles ^ and the cancel stuff
            base.OnTextBoxKeyPress(source, e);
        }

        //
        // Zusammenfassung:
        //     Raises the Leave event.
        //
        // Parameter:
        //   e:
        //     A System.EventArgs that contains the event data.
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Both Leave and LostFocus validate, so ValueChanged can fire twice when focus moves.
            ValidateEditText();
        }

        //
        // Zusammenfassung:
        //     Handles lost focus event.
        //
        // Parameter:
        //   e:
        //     Event arguments.
        protected override void OnLostFocus(EventArgs e)
        {
            ValidateEditText();
            base.OnLostFocus(e);
        }
        #endregion 

        #region old FormDesigner stuff
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            //
            // NumericHexControl
            //
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
