// Part of the stand-in for the platform: the web update of CodeMeter licences (a licence server that
// sends the update of a ticket's licence container). A licence server's stand-in refuses: no update
// is ever made.
using System;

namespace PELTELOR.ElreVia.CodeMeter
{
    public static class CodeMeterWeb
    {
        public static string PerformUpdate(string stTicketId, uint nFirmCode, string stRemoteContext, string stUrl)
        {
            throw new NotSupportedException("The licence server can't be reached: no licence update is made.");
        }
    }
}
