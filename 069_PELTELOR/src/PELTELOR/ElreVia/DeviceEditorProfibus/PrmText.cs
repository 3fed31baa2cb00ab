/*
 * Holds the texts for one parameter reference number as value-to-text pairs kept in insertion
 * order.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class PrmText
    {
        public PrmText(ushort usRefNum)
        {
            _usReferenceNumber = usRefNum;
        }

        public void AddText(long lDataValue, string stText)
        {
            // Appends without a duplicate check, so one data value can carry several texts. Values
            // returns this same live list.
            _htValues.Add(new KeyValuePair<long, string>(lDataValue, stText));
        }
        #region Properties

        public List<KeyValuePair<long, string>> Values
        {
            get { return _htValues; }
        }

        public ushort ReferenceNumber
        {
            get { return _usReferenceNumber; }
        }
        #endregion

        private ushort _usReferenceNumber;
        private List<KeyValuePair<long, string>> _htValues = new List<KeyValuePair<long, string>>();
    }
}
