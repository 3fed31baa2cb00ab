// Part of the stand-in for the platform: text helpers of the editors (the online state line of an editor's description).
using System;

namespace PELTELOR.ElreVia.Utilities
{
    public static class StringHelper
    {
        /// <summary>"Offline" for an empty application, else "Online" with the instance path where one is given.</summary>
        public static string GetOnlineStateString(Guid onlineApplication, string stInstancePath)
        {
            if (onlineApplication == Guid.Empty)
                return "Offline";
            return string.IsNullOrEmpty(stInstancePath) ? "Online" : "Online: " + stInstancePath;
        }
    }
}
