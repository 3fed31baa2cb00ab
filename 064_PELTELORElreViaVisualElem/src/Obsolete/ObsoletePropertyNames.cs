/*
 * Translates obsolete internal property names into readable display names through one shared
 * table. The private constructor fills the table once, while the static Singleton field is
 * initialized. After that, only the indexer reads the table. A lookup returns either the stored
 * display name or the input itself, so callers can pass any name without checking it first. The
 * table is flat: each key maps to one display name wherever that property occurs.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem.Obsolete
{
    /// <summary>
    /// Maps obsolete internal property names to their current display names.
    /// </summary>
    internal class ObsoletePropertyNames
    {
        /// <summary>
        /// The single instance of the mapping.
        /// </summary>
        public static readonly ObsoletePropertyNames Singleton = new ObsoletePropertyNames();

        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "IX" and "ix" both find the "iX" entry and yield
        /// "X". Because of this comparer, two keys that differ only in case count as the same key.
        /// </summary>
        private Dictionary<string, string> _dicPropertyNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs once, while Singleton is initialized. Add throws on a key that is already present,
        /// so a new line whose key matches an existing one in any casing would throw inside the
        /// type initializer and make every use of the class fail. Search case-insensitively for the
        /// key before adding a line.
        /// </summary>
        private ObsoletePropertyNames()
        {
            // Several old names may share one display name: m_StaticPosition and m_Position both
            // give Position. The table therefore cannot be inverted to recover the stored name.
            _dicPropertyNames.Add("m_StaticPosition", "Position");
            _dicPropertyNames.Add("pPoints", "Points");
            _dicPropertyNames.Add("iX", "X");
            _dicPropertyNames.Add("iY", "Y");
            _dicPropertyNames.Add("iPointCount", "Count");
            _dicPropertyNames.Add("m_Position", "Position");
            _dicPropertyNames.Add("m_Dimension", "Dimension");
            // iWidth gives Width, while the plain key Width further down gives Column width.
            // Passing a name through the indexer twice is not stable: iWidth becomes Width, and
            // then Column width.
            _dicPropertyNames.Add("iWidth", "Width");
            _dicPropertyNames.Add("iHeight", "Height");
            _dicPropertyNames.Add("m_iAngle", "Angle");
            // Values are display text and may contain spaces, unlike the keys; MoveTopLeftBy
            // becomes Movement topleft.
            _dicPropertyNames.Add("MoveTopLeftBy", "Movement topleft");
            _dicPropertyNames.Add("MoveBottomRightBy", "Movement bottomright");
            _dicPropertyNames.Add("m_StaticCenter", "Center");
            _dicPropertyNames.Add("m_pInputHandler", "Inputfunctionblock");
            _dicPropertyNames.Add("m_StaticColors", "Colors");
            _dicPropertyNames.Add("NormalColors", "Normalstate");
            _dicPropertyNames.Add("AlarmColors", "Alarmstate");
            _dicPropertyNames.Add("dwFrameColor", "Framecolor");
            _dicPropertyNames.Add("dwFillColor", "Fillcolor");
            _dicPropertyNames.Add("m_StaticElementLook", "Elementlook");
            _dicPropertyNames.Add("iLineWidth", "Linewidth");
            _dicPropertyNames.Add("dwFillFlags", "Fillattributes");
            _dicPropertyNames.Add("dwFrameFlags", "Frameattributes");
            _dicPropertyNames.Add("m_stTextID", "TextID");
            _dicPropertyNames.Add("m_StaticTexts", "Texts");
            // stText, pstText and the similar keys next to them all collapse to Text or Tooltip,
            // so the result does not show which form was stored.
            _dicPropertyNames.Add("stText", "Text");
            _dicPropertyNames.Add("stToolTip", "Tooltip");
            _dicPropertyNames.Add("pstText", "Text");
            _dicPropertyNames.Add("pstToolTip", "Tooltip");
            _dicPropertyNames.Add("m_pStaticTextProperties", "Text properties");
            _dicPropertyNames.Add("Alignment", "Text alignment");
            // Keys that equal their value, such as Font, Flags, Height and Color, return the same
            // string a miss would. They change no result, but they still occupy the key, so a
            // later Add with that name would throw.
            _dicPropertyNames.Add("Font", "Font");
            // The lookup has no path context: any property called Name, in any casing, is shown as
            // Fontname, whatever structure it belongs to.
            _dicPropertyNames.Add("Name", "Fontname");
            _dicPropertyNames.Add("Flags", "Flags");
            _dicPropertyNames.Add("Height", "Height");
            _dicPropertyNames.Add("Color", "Color");
            _dicPropertyNames.Add("m_StaticState", "State");
            _dicPropertyNames.Add("bInvisible", "Invisible");
            _dicPropertyNames.Add("bInputDeactivated", "Deactivate inputs");
            _dicPropertyNames.Add("m_StaticType", "Type of element");
            _dicPropertyNames.Add("m_SecurityProperties", "Security");
            _dicPropertyNames.Add("AccessRights", "Access rights");
            _dicPropertyNames.Add("m_pAbsoluteAnimation", "Absolute movement");
            _dicPropertyNames.Add("m_pRelativeAnimation", "Relative movement");
            _dicPropertyNames.Add("Data", "Data");
            _dicPropertyNames.Add("MoveBy", "Movement");
            _dicPropertyNames.Add("RotateBy", "Rotation");
            _dicPropertyNames.Add("ScaleBy", "Scaling");
            _dicPropertyNames.Add("RotateInteriorBy", "Interior rotation");
            _dicPropertyNames.Add("m_pDynamicPolygonVariable", "Dynamic values");
            _dicPropertyNames.Add("m_pTextPropChanges", "Font variables");
            _dicPropertyNames.Add("FontProperties", "Font properties");
            _dicPropertyNames.Add("m_pTextChanges", "Text variables");
            _dicPropertyNames.Add("m_pColorVariables", "Color variables");
            _dicPropertyNames.Add("ColorVars", "Color variables");
            _dicPropertyNames.Add("m_pLookVariables", "Look variables");
            _dicPropertyNames.Add("m_pStateVariables", "State variables");
            _dicPropertyNames.Add("State", "State");
            _dicPropertyNames.Add("pVarAdr", "Output variable");
            _dicPropertyNames.Add("dwVarType", "Type of variable");
            _dicPropertyNames.Add("m_pDynamicText", "Dynamic texts");
            _dicPropertyNames.Add("stTextList", "Textlist");
            _dicPropertyNames.Add("stTextIndex", "Textindex");
            _dicPropertyNames.Add("stTooltipIndex", "Tooltipindex");
            _dicPropertyNames.Add("m_stTextGuid", "Text Guid");
            _dicPropertyNames.Add("m_stTooltipGuid", "Tooltip Guid");
            _dicPropertyNames.Add("pVarText", "Text Variable");
            _dicPropertyNames.Add("pVarTooltip", "Tooltip Variable");
            _dicPropertyNames.Add("pVariable", "Variable");
            _dicPropertyNames.Add("bToggleOnCapturedUp", "Toggle on up if captured");
            _dicPropertyNames.Add("bTapFalse", "Tap False");
            _dicPropertyNames.Add("bTapOnEnterIfCaptured", "Tap on enter if captured");
            _dicPropertyNames.Add("m_iButtonheight", "Buttonheight");
            _dicPropertyNames.Add("m_BitmapInfo", "BitmapInfo");
            _dicPropertyNames.Add("m_stStaticID", "Static ID");
            _dicPropertyNames.Add("m_pButtonStateVariable", "Buttonstate variable");
            _dicPropertyNames.Add("m_pBitmapID", "Bitmap ID variable");
            _dicPropertyNames.Add("stBitmapID", "Bitmap ID");
            _dicPropertyNames.Add("m_bIsotropic", "Isotropic");
            _dicPropertyNames.Add("m_bClip", "Clipping");
            _dicPropertyNames.Add("m_References", "References");
            _dicPropertyNames.Add("pReferences", "References");
            _dicPropertyNames.Add("m_bShowFrame", "Show frame");
            _dicPropertyNames.Add("m_bDrawFrame", "Show frame");
            _dicPropertyNames.Add("m_bClipFrame", "Clipping");
            _dicPropertyNames.Add("m_bTransparent", "Transparent");
            _dicPropertyNames.Add("m_dwTransparentColor", "Transparent color");
            _dicPropertyNames.Add("m_nIsotropicType", "Scaletype");
            _dicPropertyNames.Add("dwNormalcolor", "Color");
            _dicPropertyNames.Add("dwAlarmcolor", "Alarmcolor");
            // The leading-underscore keys sit beside the m_ forms; for example, m_StaticColors and
            // _StaticColors both give Colors. They are separate entries because the ordinal
            // comparer treats the two prefixes as different text.
            _dicPropertyNames.Add("_StaticColors", "Colors");
            _dicPropertyNames.Add("_StaticLineWidth", "Linewidth");
            _dicPropertyNames.Add("_bLineFromTopLeft", "FromTopLeft");
            _dicPropertyNames.Add("_pAbsoluteAnimation", "Absolute movement");
            _dicPropertyNames.Add("_pRelativeAnimation", "Relative movement");
            _dicPropertyNames.Add("_pTextChanges", "Text variables");
            _dicPropertyNames.Add("_pDynamicText", "Dynamic texts");
            _dicPropertyNames.Add("_pTextPropChanges", "Font variables");
            _dicPropertyNames.Add("_pColorVariables", "Color variables");
            _dicPropertyNames.Add("_pStateVariables", "State variables");
            _dicPropertyNames.Add("_pLineWidthVariable", "Linewidth Variable");
            _dicPropertyNames.Add("_pLineDirectionVariable", "Linedirection Variable");
            _dicPropertyNames.Add("_pPenStyleVariable", "Linestyle variable");
            _dicPropertyNames.Add("_StaticPenStyle", "Linestyle");
            _dicPropertyNames.Add("m_pSwitchFrameVariable", "Switch frame variable");
            // From here the values describe table columns, rows and selection. Since keys are
            // global, these names also apply to properties of the same name outside tables. Two
            // keys can also share a label: ShowColumnHeader and pstColumnTitle both give Column
            // header.
            _dicPropertyNames.Add("DataArray", "Data array");
            _dicPropertyNames.Add("TextAlignment", "Text in headline");
            _dicPropertyNames.Add("pstColumnTitle", "Column header");
            _dicPropertyNames.Add("Width", "Column width");
            _dicPropertyNames.Add("UseTemplate", "Use template");
            _dicPropertyNames.Add("UseTextAlignmentInTitle", "Use text alignment in headline");
            _dicPropertyNames.Add("ShowRowHeader", "Row header");
            _dicPropertyNames.Add("ShowColumnHeader", "Column header");
            _dicPropertyNames.Add("RowHeight", "Row height");
            _dicPropertyNames.Add("RowHeaderWidth", "Row header width");
            _dicPropertyNames.Add("ScrollbarSize", "Scrollbar size");
            _dicPropertyNames.Add("m_SelectionConfiguration", "Selection");
            _dicPropertyNames.Add("dwSelectionColor", "Selection color");
            _dicPropertyNames.Add("bApplyColorToTemplates", "Apply to columns");
            _dicPropertyNames.Add("SelectionType", "Selection type");
            _dicPropertyNames.Add("bHighlightCells", "Frame around selected cells");
            _dicPropertyNames.Add("pSelXVariable", "Variable for selection X");
            _dicPropertyNames.Add("pSelYVariable", "Variable for selection Y");
            _dicPropertyNames.Add("pSelXValidVariable", "Variable for valid selection X");
            _dicPropertyNames.Add("pSelYValidVariable", "Variable for valid selection Y");
            _dicPropertyNames.Add("m_Arrow", "Arrow");
            _dicPropertyNames.Add("ArrowType", "Arrowtype");
            _dicPropertyNames.Add("dwArrowColor", "Arrowcolor");
            _dicPropertyNames.Add("iArrowStart", "Arrow start");
            _dicPropertyNames.Add("iArrowEnd", "Arrow end");
            // m_Labels and m_LabelPosition both give Label, and the two RunningDirection keys
            // below both give Running direction, so distinct settings can show identical labels.
            _dicPropertyNames.Add("m_Labels", "Label");
            _dicPropertyNames.Add("m_LabelPosition", "Label");
            _dicPropertyNames.Add("pstUnit", "Unit");
            _dicPropertyNames.Add("pstUnitLabelFormat", "Scale format (C-Syntax)");
            _dicPropertyNames.Add("iXTextSize", "max. text width of labels");
            _dicPropertyNames.Add("iYTextSize", "Text height of labels");
            _dicPropertyNames.Add("m_Scale", "Scale");
            _dicPropertyNames.Add("rScaleStart", "Scale start");
            _dicPropertyNames.Add("rScaleEnd", "Scale end");
            _dicPropertyNames.Add("rMainScale", "Main scale");
            _dicPropertyNames.Add("rSubScale", "Sub scale");
            _dicPropertyNames.Add("m_AdditionalSettings", "Additional settings");
            _dicPropertyNames.Add("bFrameInside", "Frame inside");
            _dicPropertyNames.Add("bFrameOutside", "Frame outside");
            _dicPropertyNames.Add("bAdditionalArrow", "Additional arrow");
            // RealValue maps to the generic Variable, the same text that pVariable gives.
            _dicPropertyNames.Add("RealValue", "Variable");
            _dicPropertyNames.Add("ColorAreas", "Color areas");
            _dicPropertyNames.Add("m_ColorAreasConf", "Color areas");
            _dicPropertyNames.Add("bDurableColorAreas", "Durable color areas");
            _dicPropertyNames.Add("byInsertNewColorArea", "Insert new color area");
            _dicPropertyNames.Add("rBegin", "Begin of area");
            _dicPropertyNames.Add("rEnd", "End of area");
            // dwColor gives Color, as do the Color key and dwNormalcolor, while dwAlarmcolor gives
            // Alarmcolor.
            _dicPropertyNames.Add("dwColor", "Color");
            _dicPropertyNames.Add("m_Bar", "Bar");
            _dicPropertyNames.Add("DiagramType", "Diagram type");
            _dicPropertyNames.Add("BarOrientation", "Orientation");
            _dicPropertyNames.Add("RunningDirectionHorizontal", "Running direction");
            _dicPropertyNames.Add("RunningDirectionVertical", "Running direction");
            _dicPropertyNames.Add("bElementFrame", "Element frame");
            _dicPropertyNames.Add("m_Colors", "Colors");
            _dicPropertyNames.Add("dwBarColor", "Bar color");
            _dicPropertyNames.Add("bBarBackground", "Bar background");
            _dicPropertyNames.Add("AlarmColorConf", "Alarm color");
            _dicPropertyNames.Add("rAlarmValue", "Alarm value");
            _dicPropertyNames.Add("AlarmCondition", "Condition");
            // Entry order does not affect lookups, since the dictionary is hashed; a new entry can
            // go anywhere in the constructor.
            _dicPropertyNames.Add("bUseColorAreas", "Use color areas");
        }

        /// <summary>
        /// Gets the current name for an obsolete property name, or the name itself if it is unknown.
        /// </summary>
        /// <param name="st">obsolete property name</param>
        public string this[string st]
        {
            // A lookup has three outcomes: a null or empty input is returned as is, a known key is
            // mapped, and anything else is echoed back.
            get
            {
                // Handles null before TryGetValue, which would throw ArgumentNullException on a
                // null key. A null input therefore yields null, and an empty string yields the
                // empty string.
                if (string.IsNullOrEmpty(st))
                    return st;
                string stName;
                // Example: "iPointCount" finds Count, and "ipointcount" finds the same entry
                // through the ignore-case comparer.
                if (_dicPropertyNames.TryGetValue(st, out stName))
                    return stName;
                // Unknown names come back unchanged; for example, "Foo" returns "Foo". The result
                // alone does not show whether a mapping existed, so compare it with the input if
                // that matters.
                return st;
            }
        }
    }
}
