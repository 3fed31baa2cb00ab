/*
 * Returns the current culture's long time pattern with ":ms" appended, ignoring the node argument;
 * for example, "HH:mm:ss" becomes "HH:mm:ss:ms".
 */
namespace PELTELOR.ElreVia.VisualElem.Trend.InitialValueProvider
{
    using PELTELOR.ElreVia.Core.Components;

    [TypeGuid("{75F08C9B-2E89-447D-A28A-826A9BCA2C05}")]
    internal sealed class TimeFormatPatternInitialValueProvider : IInitialValueProvider
    {
        public object GetInitialValue(IBasicTypeNode basicTypeNode)
        {
            return (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern + ":ms");
        }
    }
}
