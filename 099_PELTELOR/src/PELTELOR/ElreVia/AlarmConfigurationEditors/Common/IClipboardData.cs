/*
 * Clipboard content that is also archivable and names its clipboard format string.
 */
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    internal interface IClipboardData : IArchivable
    {
        string Format { get; }
    }
}
