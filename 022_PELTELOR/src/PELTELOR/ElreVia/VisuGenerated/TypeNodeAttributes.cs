using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// Names of type node attributes. Changing a value changes the key under which the attribute is
	/// stored and looked up.
	/// </summary>
	public static class TypeNodeAttributes {
		public const string ExpressionAllowed = "ExpressionAllowed";
		public const string ExactType = "ExactType";
		public const string VisuTypeString = "Visu_TypeString";
		public const string ComplexElementInitProvider = "visucodeconversion_complexelement_initprovider";
		// The attribute is cloned in the case of the declaration of a structured variable from a single element
		// to the 'aSimpleTypeNodes' array, which copies that attribute from the array to each sub-node
		public const string ParameterStringOf = "ParameterStringOf";
        public const string FrameReferences = "FrameReferences";
        public const string OnlyVarAccess = "OnlyVarAccess";
	}
}
