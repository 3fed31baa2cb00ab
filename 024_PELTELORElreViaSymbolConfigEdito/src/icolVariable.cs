namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    /// <summary>
    /// The columns of a variable's row, in the order of SymbolConfigEditorBaseModel.HEADINGS.
    /// </summary>
    internal enum icolVariable
    {
        Name,
        RightsDesired,
        RightsMaximal,
        RightsAttribute,
        TypeName,
        TypeInfo,
        Comment
    }
}
