/*
 * Entry point: enables assembly shadow copying, then runs RepTool and returns its result as the
 * exit code.
 */
#region [Using directives]
using System;
using System.Windows.Forms;
using Microsoft.Win32;

#endregion

namespace PELTELOR.ElreVia.RepTool
{
    public static class MainClass
    {
        [STAThread]
        static int Main(string[] args)
        {
            AppDomain.CurrentDomain.SetShadowCopyFiles();
            
            return RepTool.RunRepTool();
        }
    }
} // end namespace PELTELOR.ElreVia.RepTool
