// Part of the stand-in for the platform: a parameter that a scan reports for a device beyond its
// identification, shown as an extra column of the scan dialog.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceScan
{
    public class DeviceScanAdditionalParameters
    {
        public long lParameterID;
        /// <summary>The length of the value in bits.</summary>
        public ushort wLen;
        /// <summary>The type class of the value.</summary>
        public ushort wType;
        public string stValue;
        public string stColumnName;
        public int nIndex;
        public int nColumnIndex;
        public bool bEditable;
        /// <summary>Not shown as a column.</summary>
        public bool bHidden;
        /// <summary>The editor of the column (an ITreeTableViewEditor), null for a text box.</summary>
        public object editor;
        public HorizontalAlignment alignment;
        /// <summary>The scanner factory that checks and saves the value, or null.</summary>
        public IDeviceScannerFactory factory;
    }
}
