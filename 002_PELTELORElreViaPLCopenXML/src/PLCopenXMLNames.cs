/*
 * Holds the fixed texts that the CFC export writes and the CFC import matches, so both directions
 * use one spelling for each element name, additional-data name and enumerated value. Since
 * matching is by text, changing a value here also changes which files written earlier are still
 * recognized.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Element, attribute and data names that the CFC export writes and the CFC import reads back
    /// (CFCImplementationPartFactory matches the same texts).
    /// </summary>
    internal static class PLCopenXMLNames
    {
        /// <summary>
        /// HandleUnknownImplementation is a value for the attribute named by HandleUnknown, not a
        /// name of its own; CFC is the short language name.
        /// </summary>
        internal const string AddData = "addData";
        internal const string Data = "data";
        internal const string Name = "name";
        internal const string HandleUnknown = "handleUnknown";
        internal const string HandleUnknownImplementation = "implementation";
        internal const string CFC = "CFC";
        /// <summary>
        /// These namespace names are matched as whole texts, so any edit, even an added trailing
        /// slash, stops files written earlier from matching.
        /// </summary>
        internal const string NameCFC = "http://www.3s-software.com/plcopenxml/cfc";
        internal const string NameCFCCallType = "http://www.3s-software.com/plcopenxml/cfccalltype";
        internal const string NameCFCElementType = "http://www.3s-software.com/plcopenxml/cfcelementtype";
        internal const string CFCCallType = "CallType";
        internal const string ElementType = "ElementType";

        /// <summary>
        /// Call-type values, all in lower case, so "functionblock" and "FunctionBlock" are
        /// different texts to an exact comparison.
        /// </summary>
        internal const string CFCCallTypeBase = "base";
        internal const string CFCCallTypeFunction = "function";
        internal const string CFCCallTypeFunctionBlock = "functionblock";
        internal const string CFCCallTypeFunctionBlockAction = "functionblockaction";
        internal const string CFCCallTypeLocalAction = "localaction";
        internal const string CFCCallTypeLocalMethod = "localmethod";
        internal const string CFCCallTypeMethod = "method";
        internal const string CFCCallTypeNone = "none";
        internal const string CFCCallTypeOperator = "operator";
        internal const string CFCCallTypeProgram = "program";
        internal const string CFCCallTypeProgramAction = "programaction";

        internal const string ComposerSelectorElementTypeComposer = "composer";
        internal const string ComposerSelectorElementTypeSelector = "selector";
        internal const string ComposerSelectorElementTypeSinkConnectionMark = "sinkConnectionMark";
        internal const string ComposerSelectorElementTypeSourceConnectionMark = "sourceConnectionMark";

        /// <summary>
        /// Names of a body's graphical elements in camel case as they appear as element names, e.g.
        /// "inOutVariable".
        /// </summary>
        internal const string ActionBlock = "actionBlock";
        internal const string Block = "block";
        internal const string Comment = "comment";
        internal const string Connector = "connector";
        internal const string Continuation = "continuation";
        internal const string Error = "error";
        internal const string InOutVariable = "inOutVariable";
        internal const string InVariable = "inVariable";
        internal const string Jump = "jump";
        internal const string Label = "label";
        internal const string OutVariable = "outVariable";
        internal const string Return = "return";
        internal const string VendorElement = "vendorElement";
    }
}
