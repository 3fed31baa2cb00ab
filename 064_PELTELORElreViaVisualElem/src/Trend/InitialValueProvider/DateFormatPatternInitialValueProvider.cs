/*
 * Returns the current culture's short date pattern as the initial value, ignoring the node
 * argument.
 */
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem.Trend.InitialValueProvider
{
    [TypeGuid("{DEB51002-F65A-44BF-A607-77172AFA1887}")]
    internal sealed class DateFormatPatternInitialValueProvider : IInitialValueProvider
    {
        public object GetInitialValue(IBasicTypeNode basicTypeNode)
        {
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }
    }
}
