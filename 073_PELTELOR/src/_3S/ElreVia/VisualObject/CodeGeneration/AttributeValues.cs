namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Xml attribute texts that may occur.
    /// </summary>
    internal static class AttributeValues
    {
        /// <summary>
        /// The values of type boolean.
        /// </summary>
        public static class Boolean
        {
            /// <summary>
            /// The XML value representing <c>true</c>.
            /// </summary>
            public const String True = "True";
            /// <summary>
            /// The XML value representing <c>false</c>.
            /// </summary>
            public const String False = "False";
        }
    }
}
