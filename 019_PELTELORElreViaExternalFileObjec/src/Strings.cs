namespace PELTELOR.ElreVia.ExternalFileObject
{
    /// <summary>
    /// To be used in combination with the "PreTranslate" attribute.
    /// </summary>
    class Strings
    {
    }
}
