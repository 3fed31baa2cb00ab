namespace PELTELOR.ElreVia.IPMCLI
{
    /// <summary>
    /// The type key of the program's texts (Strings.resx), read through a ResourceManager.
    /// </summary>
    internal class Strings
    {
    }
}
