/*
 * Draws the cells of the IO-Link variable tree table. For each cell that holds a VariableNode,
 * DrawCell takes its text from the default value or, in the value column, from getValueString. It
 * can paint a push-button image under that text, and it shortens the text with an ellipsis until
 * it fits. getValueString sends certain direct-parameter and status variables, chosen by module
 * type, Id and Subindex, to bit-decoding helpers. Everything else goes through
 * ValueEncoder.decodeObject and getCellText, which formats through ValueConverter and the
 * variable's value items. The decoding helpers share getByteFromVar and return an empty string
 * when it yields no byte.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorIOLink.Events;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// Holds no instance fields, so the shared Singleton instance can render cells for any number
    /// of views.
    /// </summary>
    internal class IOLinkViewRenderer : ITreeTableViewRenderer
    {
        public static readonly ITreeTableViewRenderer Singleton = new IOLinkViewRenderer();

        #region ITreeTableViewRenderer Members

        /// <summary>
        /// Returns a fixed width of 100 for every node and column without measuring any text.
        /// </summary>
        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return 100;
        }

        /// <summary>
        /// The editable area is the cell without its grid lines, the same rectangle DrawCell paints
        /// into.
        /// </summary>
        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null) throw new ArgumentNullException("node");
            return node.GetBounds(nColumnIndex, CellBoundsPortion.CellWithoutLines);
        }

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (g == null) throw new ArgumentNullException("g");
            TreeTableView view = node.View;
            // A node must belong to a view, because the fore color, the font and the column
            // alignment are all read from it.
            if (view == null) throw new ArgumentException("The node is not associated with a view.");
            // Only cells holding a VariableNode get drawn; any other cell value leaves the cell
            // blank.
            if (!(node.CellValues[nColumnIndex] is VariableNode))
                return;

            VariableNode varNode = (VariableNode)node.CellValues[nColumnIndex];
            Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.CellWithoutLines);
            bool drawButton = false;
            string text = "";
            // In the DEFAULT column a variable with a Button shows no text; otherwise its default
            // value is formatted the same way as a current value. Columns other than DEFAULT and
            // VALUE keep the empty text.
            if (nColumnIndex == ColumnConfig.DEFAULT)
            {
                if (varNode.variableRef.Button != null)
                    text = "";
                else
                {
                    object defaultValue = varNode.variableInstance.DefaultValue;
                    text = getCellText(defaultValue, varNode);
                }
            }
            if (nColumnIndex == ColumnConfig.VALUE)
                text = getValueString(varNode, out drawButton);

            if (drawButton)
            {
                // A zero-width cell returns before painting, because constructing a Bitmap of zero
                // width throws ArgumentException.
                if (rect.Width == 0) return;
                // A temporary Button sized to the cell is rendered into a bitmap and drawn as the
                // cell background, so the cell looks like a button without hosting a real control;
                // the button and the bitmap are disposed right after drawing.
                using (Button button = new Button())
                {
                    button.Width = rect.Width;
                    button.Height = rect.Height;
                    using (Bitmap objBitmap = new Bitmap(button.Width, button.Height))
                    {
                        button.DrawToBitmap(objBitmap, new Rectangle(0, 0, button.Width, button.Height));
                        g.DrawImage(objBitmap, rect);
                    }
                }
            }
            // GetStringFormat returns a new StringFormat on each call, so adding NoWrap and
            // centering here changes only this cell. Button text is centered whatever the column
            // alignment is.
            StringFormat stringFormat = GetStringFormat(view, nColumnIndex);
            stringFormat.FormatFlags = stringFormat.FormatFlags | StringFormatFlags.NoWrap;
            if (drawButton)
                stringFormat.Alignment = StringAlignment.Center;
            // The text rectangle is inset by 2 pixels at the left and top so the text does not
            // touch the cell edge.
            Rectangle textRectangle = new Rectangle(rect.X + 2, rect.Y + 2, rect.Width - 2, rect.Height - 2);
            using (Brush textBrush = new SolidBrush(node.View.ForeColor))
            using (Font font = new Font(view.Font, FontStyle.Regular))
            {
                int charactersFitted;
                int linesFilled;
                g.MeasureString(text, font, textRectangle.Size, stringFormat, out charactersFitted, out linesFilled);
                // When the text does not fit, it is cut to the measured fit and "..." is appended.
                // For example, a 20-character text with charactersFitted 10 becomes its first 10
                // characters plus "...", 13 characters in all, which is then measured again.
                if (charactersFitted < text.Length)
                {
                    text = text.Substring(0, charactersFitted);
                    text += "...";
                    bool again = true;
                    while (again)
                    {
                        again = false;
                        g.MeasureString(text, font, textRectangle.Size, stringFormat, out charactersFitted, out linesFilled);
                        // Each pass removes the last 4 characters (one content character plus
                        // "...") and re-appends "...", so the text shrinks by one visible
                        // character per pass. The loop stops once the text fits or no more than 4
                        // characters fit.
                        if (charactersFitted < text.Length && charactersFitted > 4)
                        {
                            text = text.Substring(0, text.Length - 4);
                            text += "...";
                            again = true;
                        }
                    }
                }
                g.DrawString(text, font, textBrush, textRectangle, stringFormat);
            }
        }

        /// <summary>
        /// Returns the display text for the VALUE column and reports through drawButton whether the
        /// cell is drawn as a button. The checks run in order: button variables, then uninitialized
        /// variables, then the decoders for the special parameters, then generic decoding.
        /// </summary>
        private string getValueString(VariableNode varNode, out bool drawButton)
        {
            drawButton = false;
            VariableInstance variableInstance = varNode.variableInstance;

            // For a button variable, ButtonValue is parsed with the variable's datatype and
            // matched against the value items; a match shows the item name. drawButton stays true
            // even without a match, and then the normal value text below is drawn on the button.
            if (varNode.variableRef.Button != null)
            {
                object buttonValue = ValueConverter.getObjectFromString(varNode.variableRef.Button.ButtonValue, varNode.variableRef, varNode.variableInstance);
                ValueItem valueItem = varNode.variableInstance.ValueItems.Find(vi => vi.TestValue(buttonValue));
                drawButton = true;
                if (valueItem != null)
                    return valueItem.Name;
            }

            // Uninitialized variables show the localized Unknown text, except complex datatypes,
            // which continue to the decoding below.
            if (!variableInstance.Initialized
                && !(variableInstance.Datatype is ComplexDatatypeT))
            {
                return Strings.Unknown;
            }

            // For CT_IOLINK_DEVICE_101, the listed V_DirectParameters_1 subindices and
            // V_DirectParameters_2 subindex 13 are decoded into readable text. Subindices 2 and 3
            // share the cycle-time decoding, and subindices 6 and 7 share the process-data
            // decoding.
            if (varNode.ioddTools.ModuleType == Constants.CT_IOLINK_DEVICE_101)
            {
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 2)
                    return getStringFromCycleTime(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 3)
                    return getStringFromCycleTime(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 4)
                    return getStringFromFrameCapability_10(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 5)
                    return getStringFromRevisionID(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 6)
                    return getStringFromProcessData(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 7)
                    return getStringFromProcessData(varNode);
                if (variableInstance.Id == "V_DirectParameters_2" && variableInstance.Subindex == 13)
                    return getStringFromOffsetTime(varNode);
            }
            // For CT_IOLINK_DEVICE_11 the mapping is the same, with these differences: subindex 4
            // uses the second frame-capability layout, offset time comes from V_OffsetTime, and
            // every nonzero subindex of V_DetailedDeviceStatus is shown as an event.
            if (varNode.ioddTools.ModuleType == Constants.CT_IOLINK_DEVICE_11)
            {
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 2)
                    return getStringFromCycleTime(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 3)
                    return getStringFromCycleTime(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 4)
                    return getStringFromFrameCapability_11(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 5)
                    return getStringFromRevisionID(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 6)
                    return getStringFromProcessData(varNode);
                if (variableInstance.Id == "V_DirectParameters_1" && variableInstance.Subindex == 7)
                    return getStringFromProcessData(varNode);

                if (variableInstance.Id == "V_OffsetTime")
                    return getStringFromOffsetTime(varNode);
                if (variableInstance.Id == "V_DetailedDeviceStatus" && variableInstance.Subindex != 0)
                    return getStringFromEvent(varNode);
            }

            // Any variable not matched above falls back to generic decoding and formatting.
            object o = ValueEncoder.decodeObject(variableInstance);
            return getCellText(o, varNode);
        }

        /// <summary>
        /// Formats a value through ValueConverter and then applies the first matching value item. A
        /// single-value item replaces the text with its name. A range item appends its name, so the
        /// value 5 inside a range named Normal shows as "5 (Normal)". Items with an empty name are
        /// ignored.
        /// </summary>
        private string getCellText(object value, VariableNode varNode)
        {
            string cellText = ValueConverter.getStringFromObject(value, varNode.variableRef, varNode.ioddTools);

            // variable with value range item ?
            ValueItem valueItem = varNode.variableInstance.ValueItems.Find(v => v.TestValue(value));
            if (valueItem != null && valueItem.Name != "")
            {
                if (valueItem.IsSingleValue)
                    cellText = valueItem.Name;
                else
                    cellText = cellText + " (" + valueItem.Name + ")";
            }

            //multiline string in cell
            cellText = cellText.Replace("\r\n", "  ");
            // "\r\n" is replaced before the lone characters, so a CRLF becomes two spaces rather
            // than four. The text ends up on one line, as the NoWrap drawing needs.
            cellText = cellText.Replace("\r", "  ");
            cellText = cellText.Replace("\n", "  ");
            return cellText;
        }

        /// <summary>
        /// Maps the column's HorizontalAlignment to a StringAlignment; for any other alignment
        /// value, Near is kept as the default. Being virtual, a subclass can change the format used
        /// for every cell.
        /// </summary>
        protected virtual StringFormat GetStringFormat(TreeTableView view, int nColumnIndex)
        {
            StringFormat result = new StringFormat();
            switch (view.Columns[nColumnIndex].TextAlign)
            {
                case HorizontalAlignment.Left:
                    result.Alignment = StringAlignment.Near;
                    break;
                case HorizontalAlignment.Center:
                    result.Alignment = StringAlignment.Center;
                    break;
                case HorizontalAlignment.Right:
                    result.Alignment = StringAlignment.Far;
                    break;
            }
            return result;
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            return string.Empty;
        }
       
        /// <summary>
        /// Succeeds only for UIntegerT variables whose decoded value, unboxed as ulong, is at most
        /// 255. In every other case value is 0 and the result is false, and the callers then return
        /// an empty string.
        /// </summary>
        private bool getByteFromVar(VariableInstance variable, out byte value)
        {
            bool result = false;
            value = 0;
            if (variable.Datatype is UIntegerT)
            {
                ulong dec = (ulong)ValueEncoder.decodeObject(variable);
                if (dec <= byte.MaxValue)
                {
                    result = true;
                    value = (byte)dec;
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes a cycle-time byte into milliseconds. Example: val 70 gives M 1 and T 6, so 6.4 +
        /// 0.4 * 6 = 8.8 ms. The largest byte, 255, gives 134.4 + 6.4 * 63 = 537.6 ms.
        /// </summary>
        private string getStringFromCycleTime(VariableNode varNode)
        {
            string cycleTimeString = "";
            byte val;
            if (getByteFromVar(varNode.variableInstance, out val))
            {
                decimal cycleTime = 0;
                // M is the top two bits (0 to 3) and T the low six bits (0 to 63), so the switch
                // covers every byte.
                int M = val / 64;
                int T = val - M * 64;

                switch (M)
                {
                    case 0:
                        // Each decimal constructor here builds its integer at one decimal place,
                        // so 1 means 0.1 and 1344 means 134.4. The resulting text keeps at least
                        // one decimal, for example "0.0 ms" for val 0.
                        cycleTime = new decimal(1, 0, 0, false, 1) * T;
                        break;
                    case 1:
                        cycleTime = new decimal(64, 0, 0, false, 1) + new decimal(4, 0, 0, false, 1) * T;
                        break;
                    case 2:
                        cycleTime = new decimal(320, 0, 0, false, 1) + new decimal(16, 0, 0, false, 1) * T;
                        break;
                    case 3:
                        cycleTime = new decimal(1344, 0, 0, false, 1) + new decimal(64, 0, 0, false, 1) * T;
                        break;
                }
                cycleTimeString = cycleTime.ToString() + " ms";
            }
            return cycleTimeString;
        }

        /// <summary>
        /// Decodes an offset-time byte the same way, but at two decimal places. Example: val 130
        /// gives M 2 and T 2, so 3.2 + 0.64 * 2 = 4.48 ms.
        /// </summary>
        private string getStringFromOffsetTime(VariableNode varNode)
        {
            string offsetTimeString = "";
            byte val;
            if (getByteFromVar(varNode.variableInstance, out val))
            {
                decimal offsetTime = 0;
                int M = val / 64;
                int T = val - M * 64;

                switch (M)
                {
                    case 0:
                        offsetTime = new decimal(1, 0, 0, false, 2) * T;
                        break;
                    case 1:
                        offsetTime = new decimal(64, 0, 0, false, 2) + new decimal(4, 0, 0, false, 2) * T;
                        break;
                    case 2:
                        // The base 32 at one decimal place equals 3.20, the same as 320 at two
                        // decimal places.
                        offsetTime = new decimal(32, 0, 0, false, 1) + new decimal(64, 0, 0, false, 2) * T;
                        break;
                    case 3:
                        offsetTime = new decimal(4416, 0, 0, false, 2) + new decimal(1024, 0, 0, false, 2) * T;
                        break;
                }
                offsetTimeString = offsetTime.ToString() + " ms";
            }
            return offsetTimeString;
        }

        /// <summary>
        /// The high nibble is the major number and the low nibble the minor number; val 17 (0x11)
        /// becomes "IO-Link V1.1".
        /// </summary>
        private string getStringFromRevisionID(VariableNode varNode)
        {
            string result = "";
            byte val;
            if (getByteFromVar(varNode.variableInstance, out val))
            {
                int major = val / 16;
                int minor = val - major * 16;

                result = "IO-Link V" + major.ToString() + "." + minor.ToString();
            }
            return result;
        }

        /// <summary>
        /// Reads bits 0, 1 and 7. Example: val 3 has bits 0 and 1 set and bit 7 clear, giving
        /// "ISDU, Type 1, PHY2".
        /// </summary>
        private string getStringFromFrameCapability_10(VariableNode varNode)
        {
            string result = "";
            byte val;
            if (getByteFromVar(varNode.variableInstance, out val))
            {
                bool SIO = (val & 1) > 0;
                bool speed = (val & 2) > 0;
                bool ph1 = (val & 128) > 0;

                if (SIO)
                    result += "ISDU";
                else
                    result += "No ISDU";
                if (speed)
                    result += ", Type 1";
                else
                    result += ", Type 0 only";
                if (ph1)
                    result += ", PHY1";
                else
                    result += ", PHY2";
            }
            return result;
        }

        /// <summary>
        /// Bit 0 is the ISDU flag, bits 1 to 3 the operate capability and bits 4 and 5 the
        /// preoperate capability. Example: val 35 (0x23) gives "ISDU support, operate capability =
        /// 1, preoperate capability = 2".
        /// </summary>
        private string getStringFromFrameCapability_11(VariableNode varNode)
        {
            string result = "";
            byte val;
            if (getByteFromVar(varNode.variableInstance, out val))
            {
                bool ISDU = (val & 1) > 0;
                byte OPCap = (byte)((val & 14) / 2);
                byte PREOPCap = (byte)((val & 48) / 16);

                if (ISDU)
                    result += "ISDU support, ";
                else
                    result += "No ISDU support, ";

                result += "operate capability = " + OPCap.ToString();
                result += ", preoperate capability = " + PREOPCap.ToString();
            }
            return result;
        }

        /// <summary>
        /// Bits 0 to 4 give the length, bit 6 the SIO flag and bit 7 byte mode, in which the length
        /// is shown plus one. Example: val 131 (0x83) gives "4 Byte, no SIO mode support", and val
        /// 72 (0x48) gives "8 Bit, SIO mode support".
        /// </summary>
        private string getStringFromProcessData(VariableNode varNode)
        {
            string result = "";
            byte val;
            if (getByteFromVar(varNode.variableInstance, out val))
            {
                byte IOLlength = (byte)(val & 0x1F);
                bool sio = (val & 64) > 0;
                bool ByteMode = (val & 128) > 0;

                if (ByteMode)
                    result += (IOLlength + 1).ToString() + " Byte";
                else
                    result += IOLlength.ToString() + " Bit";

                if (sio)
                    result += ", SIO mode support";
                else
                    result += ", no SIO mode support";
            }
            return result;
        }

        /// <summary>
        /// Decodes only a 3-byte octet string; any other datatype or length yields an empty string.
        /// Byte 0 is the qualifier, and bytes 1 and 2 form a big-endian code, so bytes 0x18 and
        /// 0x00 give event code 6144.
        /// </summary>
        private string getStringFromEvent(VariableNode varNode)
        {
            string result = "";
            if (varNode.variableInstance.Datatype is OctetStringT)
            {
                byte[] value = (byte[])ValueEncoder.decodeObject(varNode.variableInstance);
                if (value.Length == 3)
                {
                    byte eventQualifier = value[0];
                    ushort eventCode = (ushort)((value[1] << 8) + value[2]);
                    EventModes eventMode = (EventModes)(eventQualifier & 0xC0);
                    EventTypes eventType = (EventTypes)(eventQualifier & 0x30);
                    // Mode is the top two bits of the qualifier and type is bits 4 and 5. Either
                    // of them holding its reserved value shows the localized EventNotValid text.
                    if (eventType == EventTypes.reserved || eventMode == EventModes.Reserved)
                        result = Strings.EventNotValid;
                    else
                    {
                        // The enum member names double as resource keys, so each type and mode
                        // needs a matching entry in Strings. The event description comes from
                        // ioddTools in the current language.
                        result += Strings.ResourceManager.GetString(eventType.ToString());
                        result += " (" + Strings.ResourceManager.GetString(eventMode.ToString()) + "): ";

                        result += varNode.ioddTools.getEventTextActualLang(eventCode);
                    }
                }
            }
            return result;
        }


        #endregion
    }
}
