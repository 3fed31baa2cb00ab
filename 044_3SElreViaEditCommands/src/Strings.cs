using _3S.ElreVia.Core;

namespace _3S.ElreVia.EditCommands
{
    /// <summary>
    /// Serves only as the type key for resource lookups and has no members of its own.
    /// </summary>
    internal class Strings
    {
        public Strings() 
        {
        }
    }
}
