namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>Where the serializer writes a property: as an attribute or as its own element.</summary>
    public enum SerializationType
    {
        Attribute, Explicit
    }
}
