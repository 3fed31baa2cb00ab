using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.IPMCLI
{
    /// <summary>
    /// Shows the component manager's trace output of an installation on the console.
    /// </summary>
    class CMTraceListener : TraceListener
    {
        internal static readonly CMTraceListener SINGLETON = new CMTraceListener();

        public override void Write(string message)
        {
            Console.Write(message);
        }

        public override void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
