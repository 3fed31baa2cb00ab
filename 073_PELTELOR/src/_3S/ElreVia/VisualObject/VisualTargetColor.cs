/*
 * Holds a named colour as a 32-bit value, parsed either from a target setting's default value or
 * from a raw string. Text with a "0x" prefix is read as hexadecimal and any other text as decimal.
 * Both constructors set the top byte to 0xFF after a successful parse. Any parse failure is caught
 * and leaves the value at zero.
 */
using System;
using PELTELOR.ElreVia.VisualObject;

using PELTELOR.ElreVia.Core.TargetSettings;
using System.Globalization;

namespace PELTELOR.ElreVia.VisualObject
{
    public class VisualTargetColor : IVisualTargetColor
    {
        private UInt32 _uiColorValue;
        private string _stColorName = string.Empty;


        #region IVisualTargetColor Member
        /// <summary>
        /// The name is set before parsing, so a failed parse keeps the setting's name with value 0.
        /// </summary>
        public VisualTargetColor(ITargetSetting setting)
        {
            _stColorName = setting.Name;
            try
            {
                if (setting.DefaultValue != null)
                {
                    string stDefault = setting.DefaultValue.ToString();

                    // The prefix test is case-sensitive: "0X10" goes to the decimal parse, which
                    // throws and leaves the value at 0.
                    if (stDefault.StartsWith("0x"))
                    {
                        stDefault = stDefault.Substring(2);
                        // The value is parsed as long and then cast, which keeps only the low 32
                        // bits; "0x00FF8800" becomes 0x00FF8800 and then 0xFFFF8800 after the OR.
                        _uiColorValue = (UInt32)long.Parse(stDefault, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        _uiColorValue = (UInt32)long.Parse(stDefault);
                    }
                    _uiColorValue = _uiColorValue | 0xff000000;
                }
            }
            catch { }
        }

        public VisualTargetColor(string stValue, bool rgbOrder)
        {
            _stColorName = string.Empty;
            try
            {
                if (stValue.StartsWith("0x"))
                {
                    stValue = stValue.Substring(2);
                    _uiColorValue = (UInt32)long.Parse(stValue, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    _uiColorValue = (UInt32)long.Parse(stValue);
                }

                // When rgbOrder is false, the lowest and third bytes are swapped: "0x112233" is
                // masked to 0x112233, split into 0x33, 0x22 and 0x11, rebuilt as 0x332211 and
                // finally becomes 0xFF332211.
                if (!rgbOrder)
                {
                    _uiColorValue &= 0xffffff;
                    byte b1 = (byte)_uiColorValue;
                    byte b2 = (byte)(_uiColorValue >> 8);
                    byte b3 = (byte)(_uiColorValue >> 16);
                    _uiColorValue = (UInt32)b1 << 16 | (UInt32)b2 << 8 | (UInt32)b3;
                }
                _uiColorValue = _uiColorValue | 0xff000000;
            }
            catch { }
        }
	
        public string ColorName
        {
            get
            {
                return _stColorName;
            }
        }

        public UInt32 ColorValue
        {
            get
            {
                return _uiColorValue;
            }
        }
        #endregion
    }
}
