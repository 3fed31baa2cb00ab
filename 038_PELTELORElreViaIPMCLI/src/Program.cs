namespace PELTELOR.ElreVia.IPMCLI
{
    /// <summary>The program's entry: the work is CommandLineFrontEnd.InnerMain's, whose result is the exit code.</summary>
    class Program
    {
        static int Main(string[] args)
        {
            return CommandLineFrontEnd.InnerMain(args);
        }
    }
}
