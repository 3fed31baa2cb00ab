namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Class containing constants for huristic capacity prediction of visualizations.
    /// </summary>
    public static class Heuristics
    {
        /// <summary>
        /// The factor by which <see cref="Statement.AvgCapacityPerElement"/> will be multiplied if each n element is a frame.
        /// </summary>
        public const int EachNthElementIsAFrame = 20;
        /// <summary>
        /// Average size of a statement in Characters.
        /// </summary>
        public const int AvgStatementLength = 200;
        /// <summary>
        /// Average size of a local var declaration in Characters.
        /// </summary>
        public const int AvgVarDeclarationLength = 100;
        /// <summary>
        /// Average length of type information.
        /// </summary>
        public const int AvgAttributeLength = 60;
        /// <summary>
        /// Average length of the current instance name without namespace.
        /// </summary>
        public const int AvgNamespacePartLength = 20;
        /// <summary>
        /// Average length of fixedinfo+ subelementinfo.
        /// </summary>
        public const int AvgElementInfoCodePerElement = 500;
        /// <summary>
        /// Average number of code characters per rectangular element.
        /// </summary>
        public const int AvgRectangularElemenstPerHundred = 90;
        /// <summary>
        /// Factor by which AvgCapacityPerElement for normal elements will be multiplied if each n element is a group.
        /// </summary>
        public const int EachNthElementIsAGroup = 20;
        /// <summary>
        /// Avergage code length for OK/Cancel handling.
        /// </summary>
        public const int AvgCodeCharsPerHotkeyInput = 1000;
    }
}
