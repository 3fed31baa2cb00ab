// Part of the stand-in for the platform: the standard commands of a DTM that the FDT integration service runs (IFdtIntegration2).
namespace PELTELOR.ElreVia.FdtIntegration
{
    public enum StandardDtmCommands
    {
        /// <summary>Gives the DTM's configuration as XML.</summary>
        GetXmlDescription,
        /// <summary>Takes the configuration as XML (the parameter).</summary>
        SetXmlDescription
    }
}
