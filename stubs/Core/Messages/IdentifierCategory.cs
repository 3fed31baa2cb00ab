// Part of the stand-in for the platform: the category of the identifier that a message names.
namespace PELTELOR.ElreVia.Core.Messages
{
    public enum IdentifierCategory : short
    {
        None = 0
    }
}
