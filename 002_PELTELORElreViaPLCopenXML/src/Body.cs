/*
 * Declares an empty internal type with only a parameterless constructor and no state.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Utilities;

    internal class Body
        {
            public Body()
            {
            }
        }
}
