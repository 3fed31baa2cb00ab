namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Defines possible major language model versions.
    /// <para>Each enumeration member corresponds to a major language model version. Smaller members mean older
    /// versions. Each member corresponds to a conversion step supported by the
    /// <see cref="VisuConverter"/>.</para>
    /// </summary>
    public enum MajorLanguageModelVersion : int
    {
        /// <summary>
        /// Last language model version that is known to be not convertible: 09.12.2011
        /// </summary>
        Version_0,

        /// <summary>
        /// Previously used language model version.
        /// </summary>
        Version_1,
    }
}
