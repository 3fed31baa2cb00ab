namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// The type node attributes that TypeNodeAttributes keeps as flags (one bit each); the names of
    /// the attributes in the description files are mapped to them in TypeNodeAttributes. The short
    /// names used by the finders are the same flags: Input and Output stand for the text and tooltip
    /// id nodes.
    /// </summary>
    [System.Flags]
    public enum CommonAttributes : long
    {
        None = 0,
        VisibleAttr = 1L << 0,
        OmitAssign = 1L << 1,
        FlagBase = 1L << 2,
        FlagOffset = 1L << 3,
        FlagValue = 1L << 4,
        FlagVariable = 1L << 5,
        AddressAssign = 1L << 6,
        ExactType = 1L << 7,
        MultipleUsage = 1L << 8,
        IndividualTextAllocation = 1L << 9,
        TypeSource = 1L << 10,
        TypeDest = 1L << 11,
        ComplexElementInitProvider = 1L << 12,
        InputTypeIdAttribute = 1L << 13,
        StorableAttribute = 1L << 14,
        AnimationAttribute = 1L << 15,
        CategoryAttribute = 1L << 16,
        ExpressionAllowed = 1L << 17,
        NodeEditableAttribute = 1L << 18,
        ChildEditableAttribute = 1L << 19,
        ChildVisibleAttribute = 1L << 20,
        VisuElement = 1L << 21,
        SizeSource = 1L << 22,
        SizeDest = 1L << 23,
        InputTypeAttribute = 1L << 24,
        BitOffsetNode = 1L << 25,
        AttachedInstanceVariable = 1L << 26,
        UseConnectionInitValue = 1L << 27,
        ConfigDialogTypeAttribute = 1L << 28,
        ConfigDefaultAttribute = 1L << 29,
        TextIdNode = 1L << 30,
        TooltipIdNode = 1L << 31,
        TriggerStandardInputAttribute = 1L << 32,
        ElementType = 1L << 33,
        Visible = VisibleAttr,
        VisibleChilds = ChildVisibleAttribute,
        Editable = NodeEditableAttribute,
        EditableChilds = ChildEditableAttribute,
        Animation = AnimationAttribute,
        Category = CategoryAttribute,
        Expression = ExpressionAllowed,
        Input = TextIdNode,
        Output = TooltipIdNode,
        TriggerStandardInput = TriggerStandardInputAttribute,        // The names part 073's code generation uses (each beside the attribute's name in the description files).
        BasicOmitAssign = OmitAssign, BasicAddressAssign = AddressAssign,
        ComplexElementInit = ComplexElementInitProvider, MarkerComplexElemInitProvider = ComplexElementInitProvider,
        PointerMultipleUsage = MultipleUsage, MarkerMultipleUsage = MultipleUsage,
        StructVisuBlobInit = VisuElement, VisuBlobInit = VisuElement,
        TableConfigType = ConfigDialogTypeAttribute, TableConfigDefault = ConfigDefaultAttribute,
        BasicTextStringProvider = IndividualTextAllocation, AllocateText = IndividualTextAllocation, MarkerTextstr = IndividualTextAllocation,
        BasicTypeAssignSource = TypeSource, TypeAssignSource = TypeSource, TypeAssignDest = TypeDest,
        SizeAssignSource = SizeSource, SizeAssignDest = SizeDest, UseInitValue = UseConnectionInitValue,
        VcFontAttribute = InputTypeAttribute, e_EditorType = InputTypeAttribute,
        MarkerFlagValue = FlagValue, MarkerFlagOffset = FlagOffset, MarkerFlagBase = FlagBase, MarkerFlagVar = FlagVariable,
        MarkerInput = InputTypeIdAttribute,
        // Part 022's (generated visualization) attributes: the IEC data type of a converted node, a runtime URI resource
        // path, a runtime image pool.
        IECCodeConversionDataType = 1L << 34, RuntimeUriResourcePath = 1L << 35, RuntimeImagePool = 1L << 36,
    }
}
