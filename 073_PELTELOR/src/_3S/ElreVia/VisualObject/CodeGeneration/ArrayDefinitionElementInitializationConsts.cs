namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;
    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// Class with element names that are used to define a <see cref="DefinitionElementInitializationsElemArray"/> and 
    /// its <see cref="DefinitionElementInitializationProvider"/>s.
    /// </summary>
    public static class ArrayDefinitionElementInitializationConsts
    {
        /// <summary>
        /// The variable type member.
        /// </summary>
        public const String ARRAY_VAR_TYPE_MEMBER = "m_DataArrayType.dwVarType";
        /// <summary>
        /// The start index member.
        /// </summary>
        public const String ARRAY_START_INDEX_MEMBER = "m_DataArrayType.iStartIndex";
        /// <summary>
        /// The end index member.
        /// </summary>
        public const String ARRAY_END_INDEX_MEMBER = "m_DataArrayType.iEndIndex";
        /// <summary>
        /// The variable as string.
        /// </summary>
        public const String ARRAY_VAR_AS_STRING = "m_DataArrayVarName";
        /// <summary>
        /// The variable type as string member.
        /// </summary>
        public const String ARRAY_VAR_TYPE_AS_STRING_MEMBER = "m_DataArrayTypeAsString";
        /// <summary>
        /// The subrange bool variable member.
        /// </summary>
        public const String SUBRANGE_BSUBRANGE = "m_ArraySubRange.bSubRange";
        /// <summary>
        /// The subrange start index member.
        /// </summary>
        public const String SUBRANGE_STARTINDEX = "m_ArraySubRange.iStartIndex";
        /// <summary>
        /// The subrange end index member.
        /// </summary>
        public const String SUBRANGE_ENDINDEX = "m_ArraySubRange.iEndIndex";
    }
}
