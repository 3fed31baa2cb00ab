/*
 * Empty class whose type is passed to ResourceManager.GetString.
 */
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.EditCommands
{
    internal class Strings
    {
        public Strings() 
        {
        }
    }
}
