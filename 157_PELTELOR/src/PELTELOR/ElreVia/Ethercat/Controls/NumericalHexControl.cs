using System;
using System.Globalization;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Ethercat.Controls
{
	/// <summary>
	/// UpDownControl to input and display numerical values in decimal and hexadecimal format
	/// </summary>
	public class NumericalHexControl : NumericUpDown
	{
		/// <summary>
		/// These fields shadow the base Value, Minimum, Maximum and Increment through "new". Code
		/// that reaches the control through a NumericUpDown reference sees the base values instead.
		/// </summary>
		private decimal _uiValue = 0;
		private decimal _uiMinimum = 0;
		private decimal _uiMaximum = uint.MaxValue;
		private decimal _uiIncrement = 1;

		/// <summary>
		/// Resets the nunerical value
		/// </summary>
		public void ResetValue()
		{
			_uiValue = 0;
		}

		/// <summary>
		/// Indicates, if the value has changed
		/// </summary>
		/// <returns></returns>
		public bool ShouldSerializeValue()
		{
			return _uiValue != 0;
		}

		/// <summary>
		/// Sets and gets the numerical value
		/// </summary>
		public new decimal Value
		{
			get
			{
				// Reparses the current text on every read, so text typed but not yet validated
				// shows up in Value.
				ParseValue();
				return _uiValue;
			}
			set
			{
				// The change check compares the unclamped value, so ValueChanged can fire even
				// when clamping yields the stored value.
				if (_uiValue != value)
				{
					decimal uiNewValue = value;
					if (uiNewValue > _uiMaximum)
						uiNewValue = _uiMaximum;
					if (uiNewValue < _uiMinimum)
						uiNewValue = _uiMinimum;

					_uiValue = uiNewValue;
					UpdateEditText();
					OnValueChanged(EventArgs.Empty);
				}
			}
		}

		private void ParseValue()
		{
			NumberStyles style = NumberStyles.Number;
			// NumberStyles with a null provider use the current culture. Text that does not parse
			// leaves _uiValue unchanged.
			string stValue = base.Text;

			// remove prefix... we can handle all formats anyway...

			if (stValue.Contains("16#"))
			{
				// "16#" is removed wherever it appears and the rest is read as hex, so "16#FF"
				// becomes 255. Negative text never parses, because the target is uint.
				stValue = stValue.Replace("16#", "");
				style = NumberStyles.HexNumber;
			}
			uint uiNewValue;
			if (uint.TryParse(stValue, style, null, out uiNewValue))
			{
				// The casts only run when the bound is within uint range. A uint can only exceed a
				// smaller maximum or fall below a larger minimum.
				if (uiNewValue > _uiMaximum)
					uiNewValue = (uint)_uiMaximum;
				if (uiNewValue < _uiMinimum)
					uiNewValue = (uint)_uiMinimum;
				_uiValue = uiNewValue;
			}
		}



		/// <summary>
		/// Resets the minimum value
		/// </summary>
		public void ResetMinimum()
		{
			_uiMinimum = 0;
		}

		/// <summary>
		/// Indictor for new set minimum value
		/// </summary>
		/// <returns></returns>
		public bool ShouldSerializeMinimum()
		{
			return _uiMinimum != 0;
		}

		/// <summary>
		/// Minimum value
		/// </summary>
		public new decimal Minimum
		{
			get { return _uiMinimum; }
			set
			{
				if (_uiMinimum != value)
				{
					_uiMinimum = value;
					if (_uiValue < _uiMinimum)
					{
						_uiValue = _uiMinimum;
						OnValueChanged(EventArgs.Empty);
					}
					UpdateEditText();
				}
			}
		}


		/// <summary>
		/// Resets maximum value
		/// </summary>
		public void ResetMaximum()
		{
			_uiMaximum = uint.MaxValue;
		}

		/// <summary>
		/// Indicator for a newly set maximum value.
		/// </summary>
		/// <returns></returns>
		public bool ShouldSerializeMaximum()
		{
			return _uiMaximum != uint.MaxValue;
		}

        /// <summary>
		/// Maximum value
		/// </summary>
		public new decimal Maximum
		{
            get { return _uiMaximum; }
			set
			{
				if (_uiMaximum != value)
				{
					_uiMaximum = value;
					if (_uiValue > _uiMaximum)
					{
						_uiValue = _uiMaximum;
						OnValueChanged(EventArgs.Empty);
					}
					UpdateEditText();
				}
			}
		}

		/// <summary>
		/// Resets increment to default
		/// </summary>
		public void ResetIncrement()
		{
			_uiIncrement = 1;
		}

		/// <summary>
		/// Indicates if increment value has changed
		/// </summary>
		/// <returns></returns>
		public bool ShouldSerializeIncrement()
		{
			return _uiIncrement != 1;
		}

		/// <summary>
		/// Sets and gets the increment value
		/// </summary>
		public new decimal Increment
		{
			get { return _uiIncrement; }
			set { _uiIncrement = value; }
		}

		/// <summary>
		/// Informs about the pressing of the down button
		/// </summary>
		public override void DownButton()
		{
			// The typed text is parsed first, so the step starts from what the user entered. The
			// step then goes through the clamping Value setter.
			ValidateEditText();
			Value -= Increment;
			base.DownButton();
		}


		/// <summary>
		/// Informs about the pressing of the up button
		/// </summary>
		public override void UpButton()
		{
			ValidateEditText();
			Value += Increment;
			base.UpButton();
		}


		/// <summary>
		/// Text of the control
		/// </summary>
		public override string Text
		{
			get
			{
				if (Hexadecimal)
				{
					// 255 is shown as "16#FF". The uint cast throws OverflowException if the value
					// is negative or above uint.MaxValue.
					return "16#" + Convert.ToString((long)((uint)_uiValue), 16).ToUpperInvariant();
				}
				return _uiValue.ToString();
			}
			// Assignments are ignored, so the text always comes from the stored value.
			set
			{
			}
		}

		/// <summary>
		/// Updates the editor text
		/// </summary>
		protected override void UpdateEditText()
		{
			if (Hexadecimal)
			{
				base.Text="16#"+Convert.ToString((long)((uint)_uiValue), 16).ToUpperInvariant();
			}
			else
			{
				base.Text=_uiValue.ToString();
			}
			base.UpdateEditText();
		}


		/// <summary>
		/// Informs about the validation of the edted text. The text will be parsed here and moved into
		/// the value
		/// </summary>
		protected override void ValidateEditText()
		{
			ParseValue();
			base.ValidateEditText();
			OnValueChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Informs about the pressing of a key
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
		{
			TextBox txt = source as TextBox;
			// Lets the first '#' through for the "16#" prefix without the base key filter. Any
			// later '#' goes to the base filter.
			if (e.KeyChar == '#' && !txt.Text.Contains("#"))
				return;

			if (e.KeyChar == '\r')
				ValidateEditText();

			// Escape (0x1B) restores the text from the stored value and discards the edit.
			if (e.KeyChar == (char)0x1B)
				UpdateEditText();

			base.OnTextBoxKeyPress(source, e);
		}

		/// <summary>
		/// Leave focus of the control. This will trigger the validation
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			// Leaving and losing focus both validate, so the text is parsed and ValueChanged
			// raised on each of these events.
			ValidateEditText();
		}

		/// <summary>
		/// Lost focus of the control? Trigger the validation
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLostFocus(EventArgs e)
		{
			ValidateEditText();
			base.OnLostFocus(e);
		}
	}
}
