namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    /// <summary>
    /// Represents the interface for providers of identifiers that are used to access items of the ELREVIA visualization library.
    /// </summary>
    public interface ILibraryIdentifiers
    {
        /// <summary>
        /// Every member is a required get-only property. Adding one to this public interface breaks
        /// every existing implementation. The values are plain strings, so the C# compiler cannot
        /// check them, and a wrong value shows up only when the generated code is compiled.
        /// </summary>
        String LinearMemManInitForOnlineChange { get; }
        String VisuStructClientData            { get;  }
        /// <summary>
        /// Also declared on ILibraryAnimationFbIdentifiers. A class implementing both interfaces
        /// satisfies both with one public property unless it implements one of them explicitly.
        /// </summary>
        String VisuFbAnalyzeTextVars           { get; }
        String VisuStructPoint                 { get; }
        String VisuStructBackgroundAndStaticElementDrawing  { get;  }
        String Visu_FctCallFrameSetPathElementInfo  { get; }
        String Visu_FctGetVisuType                  { get; }
        String Visu_FbComplexElementCallBase        { get; }
        String VisuStructFont                       { get; }
        String VisuManagerInst                      { get; }
        String VisuEnumCursor                       { get; }
        String Visu_StructElementInfo               { get; }
        String VisuStructSimpleRectangle            { get;  }
        String VisuFbCommandBuffer                  { get; }
        String VisuGlobalDynamicTextTranslator      { get; }
        String LinearMemoryManager                  { get; }
        String Visu_FbSettingsMgr_Base              { get; }
        String VisuStructEvent                      { get; }
        String VisuStructColors                     { get;  }
        String VisuStructElementLook                { get;  }
        String VisuEnumHorizontalAlignment          { get;  }
        String VisuEnumVerticalAlignment            { get;  }
        String AddtionalClientDataManagerInst       { get; }
        String MemoryManagerInst                    { get; }
        /// <summary>
        /// Two separate identifiers, with and without the InList suffix. Both are strings, so
        /// swapping their values is not caught at build time.
        /// </summary>
        String Visu_FctGetMaximalElementsInList     { get; }
        String Visu_FctGetMaximalElements           { get; }
        String Visu_FctInvalidateAll                { get; }
        String Visu_HandleOnlineChangeForClients    { get; }
        
        /// <summary>
        /// Gets the full identifier for the visualization function that assigns the element numbers.
        /// </summary>
        /// <value>The full identifier.</value>
        String Visu_FctAssignElemNumbers            { get;  }
        String Visu_FctDeriveMaximalElementCountInAllVisus      { get; }
        String Visu_Dbf_Fixed                       { get; }
        String Visu_Dbf_NoBgColor                   { get;  }
        String Visu_FctHandleVisuBackground         { get; }
        /// <summary>
        /// The plain form and the form with the 2 suffix are both required members. An
        /// implementation must supply both, even if it returns the same text for each.
        /// </summary>
        String Visu_FctDrawBackgroundAndStaticElements          { get; }
        String Visu_FctDrawBackgroundAndStaticElements2         { get;  }
        /// <summary>
        /// Gets the identifier of the <c>SetFullRepaint</c> flag.
        /// </summary>
        /// <value>The FullRepaint identifier.</value>
        String Visu_Vf_SetFullRepaint               { get; }
        /// <summary>
        /// Gets the identifier of the null constant.
        /// </summary>
        /// <value>The null constant identifier.</value>
        String Null { get; }
        /// <summary>
        /// Gets the identifier of the settings interface.
        /// </summary>
        /// <value>The settings interface identifier.</value>
        String VisuSettingsItf { get;  }
        /// <summary>
        /// Gets the identifier of the complex element call initialization code.
        /// </summary>
        /// <value>The complex element init identifier.</value>
        String Visu_Complex_Init { get;  }
        /// <summary>
        /// Gets the identifier of the complex element call update code.
        /// </summary>
        /// <value>The complex element update identifier.</value>
        String Visu_Complex_Update { get; }
        /// <summary>
        /// Gets the identifier of the string containing the visu resources.
        /// </summary>
        /// <value>The resources identifier.</value>
        String Visu_Resources { get; }
        /// <summary>
        /// Gets the identifier of the string containing the other visu components.
        /// </summary>
        /// <value>The other comonents identifier.</value>
        String Visu_OtherComponents { get; }
        /// <summary>
        /// Gets the identifier of the function returning the exit help string.
        /// </summary>
        /// <value>The resources exit help identifier.</value>
        String Visu_FctResourcesExitHelp { get; }
        /// <summary>
        /// Gets the identifier of the structure containing the dynamic text variants.
        /// </summary>
        /// <value>The structure identifier.</value>
        String VisuStructDynamicTexts { get; }
        /// <summary>
        /// Gets the identifier of the function that forwards an element info call to a visu element.
        /// </summary>
        /// <value>The element info forwarding function identifier.</value>
        String Visu_FctForwardElementInfoCall { get; }
        /// <summary>
        /// Gets the identifier of the visualizations program.
        /// </summary>
        /// <value>The visu program identifier.</value>
        String Visu_Prg { get; }
        /// <summary>
        /// Gets the identifier of the function that activates a data server var.
        /// </summary>
        /// <value>The activate data server var function identifier.</value>
        String Visu_FctActivateDataServerVar { get; }
        /// <summary>
        /// Gets the identifier of the visu dialog return code enumeration.
        /// </summary>
        /// <value>The dialog result enumeration identifier.</value>
        String Visu_DialogResult { get; }
        /// <summary>
        /// Gets the identifier of the instance type of the dynamic text translator.
        /// </summary>
        /// <value>The dynamic translator instance type identifier.</value>
        String DynamicTextTranslatorInstDecl { get; }
        /// <summary>
        /// Gets the identifier that references the instance of the dynamic text translator.
        /// </summary>
        /// <value>The dynamic translator instance reference identifier.</value>
        String DynamicTextTranslatorInstRef { get; }
        /// <summary>
        /// Gets the identifier of the visu string type.
        /// </summary>
        /// <value>The visu string type identifier.</value>
        String Visu_TypeString { get; }
        /// <summary>
        /// Gets the identifier of the paint flag enumeration.
        /// </summary>
        /// <value>The paint flag enumeration identifier.</value>
        String Visu_EnumPaintFlags { get; }
        /// <summary>
        /// Gets the identifier of the default key handling interface.
        /// </summary>
        /// <value>The default keyhandler interface identifier.</value>
        String DefaultKeyhandlerItf { get; }
        /// <summary>
        /// Gets the identifier of the init on startup variable.
        /// </summary>
        /// <value>The init on startup variable identifier.</value>
        String InitOnStartupInstance { get; }
        /// <summary>
        /// Gets the identifier of the interface for call on init and call on startup.
        /// </summary>
        /// <value>The call on inits interface identifier.</value>
        String ICallOnInitialize { get; }
        /// <summary>
        /// Gets the identifier of the function that builds the mouse event on element.
        /// </summary>
        /// <remarks>Added in V3.5.4.10</remarks>
        String Visu_FctBuildMouseEventOnElem { get; }

        /// <summary>
        /// Gets the identifier of the standard function that concatenates two strings.
        /// </summary>
        /// <value>The StandardConcat identifier.</value>
        String StandardConcat { get;  }
        
        /// <summary>
        /// Identifier of the standard function that determines the length of a string.
        /// </summary>
        /// <value>The StandardLen identifier.</value>
        String StandardLen { get; }

        /// <summary>
        /// Identifier of the standard function that determines the size of a datatype.
        /// </summary>
        /// <value>The <c>VISU_FCT_GET_TYPESIZE</c> identifier.</value>
        String VisuFctGetTypeSize { get; }

        /// <summary>
        /// Gets the identifier of the entry type used in a VisualizationStyle.
        /// </summary>
        /// <value>The entry type identifier.</value>
        String VisuEnum_StyleEntryType { get;  }

        /// <summary>
        /// Gets the identifier of the entry used for CSS3 entries..
        /// </summary>
        /// <value>The entry used for generic entries identifier.</value>
        String VisuStruct_StyleEntry { get; }

        /// <summary>
        /// Gets the identifier of the visualization style struct.
        /// </summary>
        /// <value>The visualization style struct.</value>
        String VisualizationStyle { get; }

        /// <summary>
        /// Identifier for the method to calculate surrounding simples rectangle of an element array.
        /// </summary>
        /// <value>The calculate surrounding simples rectangle of an element array.</value>
        String VisuFctCalculateSurroundingSimpleRectOfElemArray { get; }

        /// <summary>
        /// Identifier for the struct <c>VisuStructArrayAddresses</c>.
        /// </summary>
        /// <value>The struct array addresses.</value>
        String VisuStructArrayAddresses { get; }

        /// <summary>
        /// Identifier for the struct <c>VisuStructTwoDimensionalArrayElementCallParam</c>.
        /// </summary>
        /// <value>The two dimensional array struct.</value>
        String VisuStructTwoDimensionalArrayElementCallParam { get; }

        /// <summary>
        /// Identifier for the function block <c>VisuFbAnalyzeTwoDimensionalArray</c>.
        /// </summary>
        /// <value>The analyze two dimensional array function block identifier.</value>
        String VisuFbAnalyzeTwoDimensionalArray { get; }

        /// <summary>
        /// Identifier for the enumeration <c>VisuEnumArrayType</c>.
        /// </summary>
        /// <value>The array type enumeration.</value>
        String VisuEnumArrayType { get; }

        /// <summary>
        /// Gets the visual object library trace identifiers.
        /// </summary>
        /// <value>The trace identifiers.</value>
        ILibraryTraceIdentifiers TraceIdentifiers { get; }
        /// <summary>
        /// Gets the visu library table identifiers.
        /// </summary>
        /// <value>The table identifiers.</value>
        ILibraryTableIdentifiers TableIdentifiers { get; }
        /// <summary>
        /// Gets the visu library alarm table identifiers.
        /// </summary>
        /// <value>The alarm table identifiers.</value>
        ILibraryAlarmTableIdentifiers AlarmTableIdentifiers { get; }
        /// <summary>
        /// Gets the library element info identifiers.
        /// </summary>
        /// <value>The element info identifiers.</value>
        ILibraryElementInfoIdentifiers ElementInfoIdentifiers { get; }
        /// <summary>
        /// Gets the library version variable identifiers.
        /// </summary>
        /// <value>The version identifiers.</value>
        ILibraryVersionVariables VersionIdentifiers { get; }
        /// <summary>
        /// Gets the library animation function block identifiers.
        /// </summary>
        /// <value>The animation identifiers.</value>
        ILibraryAnimationFbIdentifiers AnimationIdentifiers { get; }
        /// <summary>
        /// Gets the library unique interface ids.
        /// </summary>
        /// <value>The IIDs.</value>
        ILibraryInterfaceIds InterfaceIds { get; }
        /// <summary>
        /// Gets the library interface structs.
        /// </summary>
        /// <value>The interface struct types.</value>
        ILibraryInterfaces Interfaces { get; }
    }
}
