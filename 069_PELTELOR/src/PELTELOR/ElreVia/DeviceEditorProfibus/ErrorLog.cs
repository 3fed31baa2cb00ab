/*
 * Reports GSD file problems as warnings in the shared message storage under the GSD file category,
 * prefixed with the file name and, when known, the line number.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;


namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
  class ErrorLog
  {
    internal void AddError(GsdFile gsd, GsdException ex)
    {
      
      string st = System.IO.Path.GetFileName(gsd.FileName);
      
      string pre= string.Empty;
      // A negative LineNr means no line is known, so the prefix is "name.gsd: " rather than, say,
      // "name.gsd(12): ".
      if (ex.LineNr > -1)
        pre = string.Format("{0}({1}): ", st, ex.LineNr);
      else
        pre = string.Format("{0}: ", st);
      
      
      GsdFileMessage msg = new GsdFileMessage(pre + ex.Message, Severity.Warning);
      SystemInstances.MessageStorage.AddMessage(GsdFileMessageCategory.Instance, msg);
    }

    internal void Clear()
    {
      SystemInstances.MessageStorage.ClearMessages(GsdFileMessageCategory.Instance);
    }

   
  }
}
