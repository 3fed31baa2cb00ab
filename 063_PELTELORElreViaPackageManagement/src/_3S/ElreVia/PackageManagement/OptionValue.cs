/*
 * A serializable object whose only stored field is Value, together with helpers that wrap raw XML
 * into the Single element form read by the archive reader. BuildObjectXml names the same type id
 * as this class's TypeGuid, so the content is read as an OptionValue whose field receives it,
 * while BuildObjectXmlDesigner marks the content as a plain string instead.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement
{
    [TypeGuid("{2FDDFEC6-4EB4-44c5-A7FF-52DC3553745E}")]
    [StorageVersion("3.4.3.0")]
    internal class OptionValue : GenericObject2
    {
        #region Replacement Storage 2
        [DefaultSerialization("Value")]
        [StorageVersion("3.4.3.0")]
        private object _value;

        public object Value
        {
            get { return _value; }
        }

        #endregion

        #region MethodByXml

        public static string BuildObjectXml(string stInnerXml)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<Single Type=\"{2FDDFEC6-4EB4-44c5-A7FF-52DC3553745E}\" Method=\"IArchivable\">");
            builder.AppendLine(stInnerXml);
            builder.AppendLine("</Single>");
            return builder.ToString();
        }
        public static string BuildObjectXmlDesigner(string stInnerXml)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<Single Type=\"string\">");
            builder.AppendLine(stInnerXml);
            builder.AppendLine("</Single>");
            return builder.ToString();
        }

        #endregion
    }
}
