namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.PropertyView;
    
    /// <summary>
    /// This class edits a high-resolution time using a PropertyView.
    /// </summary>
    public class TimeTreeTableViewEditor : IPropertyViewEditor
    {
        #region Fields
        private TimeFormatter   _timeFormatter;
        private bool            _bMicroseconds;
        #endregion

        #region Constructors
        public TimeTreeTableViewEditor(bool bMicroseconds)
        {
            this._timeFormatter = new TimeFormatter(bMicroseconds);
            this._bMicroseconds = bMicroseconds;
        }
        #endregion

        #region IPropertyViewEditor Members
        /// <summary>
        /// The value must be a boxed long; the cast throws otherwise, including on null. The text
        /// is preselected so that typing replaces it.
        /// </summary>
        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            long liValue = (long)nodeDescription.Value;

            TextBox textBox = new TextBox();
            textBox.BorderStyle = BorderStyle.FixedSingle;
            textBox.Bounds = nodeDescription.Bounds;
            textBox.Font = nodeDescription.Font;
            textBox.ForeColor = nodeDescription.ForeColor;
            textBox.ScrollBars = ScrollBars.Both;
            textBox.Text = _timeFormatter.GetTimeString(liValue);
            textBox.SelectAll();

            return textBox;
        }

        /// <summary>
        /// Parses runs of digits, each followed by a unit, e.g. "12h40m10s550ms20us", and sums the
        /// parts in the current resolution.
        /// </summary>
        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            string stText = control.Text;              // text of the textbox
            char[] arrayCharText = stText.ToCharArray();       // read value characters of the text
            int nCharPointer = 0;
            int nNumber = 0;
            string stUnit = string.Empty;
            bool bIsUnit = false;
            List<TimePart> liTimeParts = new List<TimePart>();

            // loop in every character of the textbox ( e.g. 12h40m10s550ms20us )
            for (; nCharPointer < arrayCharText.Length; nCharPointer++)
            {
                if (Char.IsDigit(arrayCharText[nCharPointer])) // if it is a number, number and char should be separated
                {
                    // A digit that follows unit letters closes the previous part.
                    if (bIsUnit) // this number is the beginning of the next time separation
                    {
                        liTimeParts.Add(new TimePart(nNumber, stUnit, _bMicroseconds));
                        nNumber = 0; // reset
                        stUnit = string.Empty;
                    }
                    bIsUnit = false;
                    // Every non-digit, including a space, becomes part of the unit, so "1 h" has
                    // the unit " h" and adds 0.
                    nNumber = 10 * nNumber + int.Parse(string.Empty + arrayCharText[nCharPointer]);
                }
                else						// charcacter was encountered, so unit belongs to time, no reset!!!
                {
                    bIsUnit = true;
                    stUnit += arrayCharText[nCharPointer];
                }
            }

            // after the loop, the last time part cannot be added => that has to be done in next lines
            liTimeParts.Add(new TimePart(nNumber, stUnit, _bMicroseconds)); // now we have it!	

            // Text without a trailing unit, such as "500", ends with an empty unit of factor 0 and
            // adds nothing. Empty text yields 0.
            long lTime = 0;
            foreach (TimePart timePart in liTimeParts)
            {
                lTime += timePart.Time;
            }
            
            return lTime;
        }

        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            return false;
        }
        #endregion
    }
}
