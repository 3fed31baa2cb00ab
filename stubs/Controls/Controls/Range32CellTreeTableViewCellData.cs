// Part of the stand-in for the platform: the value of a generic tree table cell that holds a number
// within a range (its text, bounds, sign and the converter that reads the text).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public class Range32CellTreeTableViewCellData : GenericCellTreeTableViewCellData
    {
        public delegate long Range32ValueConverter(string stValue, bool bSigned);

        public Range32CellTreeTableViewCellData(string stValue, long lMin, long lMax, bool bSigned, Range32ValueConverter converter)
        {
            Value = stValue;
            Min = lMin;
            Max = lMax;
            Signed = bSigned;
            Converter = converter;
        }

        public string Value { get; private set; }

        public long Min { get; private set; }

        public long Max { get; private set; }

        public bool Signed { get; private set; }

        public Range32ValueConverter Converter { get; private set; }

        public override GenericCellDataType Type
        {
            get { return GenericCellDataType.Range; }
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
