using System;
using System.Text;

namespace PELTELOR.ElreVia.Ethercat
{
    public partial class EL6900Project
    {
        /// <summary>
        /// Shows the entries read from (or, after a download, sent to) the EL6900 in the message view:
        /// one line per entry with its index, subindex and data bytes.
        /// </summary>
        private void ShowUploadData(IAsyncResult result)
        {
            foreach (TwinCATSafetyData data in _liUpData)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("16#{0:X4}:16#{1:X2}", data.usIndex, data.bySubIndex);
                if (data.byData != null)
                {
                    sb.Append(" =");
                    foreach (byte by in data.byData)
                        sb.AppendFormat(" {0:X2}", by);
                }
                PELTELOR.ElreVia.Core.SystemInstances.MessageStorage.AddMessage(EtherCATMessageCategory.Instance,
                    new EtherCATMessage(sb.ToString(), PELTELOR.ElreVia.Core.Messages.Severity.Information, Guid.Empty, 0));
            }
        }
    }
}
