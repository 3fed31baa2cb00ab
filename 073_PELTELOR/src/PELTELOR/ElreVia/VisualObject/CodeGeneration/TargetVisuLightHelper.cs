/*
 * Turns visualization elements into Structured Text source for a lightweight target visualization,
 * and assembles the program that drives it. The static constructor hashes every supported member
 * path into lookup tables, which IsSupportedTargetVisuLightElementMember reads together with
 * optional per-setting restrictions. GenerateCode must run first for each element. It stores the
 * element's base source position, type-node helper and style in static fields that PositionPragma
 * and GetStaticColor read, then emits line and fill settings, the font, and the drawing and
 * animation code, in that order. Static caches of the last emitted colors, flags, line width and
 * font let consecutive elements skip repeated setter calls. GenerateVisuPrgForTargetVisuLight
 * builds the Visu_Prg program that declares, initializes and paints the application's
 * visualizations and embeds image pool bitmaps.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.ImagePool;
    using PELTELOR.ElreVia.Utilities;
    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.VisualStyles;
    using System.Diagnostics;
    
    /// <summary>
    /// All state lives in static fields, so every call shares the emit caches and the per-element
    /// position data set by the most recent GenerateCode call.
    /// </summary>
    internal static class TargetVisuLightHelper
    {
        #region Consts
        /// <summary>
        /// Member paths as they appear on visual elements. Lookups compare the checksum from
        /// CalculateCrc32, never the text, so any change to a path string changes the key it is
        /// found under.
        /// </summary>
        public const string STATICTYPE = "m_StaticType";
        public const string POS_X = "m_StaticPosition.iX";
        public const string POS_Y = "m_StaticPosition.iY";
        public const string POS_WIDTH = "m_StaticPosition.iWidth";
        public const string POS_HEIGHT = "m_StaticPosition.iHeight";
        public const string CENTER_X = "m_StaticCenter.iX";
        public const string CENTER_Y = "m_StaticCenter.iY";
        public const string NORMAL_FILL_COLOR = "m_StaticColors.NormalColors.dwFillColor";
        public const string NORMAL_FRAME_COLOR = "m_StaticColors.NormalColors.dwFrameColor";
        public const string ALARM_FILL_COLOR = "m_StaticColors.AlarmColors.dwFillColor";
        public const string ALARM_FRAME_COLOR = "m_StaticColors.AlarmColors.dwFrameColor";
        public const string NORMAL_FRAME_COLOR2 = "m_StaticColors.dwNormalColor";
        public const string ALARM_FRAME_COLOR2 = "m_StaticColors.dwAlarmColor";
        public const string LINE_WIDTH = "m_StaticElementLook.iLineWidth";
        public const string FILL_FLAGS = "m_StaticElementLook.dwFillFlags";
        public const string FRAME_FLAGS = "m_StaticElementLook.dwFrameFlags";
        /// <summary>
        /// The double dot in these paths is part of the member path text and is hashed exactly as
        /// written.
        /// </summary>
        public const string HOR_ALIGN = "m_pStaticTextProperties..HorizontalAlignment";
        public const string VERT_ALIGN = "m_pStaticTextProperties..VerticalAlignment";
        public const string FONT = "m_pStaticTextProperties..Font";
        public const string TEXT = "m_StaticTexts.pstText";
        public const string TOOLTIP = "m_StaticTexts.pstToolTip";
        public const string MOVE_X = "m_pAbsoluteAnimation..Data.MoveBy.iX";
        public const string MOVE_Y = "m_pAbsoluteAnimation..Data.MoveBy.iY";
        public const string ROTATE = "m_pAbsoluteAnimation..Data.RotateBy";
        public const string SCALE = "m_pAbsoluteAnimation..Data.ScaleBy";
        public const string MOVE_TL_X = "m_pRelativeAnimation..MoveTopLeftBy.iX";
        public const string MOVE_TL_Y = "m_pRelativeAnimation..MoveTopLeftBy.iY";
        public const string MOVE_BR_X = "m_pRelativeAnimation..MoveBottomRightBy.iX";
        public const string MOVE_BR_Y = "m_pRelativeAnimation..MoveBottomRightBy.iY";
        public const string TEXT_VAR = "m_pTextChanges..pVarText";
        public const string FONT_PROP_FLAGS = "m_pTextPropChanges..FontProperties.Flags";
        public const string FONT_PROP_COLOR = "m_pTextPropChanges..FontProperties.Color";
        public const string COLOR_VAR_TOGGLE = "m_pColorVariables..ToggleColor";
        public const string COLOR_VAR_NORMAL_FRAME_COLOR = "m_pColorVariables..ColorVars.NormalColors.dwFrameColor";
        public const string COLOR_VAR_NORMAL_FILL_COLOR = "m_pColorVariables..ColorVars.NormalColors.dwFillColor";
        public const string COLOR_VAR_ALARM_FRAME_COLOR = "m_pColorVariables..ColorVars.AlarmColors.dwFrameColor";
        public const string COLOR_VAR_ALARM_FILL_COLOR = "m_pColorVariables..ColorVars.AlarmColors.dwFillColor";
        public const string INVISIBLE = "m_pStateVariables..State.bInvisible";
        /// <summary>
        /// The whole-position path is registered on its own in addition to its X, Y, width and
        /// height parts below it.
        /// </summary>
        public const string STATIC_POSITION = "m_StaticPosition";
        public const string POLY_POINTS = "m_StaticPosition.pPoints";
        /// <summary>
        /// [INDEX] is a placeholder that the constructor and GenerateElementSpecific replace with a
        /// decimal index while keeping the brackets. For example, index 3 gives
        /// m_StaticPosition.pPoints.[3].iX.
        /// </summary>
        public const string POINT_TEMPLATE_X = "m_StaticPosition.pPoints.[INDEX].iX";
        public const string POINT_TEMPLATE_Y = "m_StaticPosition.pPoints.[INDEX].iY";
        public const string STATIC_POSITION_POLYGON = "m_StaticPositionPolygon"; // Difference to Line and Rectangle, Ellipse, Bitmap!!
        /// <summary>
        /// Derived from STATIC_POSITION_POLYGON, so renaming that constant also changes this path
        /// and the two point templates after it.
        /// </summary>
        public const string POLY_POINTS_POLYGON = STATIC_POSITION_POLYGON + ".pPoints";
        public const string POINT_TEMPLATE_X_POLYGON = STATIC_POSITION_POLYGON + ".pPoints.[INDEX].iX";
        public const string POINT_TEMPLATE_Y_POLYGON = STATIC_POSITION_POLYGON + ".pPoints.[INDEX].iY";
        public const string ROTATE_INTERIOR = "m_pAbsoluteAnimation..Data.RotateInteriorBy";
        public const string DYNAMIC_POINT_ARR = "m_pDynamicPolygonVariable..pPointArray";
        public const string DYNAMIC_POINT_COUNT = "m_pDynamicPolygonVariable..iPointCount";
        public const string SHOW_FRAME = "m_bShowFrame";
        public const string STATIC_ID = "m_stStaticID";
        public const string CLIP_FRAME = "m_bClipFrame";
        public const string ISOTROPIC_TYPE = "m_nIsotropicType";
        public const string TRANSPARENT = "m_bTransparent";
        public const string TRANSPARENT_COLOR = "m_dwTransparentColor";
        public const string BITMAP_ID_VAR = "m_pBitmapID..stBitmapID";
        /// <summary>
        /// Same placeholder scheme as the point templates; the constructor registers slots 0 to 99
        /// of this reference path.
        /// </summary>
        public const string FRAME_REF_TEMPLATE = "m_References.pReferences.[INDEX]";
        public const string FRAME_SWITCH_VAR = "m_pSwitchFrameVariable..IntValue";
        public const string TEXT_ID = "_pstTextId";
        public const string STATIC_ELEMENT_MEMBER = "__StaticElementMember";
        #endregion

        #region Variables
        /// <summary>
        /// Keyed by path checksum. The value is either null, meaning no element restriction, or a
        /// string of element names. The Hashtable indexer also returns null for a missing key, so
        /// callers must use ContainsKey to tell "unknown member" apart from "unrestricted member".
        /// </summary>
        private static System.Collections.Hashtable _htTargetVisuLightMembers;
        /// <summary>
        /// Maps a path checksum to the name of a target setting, which is then looked up in the
        /// optional restriction table passed to IsSupportedTargetVisuLightElementMember. Only
        /// AddElementMember fills it.
        /// </summary>
        private static System.Collections.Hashtable _TargetSettingsMapping;
        /// <summary>
        /// Checksum of the tooltip path, computed once in the constructor so the tooltip branch can
        /// compare with a single equality test.
        /// </summary>
        private static long _tooltipCrC = 0;
        // Static state.
        private static uint s_uiLastFillColor = 0;
        private static string s_stLastFillFlags = "";
        private static uint s_uiLastFrameColor = 0;
        private static string s_stLastFrameFlags = "";
        private static int s_iLastLineWidth = 0;
        /// <summary>
        /// Null means no font has been emitted yet, so the next font is always written.
        /// ResetStaticState does not clear it; GenerateCode nulls it separately after closing an
        /// invisibility block.
        /// </summary>
        private static System.Collections.ArrayList s_LastFont = null;
        private static VisualElemIndexOrID _ElementIndexOrID;
        private static VisualSourcePosition _basePos;
        private static VisualElemMemberIDToTypeNodeHelper _typeNodeHelper;
        /// <summary>
        /// May be null. GetStaticColor then skips named-style lookup and uses the color's fallback
        /// value.
        /// </summary>
        private static IVisualizationStyle _style;
        #endregion

        #region Initialization
        /// <summary>
        /// Builds both lookup tables before any member is used. Hashtable.Add throws on a duplicate
        /// key, so every registered path must produce a distinct checksum; a repeated path or a
        /// checksum collision makes type initialization fail and the class unusable.
        /// </summary>
        static TargetVisuLightHelper()
        {
            _htTargetVisuLightMembers = new System.Collections.Hashtable();
            _TargetSettingsMapping = new System.Collections.Hashtable();
            _htTargetVisuLightMembers.Add(CalculateCrc32(STATICTYPE), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(STATIC_POSITION), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(STATIC_POSITION_POLYGON), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POLY_POINTS_POLYGON), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POINT_TEMPLATE_X_POLYGON), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POINT_TEMPLATE_Y_POLYGON), null);
            // Registers concrete polygon point members for indices 0 and 1 only, in addition to
            // the template paths above.
            for (int i = 0; i < 2; i++)
            {
                String stTemplateX = POINT_TEMPLATE_X_POLYGON.Replace("INDEX", i.ToString());
                String stTemplateY = POINT_TEMPLATE_Y_POLYGON.Replace("INDEX", i.ToString());
                _htTargetVisuLightMembers.Add(CalculateCrc32(stTemplateX), null);
                _htTargetVisuLightMembers.Add(CalculateCrc32(stTemplateY), null);
            }

            _htTargetVisuLightMembers.Add(CalculateCrc32(POS_X), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POS_Y), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POS_WIDTH), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POS_HEIGHT), null);
            // Entries added through AddElementMember also get a target-setting name. Passing
            // "Frame" as the element list makes IsSupportedTargetVisuLightElementMember treat the
            // member differently for frame elements.
            AddElementMember(CalculateCrc32(CENTER_X), "Frame", "center-x");
            AddElementMember(CalculateCrc32(CENTER_Y), "Frame", "center-y");
            AddElementMember(CalculateCrc32(NORMAL_FILL_COLOR), null, "colors_normal_state_fill_color");
            AddElementMember(CalculateCrc32(NORMAL_FRAME_COLOR), null, "colors_normal_state_frame_color");
            AddElementMember(CalculateCrc32(ALARM_FILL_COLOR), null, "colors_alarm_state_fill_color");
            AddElementMember(CalculateCrc32(ALARM_FRAME_COLOR), null, "colors_alarm_state_frame_color");
            AddElementMember(CalculateCrc32(NORMAL_FRAME_COLOR2), "Frame", "colors_color");
            AddElementMember(CalculateCrc32(ALARM_FRAME_COLOR2), "Frame", "colors_alarm_color");
            AddElementMember(CalculateCrc32(LINE_WIDTH), "Frame", "element-look-line-width");
            AddElementMember(CalculateCrc32(FILL_FLAGS), "Frame", "element-look-fill-attributes");
            AddElementMember(CalculateCrc32(FRAME_FLAGS), "Frame", "element-look-line-style");
            AddElementMember(CalculateCrc32(HOR_ALIGN), "Frame", "text-properties-horizontal-alignment");
            AddElementMember(CalculateCrc32(VERT_ALIGN), "Frame", "text-properties-vertical-alignment");
            AddElementMember(CalculateCrc32(FONT), "Frame", "text-properties-font");
            AddElementMember(CalculateCrc32(TEXT), "Frame", "texts-text");
            // The tooltip is added with no settings mapping, so restriction tables never apply to
            // it; the dedicated tooltip branch decides instead.
            _tooltipCrC = CalculateCrc32(TOOLTIP);
            _htTargetVisuLightMembers.Add(_tooltipCrC, null); // nearly identical to Text!
            AddElementMember(CalculateCrc32(MOVE_X), "Frame", "absolute-movement-x");
            AddElementMember(CalculateCrc32(MOVE_Y), "Frame", "absolute-movement-y");
            AddElementMember(CalculateCrc32(ROTATE), "Frame", "absolute-movement-rotation");
            AddElementMember(CalculateCrc32(SCALE), "Frame", "absolute-movement-scaling");
            AddElementMember(CalculateCrc32(MOVE_TL_X), "Frame", "relative-movement-top-left-x");
            AddElementMember(CalculateCrc32(MOVE_TL_Y), "Frame", "relative-movement-top-left-y");
            AddElementMember(CalculateCrc32(MOVE_BR_X), "Frame", "relative-movement-bottom-right-x");
            AddElementMember(CalculateCrc32(MOVE_BR_Y), "Frame", "relative-movement-bottom-right-y");
            AddElementMember(CalculateCrc32(TEXT_VAR), "Frame", "text-variables-text-variable");
            AddElementMember(CalculateCrc32(FONT_PROP_FLAGS), "Frame", "font_variables_flags");
            AddElementMember(CalculateCrc32(FONT_PROP_COLOR), "Frame", "font_variables_color");
            AddElementMember(CalculateCrc32(COLOR_VAR_TOGGLE), "Frame", "color_variables_toggle_color");
            AddElementMember(CalculateCrc32(COLOR_VAR_NORMAL_FRAME_COLOR), "Frame", "color_variables_normal_state_frame_color");
            AddElementMember(CalculateCrc32(COLOR_VAR_NORMAL_FILL_COLOR), "Frame", "color_variables_normal_state_fill_color");
            AddElementMember(CalculateCrc32(COLOR_VAR_ALARM_FRAME_COLOR), "Frame", "color_variables_alarm_state_frame_color");
            AddElementMember(CalculateCrc32(COLOR_VAR_ALARM_FILL_COLOR), "Frame", "color_variables_alarm_state_fill_color");
            AddElementMember(CalculateCrc32(INVISIBLE), null, "state_variables_invisible");
            _htTargetVisuLightMembers.Add(CalculateCrc32(POLY_POINTS), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POINT_TEMPLATE_X), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(POINT_TEMPLATE_Y), null);
            // Registers point indices 0 through 999, giving 2000 concrete entries. A line-style
            // point member with index 1000 or above is not in the table, so
            // IsSupportedTargetVisuLightElementMember returns false for it.
            for (int i = 0; i < 1000; i++)
            {
                String stTemplateX = POINT_TEMPLATE_X.Replace("INDEX", i.ToString());
                String stTemplateY = POINT_TEMPLATE_Y.Replace("INDEX", i.ToString());
                _htTargetVisuLightMembers.Add(CalculateCrc32(stTemplateX), null);
                _htTargetVisuLightMembers.Add(CalculateCrc32(stTemplateY), null);
            }
            AddElementMember(CalculateCrc32(ROTATE_INTERIOR), null, "absolute-movement-interior-rotation");
            AddElementMember(CalculateCrc32(DYNAMIC_POINT_ARR), null, "dynamic-points-array-of-points");
            AddElementMember(CalculateCrc32(DYNAMIC_POINT_COUNT), null, "dynamic-points-number-of-points");
            AddElementMember(CalculateCrc32(SHOW_FRAME), null, "show-frame");
            AddElementMember(CalculateCrc32(STATIC_ID), null, "static-id");
            AddElementMember(CalculateCrc32(BITMAP_ID_VAR), null, "bitmap-id-variable");
            // Reference slots 0 to 99 of the reference path are registered without any element
            // restriction.
            for (int i = 0; i < 100; i++)
            {
                String stTemplate = FRAME_REF_TEMPLATE.Replace("INDEX", i.ToString());
                _htTargetVisuLightMembers.Add(CalculateCrc32(stTemplate), null);
            }
            AddElementMember(CalculateCrc32(FRAME_SWITCH_VAR), null, "switch-frame-variable");
            _htTargetVisuLightMembers.Add(CalculateCrc32(TEXT_ID), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(STATIC_ELEMENT_MEMBER), null);
            _htTargetVisuLightMembers.Add(CalculateCrc32(ISOTROPIC_TYPE), null);
        }

        /// <summary>
        /// Adds the same checksum to both tables. A duplicate id throws from the first Add and so
        /// leaves the second table untouched.
        /// </summary>
        private static void AddElementMember(long lId, String stElements, String stTargetSetting)
        {
            _htTargetVisuLightMembers.Add(lId, stElements);
            _TargetSettingsMapping.Add(lId, stTargetSetting);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Widens or narrows any boxed numeric type to int by exact type match, not by
        /// convertibility. Floating values are truncated toward zero, so 2.7 becomes 2. A boxed
        /// string such as "10" is not numeric here and ends in the exception below.
        /// </summary>
        private static int GetAsInt(object objValue)
        {
            Debug.Assert(objValue != null);
            if (objValue.GetType() == typeof(Byte))
                return (Byte)objValue;
            else if (objValue.GetType() == typeof(SByte))
                return (SByte)objValue;
            else if (objValue.GetType() == typeof(UInt16))
                return (UInt16)objValue;
            else if (objValue.GetType() == typeof(Int16))
                return (Int16)objValue;
            else if (objValue.GetType() == typeof(UInt32))
                return (Int32)((UInt32)objValue);
            else if (objValue.GetType() == typeof(Int32))
                return (Int32)objValue;
            else if (objValue.GetType() == typeof(UInt64))
                return (Int32)((UInt64)objValue);
            else if (objValue.GetType() == typeof(Int64))
                return (Int32)((long)objValue);
            else if (objValue.GetType() == typeof(Single))
                return (Int32)((Single)objValue);
            else if (objValue.GetType() == typeof(Double))
                return (Int32)((Double)objValue);
            // Reached for any type not listed above, including bool, decimal and string; callers
            // such as the rectangle branch of GenerateElementSpecific surface this as an
            // InvalidCastException.
            throw new System.InvalidCastException("TypeSafeInteger.AsInt: Invalid object type");
        }

        /// <summary>
        /// Computes the checksum that keys both lookup tables. Each character is cast to a byte,
        /// keeping only its low 8 bits, so characters above U+00FF lose their high byte. All
        /// constant paths in this class use only ASCII characters.
        /// </summary>
        private static long CalculateCrc32(string st)
        {
            byte[] bytes = new byte[st.Length];
            System.Diagnostics.Debug.Assert(st != null);
            PELTELOR.ElreVia.Compression.Checksums.Crc32 crc = new PELTELOR.ElreVia.Compression.Checksums.Crc32();
            char[] chars = st.ToCharArray();
            int i;
            for (i = 0; i < st.Length; i++)
                bytes[i] = (byte)chars[i];
            int uiLength = st.Length;
            crc.Update(bytes, 0, uiLength);
            return crc.Value;
        }

        /// <summary>
        /// Resolves the element kind used by the generators. When the static type member exists,
        /// its value is mapped, so VISU_ST_CIRCLE gives "Ellipse". An unmapped value gives an empty
        /// string, which matches no branch in GenerateElementSpecific. Without that member,
        /// ElementName is returned as it stands, for example "Image" or "Frame".
        /// </summary>
        private static String GetElementNameHelp(PELTELOR.ElreVia.VisualElem.IVisualElem ive)
        {
            String stResult = String.Empty;
            IVisualElemMember ivemType = ive.GetVisualElemMember(STATICTYPE);
            if (ivemType != null && ivemType.Value != null)
            {
                String stValue = ivemType.Value.ToString();
                if (stValue == "VISU_ST_RECTANGLE")
                    stResult = "Rectangle";
                else if (stValue == "VISU_ST_CIRCLE")
                    stResult = "Ellipse";
                else if (stValue == "VISU_ST_LINE")
                    stResult = "Line";
                else if (stValue == "VISU_PT_POLYGON")
                    stResult = "Polygon";
                else if (stValue == "VISU_PT_POLYLINE")
                    stResult = "Polyline";
            }
            else
            {
                stResult = ive.ElementName;
            }
            return stResult;
        }

        /// <summary>
        /// A member counts as set only when it exists and its value's text is non-empty. An empty
        /// expression string is therefore treated exactly like an absent member by every generator.
        /// </summary>
        private static bool MemberHasValue(IVisualElemMember ivem)
        {
            if (ivem == null || String.IsNullOrEmpty(ivem.Value.ToString()))
                return false;
            return true;
        }

        /// <summary>
        /// Converts the supported color representations to a 32-bit value for hex literals. A list
        /// uses only its first entry. A named style color takes the style's color when the style
        /// has a NamedColor entry for it, otherwise its fallback. Parsing is decimal, and
        /// UInt32.TryParse writes 0 on failure, so "255" gives 255 but "red" gives 0.
        /// </summary>
        private static UInt32 GetStaticColor(Object colorValue)
        {
            Debug.Assert(colorValue != null);
            UInt32 uiResult = UInt32.MaxValue;
            if (colorValue is System.Collections.ArrayList)
            {
                System.Collections.ArrayList al = (System.Collections.ArrayList)colorValue;
                if (al[0] is INamedStyleColor)
                {
                    INamedStyleColor nsc = (INamedStyleColor)al[0];
                    if (_style != null)
                    {
                        IVisualizationStyleEntry styleEntry = null;
                        // The style entry is used only when its type is NamedColor. Any other
                        // entry type, or a missing entry, falls through to the fallback value
                        // below.
                        if (_style.TryGetEntry(nsc.CanonicalName, out styleEntry)
                            && styleEntry.Type == VisualizationStyleEntryType.NamedColor)
                        {
                            System.Drawing.Color color = (System.Drawing.Color)styleEntry.Value;
                            // ToArgb packs alpha, red, green and blue into one int; the cast keeps
                            // the bit pattern, so opaque white becomes 0xFFFFFFFF.
                            return (UInt32)color.ToArgb();
                        }
                    }
                    UInt32.TryParse(nsc.FallbackValue.ToString(), out uiResult);
                }
                else
                {
                    UInt32.TryParse(al[0].ToString(), out uiResult);
                }
            }
            else if (colorValue is INamedStyleColor)
            {
                INamedStyleColor nsc = (INamedStyleColor)colorValue;
                // A bare named color, unlike one wrapped in a list, never consults the style and
                // always uses its fallback value.
                UInt32.TryParse(nsc.FallbackValue.ToString(), out uiResult);
            }
            else if (colorValue is System.Drawing.Color)
            {
                int iValue = ((System.Drawing.Color)colorValue).ToArgb();
                uiResult = (UInt32)iValue;
            }
            else
            {
                UInt32.TryParse(colorValue.ToString(), out uiResult);
            }
            return uiResult;
        }

        /// <summary>
        /// Returns either an empty list or exactly five entries: name, size, converted style, a
        /// constant 0 and a hex color literal. GenerateSetFont relies on the count of five, and any
        /// value that is not a list whose first entry is a font description yields the empty list,
        /// so no font is emitted.
        /// </summary>
        private static System.Collections.ArrayList GetStaticFont(IVisualElemMember vem)
        {
            System.Collections.ArrayList alResult = new System.Collections.ArrayList();
            if (vem.Value != null && vem.Value is System.Collections.ArrayList)
            {
                System.Collections.ArrayList alFontValues = (System.Collections.ArrayList)vem.Value;
                IFontDescription fd = alFontValues[0] as IFontDescription;
                if (fd != null)
                {
                    alResult.Add(fd.Name);
                    alResult.Add(fd.Size);
                    alResult.Add(Utilities.ConvertFontStyle(fd.Style));
                    alResult.Add(0);
                    UInt32 value = GetStaticColor(fd.Color);
                    // Forces the alpha byte to fully opaque. For example, 0x00FF0000 becomes
                    // 0xFF000000 OR 0x00FF0000 = 0xFFFF0000 and is written as 16#FFFF0000; with
                    // the top byte set, the X2 format always prints eight digits.
                    value |= 0xFF000000;
                    string number = "16#" + String.Format("{0:X2}", value);
                    alResult.Add(number);
                }
            }
            return alResult;
        }

        private static String PositionPragma(IVisualElemMember ivem)
        {
            VisualSourcePosition vsp = (VisualSourcePosition)_basePos.Clone();
            ITypeNode tn = _typeNodeHelper.GetTypeNodeFromCRCId(ivem.Id);
            Debug.Assert(tn != null);
            vsp.TypeNodeId = tn.IdNumber;
            return vsp.PositionPragma;
        }

        /// <summary>
        /// Exact, case-sensitive match against seven element names; a name such as "rectangle" is
        /// rejected.
        /// </summary>
        public static bool IsSupportedTargetVisuLightElement(String stElementName)
        {
            if (stElementName == "Rectangle" || stElementName == "Ellipse" || stElementName == "Line" ||
                stElementName == "Polygon" || stElementName == "Polyline" || stElementName == "Image" || stElementName == "Frame")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up a member by its checksum and returns a decision. The frame references entry,
        /// the tooltip, entries in the optional restriction table and entries in the default table
        /// are checked in that order, and the first one that applies decides the result. The
        /// hashing cost of CalculateCrc32 is paid again for each constant compared below on every
        /// call.
        /// </summary>
        public static bool IsSupportedTargetVisuLightElementMember(IVisualElem elem, long Id, bool bForPropertyView, System.Collections.Hashtable htOptionalTargetRestrictions)
        {
            // Do not show References, they shall not be modified by the user
            if (elem.ElementName == "Frame" && Id == CalculateCrc32("m_References"))
                return true;

            // Anything not registered in the constructor is rejected at once, before restrictions
            // or defaults are consulted.
            if (!_htTargetVisuLightMembers.ContainsKey(Id))
                return false;

            // ToolTip is part of Text
            if (_tooltipCrC == Id)
            {
                // In the property view the tooltip is always false. Elsewhere it is true only
                // while the tooltip member is missing or empty. The value is cast directly to
                // String, so a non-string value throws InvalidCastException.
                if (bForPropertyView)
                    return false;

                IVisualElemMember ivemToolTip = elem.GetVisualElemMember(TOOLTIP);
                if (ivemToolTip == null || ivemToolTip.Value == null || String.IsNullOrEmpty((String)ivemToolTip.Value))
                    return true;
                else
                    return false;
            }

            // Use resource file value if set
            Object value = null;
            // A restriction table overrides the defaults only when it holds a string under this
            // member's setting name. A missing key or a non-string value falls through to the
            // default table below.
            if (htOptionalTargetRestrictions != null)
            {
                Object valueTargetSetting = _TargetSettingsMapping[Id];
                if (valueTargetSetting != null && valueTargetSetting is String)
                {
                    value = htOptionalTargetRestrictions[valueTargetSetting];
                    if (value != null && value is String)
                    {
                        String stValueString = (String)value;
                        // The text "null" in any letter case yields false regardless of element.
                        // Any other string yields false when it contains the element name and true
                        // otherwise.
                        if (stValueString.ToLowerInvariant().Equals("null"))
                        {
                            return false;
                        }
                        else
                        {
                            // This is a substring test, so a restriction string "Rectangle,Line"
                            // matches element "Line", and it would also match any element name
                            // that is merely part of a listed name.
                            if (stValueString.Contains(elem.ElementName))
                                return false;
                            else
                                return true;
                        }
                    }
                }
            }

            // Use default value
            value = _htTargetVisuLightMembers[Id];
            // With no stored element list the member is accepted. With a list (the constructor
            // only ever stores "Frame") it is accepted for every element whose name is not
            // contained in that list.
            if (value == null)  // no restriction at all
            {
                return true;
            }
            if (!value.ToString().Contains(elem.ElementName))
            {
                return true;
            }

            // Only frame elements reach here with a non-null default list. The listed look and
            // position members return true outside the property view. Every other listed member
            // falls through to false.
            if (elem.ElementName == "Frame")
            {
                if (Id == CalculateCrc32(NORMAL_FRAME_COLOR2) || Id == CalculateCrc32(ALARM_FRAME_COLOR2) ||
                    Id == CalculateCrc32(CENTER_X) || Id == CalculateCrc32(CENTER_Y) ||
                    Id == CalculateCrc32(LINE_WIDTH) || Id == CalculateCrc32(FILL_FLAGS) ||
                    Id == CalculateCrc32(FRAME_FLAGS) || Id == CalculateCrc32(HOR_ALIGN) ||
                    Id == CalculateCrc32(VERT_ALIGN) || Id == CalculateCrc32(FONT))
                {
                    if (!bForPropertyView)
                        return true; // do not show for Reference
                }
                // The frame's own static text returns true only while empty. The value is cast
                // directly to String, as in the tooltip branch.
                if (Id == CalculateCrc32(TEXT))
                {
                    IVisualElemMember ivemText = elem.GetVisualElemMember(TEXT);
                    if (ivemText == null || ivemText.Value == null || String.IsNullOrEmpty((String)ivemText.Value))
                        return true; // do not show for Reference
                }
            }

            return false;
        }

        /// <summary>
        /// Walks from the object's parent up to the root and remembers every ancestor that is an
        /// application object. The last one recorded, the outermost application, is returned. The
        /// starting object itself is never tested, and Guid.Empty is returned when no ancestor is
        /// an application.
        /// </summary>
        public static Guid GetApplicationGuid(IMetaObjectStub mos)
        {
            Guid appGuid = Guid.Empty;
            IMetaObjectStub mosParent = mos;
            while (mosParent.ParentObjectGuid != Guid.Empty)
            {
                mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(mosParent.ProjectHandle, mosParent.ParentObjectGuid);
                // The assignment is not followed by a break, so an application nested inside
                // another application is overwritten by the outer one.
                if(typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mosParent.ObjectType))
                {
                    appGuid = mosParent.ObjectGuid;
                }
            }
            return appGuid;
        }

        /// <summary>
        /// Scans every object in the primary project, resolving each stub's ancestry, so the cost
        /// grows with project size times nesting depth. Passing Guid.Empty selects visualizations
        /// that have no application ancestor at all.
        /// </summary>
        public static IMetaObjectStub[] GetAllAppVisualizationStubs(Guid appGuid)
        {
            int iHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] arrGuids = SystemInstances.ObjectMgr.GetAllObjects(iHandle);
            List<IMetaObjectStub> list = new List<IMetaObjectStub>();
            foreach (Guid guid in arrGuids)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iHandle, guid);
                if(typeof(VisualObject).IsAssignableFrom(mos.ObjectType) && GetApplicationGuid(mos) == appGuid)
                {
                    list.Add(mos);
                }
            }
            return list.ToArray();
        }
        #endregion

        #region Code Generation Elements
        /// <summary>
        /// Entry point for one element. It first stores the element id, a type-node helper for the
        /// tree, the element's base compile position and the style in static fields, because
        /// PositionPragma and GetStaticColor read them. The three point-count references are passed
        /// through to GenerateElementSpecific, which raises the polygon and polyline maxima.
        /// </summary>
        public static void GenerateCode(StringBuilder sb, StringBuilder sbErrors, IVisualElem ive, VisualElemIndexOrID ElementIndexOrID, ITypeNodeTree tntree, IMetaObject mo, IVisualizationStyle style, ref Int32 iMaxNumOfPolygonPoints, ref Int32 iMaxNumOfPolylinePoints, ref Int32 iMaxNumOfPolyPoints)
        {
            _ElementIndexOrID = ElementIndexOrID;
            _typeNodeHelper = new VisualElemMemberIDToTypeNodeHelper(tntree);
            _basePos = VisualSourcePosition.GetCompilePositionForElement(_ElementIndexOrID);
            _style = style;
            IVisualElemMember ivem = ive.GetVisualElemMember(INVISIBLE);
            // When an invisibility expression is set, all of the element's drawing code is wrapped
            // so it runs only while that expression is false at runtime.
            if (ivem != null && !String.IsNullOrEmpty(ivem.Value.ToString()))
                sb.AppendLine(String.Format("{0}IF NOT {1} THEN", PositionPragma(ivem), ivem.Value.ToString()));

            // Line and fill go before the font, and both go before drawing, so the drawing calls
            // use the settings just emitted or cached from earlier elements.
            GenerateSetFillSetLine(sb, ive);
            GenerateSetFont(sb, ive);
            GenerateElementSpecific(sb, sbErrors, ive, mo, ref iMaxNumOfPolygonPoints, ref iMaxNumOfPolylinePoints, ref iMaxNumOfPolyPoints);

            // Settings emitted inside the IF may not have run at runtime, so all caches, including
            // the font, are cleared. The next element then writes its own settings instead of
            // assuming these.
            if (ivem != null && !String.IsNullOrEmpty(ivem.Value.ToString()))
            {
                sb.AppendLine("END_IF");
                ResetStaticState();
                s_LastFont = null;
            }
        }

        /// <summary>
        /// Writes the absolute movement setup and its Execute call into the given builder and
        /// reports whether any movement member is set. The caller appends the builder only on true.
        /// Interior rotation counts only for polygons and polylines. iPointCount is used only when
        /// a polygon or polyline has no dynamic point variables.
        /// </summary>
        private static bool GenerateAbsoluteAnimation(StringBuilder sb, IVisualElem ive, int iPointCount)
        {
            IVisualElemMember ivemMoveX = ive.GetVisualElemMember(MOVE_X);
            IVisualElemMember ivemMoveY = ive.GetVisualElemMember(MOVE_Y);
            IVisualElemMember ivemScale = ive.GetVisualElemMember(SCALE);
            IVisualElemMember ivemRotate = ive.GetVisualElemMember(ROTATE);
            IVisualElemMember ivemRotateInt = ive.GetVisualElemMember(ROTATE_INTERIOR);
            IVisualElemMember ivemCenterX = ive.GetVisualElemMember(CENTER_X);
            IVisualElemMember ivemCenterY = ive.GetVisualElemMember(CENTER_Y);
            if (MemberHasValue(ivemMoveX) || MemberHasValue(ivemMoveY) || MemberHasValue(ivemScale) || MemberHasValue(ivemRotate)
                || (MemberHasValue(ivemRotateInt) && (GetElementNameHelp(ive) == "Polygon" || GetElementNameHelp(ive) == "Polyline")))
            {
                if (MemberHasValue(ivemMoveX))
                    sb.AppendLine(String.Format("{0}TVL.g_moveAbsoluteData.MoveBy.iX := ANY_TO_INT({1});", PositionPragma(ivemMoveX), ivemMoveX.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveAbsoluteData.MoveBy.iX := 0;");
                if (MemberHasValue(ivemMoveY))
                    sb.AppendLine(String.Format("{0}TVL.g_moveAbsoluteData.MoveBy.iY := ANY_TO_INT({1});", PositionPragma(ivemMoveY), ivemMoveY.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveAbsoluteData.MoveBy.iY := 0;");
                // Unset members get neutral values, so a lone rotation still sends zero movement
                // and TVL.SCALEBASE scaling instead of leftovers from a previous element.
                if (MemberHasValue(ivemScale))
                    sb.AppendLine(String.Format("{0}TVL.g_moveAbsoluteData.ScaleBy := ANY_TO_INT({1});", PositionPragma(ivemScale), ivemScale.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveAbsoluteData.ScaleBy := TVL.SCALEBASE;");
                if (MemberHasValue(ivemRotate))
                    sb.AppendLine(String.Format("{0}TVL.g_moveAbsoluteData.RotateBy := ANY_TO_INT({1});", PositionPragma(ivemRotate), ivemRotate.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveAbsoluteData.RotateBy := 0;");
                if (MemberHasValue(ivemRotateInt) && (GetElementNameHelp(ive) == "Polygon" || GetElementNameHelp(ive) == "Polyline"))
                    sb.AppendLine(String.Format("{0}TVL.g_moveAbsoluteData.RotateInteriorBy := ANY_TO_INT({1});", PositionPragma(ivemRotateInt), ivemRotateInt.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveAbsoluteData.RotateInteriorBy := 0;");
                Debug.Assert(ivemCenterX != null && ivemCenterY != null);
                sb.AppendLine(String.Format("TVL.g_center.iX := {0};", ivemCenterX.Value.ToString()));
                sb.AppendLine(String.Format("TVL.g_center.iY := {0};", ivemCenterY.Value.ToString()));
                // Polygons and polylines move either the dynamic point array, given with its count
                // variable, or the shared VISU_PRG.pointArr filled with iPointCount static points.
                // Every other element moves the two corners held in TVL.g_animateRect.
                if (GetElementNameHelp(ive) == "Polygon" || GetElementNameHelp(ive) == "Polyline")
                {
                    IVisualElemMember ivemDynPoints = ive.GetVisualElemMember(TargetVisuLightHelper.DYNAMIC_POINT_ARR);
                    IVisualElemMember ivemDynCount = ive.GetVisualElemMember(TargetVisuLightHelper.DYNAMIC_POINT_COUNT);
                    if (MemberHasValue(ivemDynPoints) && MemberHasValue(ivemDynCount))
                        sb.AppendLine(String.Format("{0}TVL.g_moveAbsolute.Execute(TVL.g_moveAbsoluteData, {1}, {2}, ADR(TVL.g_center));",
                            PositionPragma(ivemDynPoints), ivemDynCount.Value.ToString(), ivemDynPoints.Value.ToString()));
                    else
                        sb.AppendLine(String.Format("TVL.g_moveAbsolute.Execute(TVL.g_moveAbsoluteData, {0}, ADR(VISU_PRG.pointArr), ADR(TVL.g_center));", iPointCount));
                }
                else
                    sb.AppendLine("TVL.g_moveAbsolute.Execute(TVL.g_moveAbsoluteData, 2, ADR(TVL.g_animateRect), ADR(TVL.g_center));");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Emits relative corner movement for rectangle-like elements and returns whether any of
        /// the four offsets is set. Unset offsets become 0. The animated rectangle must already
        /// hold the element's corners before this code runs at runtime.
        /// </summary>
        private static bool GenerateRelativeAnimation(StringBuilder sb, IVisualElem ive)
        {
            IVisualElemMember ivemTopLeftX = ive.GetVisualElemMember(MOVE_TL_X);
            IVisualElemMember ivemTopLeftY = ive.GetVisualElemMember(MOVE_TL_Y);
            IVisualElemMember ivemBottomRightX = ive.GetVisualElemMember(MOVE_BR_X);
            IVisualElemMember ivemBottomRightY = ive.GetVisualElemMember(MOVE_BR_Y);
            if (MemberHasValue(ivemTopLeftX) || MemberHasValue(ivemTopLeftY) || MemberHasValue(ivemBottomRightX) || MemberHasValue(ivemBottomRightY))
            {
                if (MemberHasValue(ivemTopLeftX))
                    sb.AppendLine(String.Format("{0}TVL.g_moveTopLeftBy.iX := ANY_TO_INT({1});", PositionPragma(ivemTopLeftX), ivemTopLeftX.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveTopLeftBy.iX := 0;");
                if (MemberHasValue(ivemTopLeftY))
                    sb.AppendLine(String.Format("{0}TVL.g_moveTopLeftBy.iY := ANY_TO_INT({1});", PositionPragma(ivemTopLeftY), ivemTopLeftY.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveTopLeftBy.iY := 0;");
                if (MemberHasValue(ivemBottomRightX))
                    sb.AppendLine(String.Format("{0}TVL.g_moveBottomRightBy.iX := ANY_TO_INT({1});", PositionPragma(ivemBottomRightX), ivemBottomRightX.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveBottomRightBy.iX := 0;");
                if (MemberHasValue(ivemBottomRightY))
                    sb.AppendLine(String.Format("{0}TVL.g_moveBottomRightBy.iY := ANY_TO_INT({1});", PositionPragma(ivemBottomRightY), ivemBottomRightY.Value.ToString()));
                else
                    sb.AppendLine("TVL.g_moveBottomRightBy.iY := 0;");
                // The two corners are expanded into TVL.g_paintRect, moved there, and then copied
                // back: element 0 becomes the top-left and element 2 the bottom-right of
                // TVL.g_animateRect.
                sb.AppendLine("TVL.SetPaintRectangle(TVL.g_animateRect.ptTopLeft, TVL.g_animateRect.ptBottomRight, ADR(TVL.g_paintRect));");
                sb.AppendLine("TVL.g_moveRelative.Execute(TVL.g_moveTopLeftBy, TVL.g_moveBottomRightBy, TVL.g_paintRect);");
                sb.AppendLine("TVL.g_animateRect.ptTopLeft := TVL.g_paintRect.m_Points[0];");
                sb.AppendLine("TVL.g_animateRect.ptBottomRight := TVL.g_paintRect.m_Points[2];");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Emits text drawing for the element inside the given area expressions; nothing is written
        /// when the element text is empty. The coordinate arguments are pasted verbatim, so callers
        /// may pass either literals or runtime expressions.
        /// </summary>
        public static void GenerateText(StringBuilder sb, IVisualElem ive, String stX, String stY, String stWidth, String stHeight)
        {
            if (!String.IsNullOrEmpty(ive.Text))
            {
                String stFormat = "TVL.TF_HCENTER OR TVL.TF_VCENTER";
                IVisualElemMember ivemHA = ive.GetVisualElemMember(HOR_ALIGN);
                IVisualElemMember ivemVA = ive.GetVisualElemMember(VERT_ALIGN);
                IVisualElemMember ivemText = ive.GetVisualElemMember(TEXT_VAR);
                // The default centers both ways. When either alignment member exists, each side
                // takes that member's value or its centered default, so a horizontal value of LEFT
                // alone gives "TVL.TF_LEFT OR TVL.TF_VCENTER".
                if (ivemHA != null || ivemVA != null)
                {
                    if (ivemHA != null)
                        stFormat = "TVL.TF_" + ivemHA.Value.ToString();
                    else
                        stFormat = "TVL.TF_HCENTER";
                    stFormat += " OR ";
                    if (ivemVA != null)
                        stFormat += "TVL.TF_" + ivemVA.Value.ToString();
                    else
                        stFormat += "TVL.TF_VCENTER";
                }

                String stText = ive.Text;
                
                // A text variable is formatted into the text only when the text does not start
                // with %t. Date/time texts take the FormatDateTime path below, and the variable is
                // then ignored.
                if (MemberHasValue(ivemText) && !stText.StartsWith("%t"))
                {
                    if (stText.Contains("%s"))
                    {
                        sb.AppendLine(String.Format("{0}{{IF NOT (hastype(variable:{1}, {2}, FALSE))}}", PositionPragma(ivemText), ivemText.Value.ToString(), "STRING"));
                        sb.AppendLine(String.Format("TVL.g_stHelp2 := ANY_TO_STRING({0});", ivemText.Value.ToString()));
                        sb.AppendLine("{ELSE}");
                        sb.AppendLine(String.Format("TVL.g_stHelp2 := {0};", ivemText.Value.ToString()));
                        sb.AppendLine("{END_IF}");
                        // Formatting writes into TVL.g_stHelp with a declared capacity of 255. The
                        // format text is masked so it stays valid inside the single-quoted
                        // literal.
                        sb.AppendLine(String.Format("TVL.Printf(cbpResult := ADR(TVL.g_stHelp), uiResultCapacity := 255, cbpFormat := ADR('{0}'), pValue := ADR(TVL.g_stHelp2), typeClass := __TYPEOF(TVL.g_stHelp2));", Utilities.MaskIecEscapeCharacters(stText)));
                    }
                    else
                        sb.AppendLine(String.Format("TVL.Printf(cbpResult := ADR(TVL.g_stHelp), uiResultCapacity := 255, cbpFormat := ADR('{0}'), pValue := ADR({1}), typeClass := __TYPEOF({1}));", Utilities.MaskIecEscapeCharacters(stText), ivemText.Value.ToString()));
                    sb.AppendLine(String.Format("TVL.DrawText(hDisplayContext := hDisplayContext, {0}, {1}, {2}, {3}, ADR(TVL.g_stHelp), udiDrawFlags := {4});",
                        stX, stY, stWidth, stHeight, stFormat));
                }
                else
                {
                    // Text starting with %t is passed as a date/time format and drawn from the
                    // shared TVL.g_stHelp buffer. Any other text is drawn as a masked literal
                    // directly.
                    if (stText.StartsWith("%t"))
                    {
                        String stMasked = Utilities.MaskIecEscapeCharacters(stText);
                        sb.AppendLine(String.Format("TVL.FormatDateTime(cbpResult := ADR(TVL.g_stHelp), uiResultCapacity := 255, cbpFormat := ADR('{0}'));", stMasked));
                        sb.AppendLine(String.Format("TVL.DrawText(hDisplayContext := hDisplayContext, {0}, {1}, {2}, {3}, ADR(TVL.g_stHelp), udiDrawFlags := {4});",
                            stX, stY, stWidth, stHeight, stFormat));
                    }
                    else
                    {
                        // The text is masked so it fits into the string literal
                        sb.AppendLine(String.Format("TVL.DrawText(hDisplayContext := hDisplayContext, {0}, {1}, {2}, {3}, ADR('{4}'), udiDrawFlags := {5});", 
                            stX, stY, stWidth, stHeight, Utilities.MaskIecEscapeCharacters(ive.Text), stFormat));
                    }
                }
            }
        }

        public static void GenerateElementSpecific(StringBuilder sb, StringBuilder sbErrors, IVisualElem ive, IMetaObject mo, ref Int32 iMaxNumOfPolygonPoints, ref Int32 iMaxNumOfPolylinePoints, ref Int32 iMaxNumOfPolyPoints)
        {
            int iHandle = 0;
            Guid objectGuid = Guid.Empty;
            IVisualElemMember ivemType = ive.GetVisualElemMember(TargetVisuLightHelper.STATICTYPE);
            // These four kinds share one box given by position X, Y, width and height, and all
            // four members must exist.
            if (GetElementNameHelp(ive) == "Rectangle" || GetElementNameHelp(ive) == "Ellipse" ||
                GetElementNameHelp(ive) == "Line" || GetElementNameHelp(ive) == "Image")
            {
                IVisualElemMember ivemX = ive.GetVisualElemMember(TargetVisuLightHelper.POS_X);
                IVisualElemMember ivemY = ive.GetVisualElemMember(TargetVisuLightHelper.POS_Y);
                IVisualElemMember ivemW = ive.GetVisualElemMember(TargetVisuLightHelper.POS_WIDTH);
                IVisualElemMember ivemH = ive.GetVisualElemMember(TargetVisuLightHelper.POS_HEIGHT);
                IVisualElemMember ivemCenterX = ive.GetVisualElemMember(TargetVisuLightHelper.CENTER_X);
                IVisualElemMember ivemCenterY = ive.GetVisualElemMember(TargetVisuLightHelper.CENTER_Y);
                Debug.Assert(ivemX != null && ivemY != null && ivemW != null && ivemH != null);
                String stX = ivemX.Value.ToString();
                String stY = ivemY.Value.ToString();
                String stW = ivemW.Value.ToString();
                String stH = ivemH.Value.ToString();
                StringBuilder sbHelp = new StringBuilder(2000);
                // Animation code is collected in sbHelp first, because the corner setup must be
                // emitted before it but is only needed when some animation exists. The relative
                // call is on the left of ||, so it still runs when the absolute call has already
                // returned true.
                bool bAnimated = GenerateAbsoluteAnimation(sbHelp, ive, 0);
                bAnimated = GenerateRelativeAnimation(sbHelp, ive) || bAnimated;
                if (bAnimated)
                {
                    sb.AppendLine(String.Format("TVL.g_animateRect.ptTopLeft.iX := {0};", ivemX.Value.ToString()));
                    sb.AppendLine(String.Format("TVL.g_animateRect.ptTopLeft.iY := {0};", ivemY.Value.ToString()));
                    // The bottom-right corner is added up now, during generation. X=10 and W=50
                    // give 60 as a literal. It therefore needs numeric member values; a string
                    // value makes GetAsInt throw.
                    sb.AppendLine(String.Format("TVL.g_animateRect.ptBottomRight.iX := {0};", GetAsInt(ivemX.Value) + GetAsInt(ivemW.Value)));
                    sb.AppendLine(String.Format("TVL.g_animateRect.ptBottomRight.iY := {0};", GetAsInt(ivemY.Value) + GetAsInt(ivemH.Value)));
                    sb.AppendLine(sbHelp.ToString());
                    // Once animated, drawing uses runtime expressions on TVL.g_animateRect instead
                    // of the static literals, so the moved position is what gets drawn.
                    stX = "TVL.g_animateRect.ptTopLeft.iX";
                    stY = "TVL.g_animateRect.ptTopLeft.iY";
                    stW = "TVL.g_animateRect.ptBottomRight.iX - TVL.g_animateRect.ptTopLeft.iX";
                    stH = "TVL.g_animateRect.ptBottomRight.iY - TVL.g_animateRect.ptTopLeft.iY";
                }
                String stRect = "TVL.RectangleType.RT_RECTANGLE";
                if (GetElementNameHelp(ive) == "Ellipse")
                    stRect = "TVL.RectangleType.RT_CIRCLE";
                else if (GetElementNameHelp(ive) == "Line")
                    stRect = "TVL.RectangleType.RT_LINE";

                if(GetElementNameHelp(ive) == "Image")
                {
                    IVisualElemMember ivemStaticID = ive.GetVisualElemMember(TargetVisuLightHelper.STATIC_ID);
                    IVisualElemMember ivemBitmapIDVar = ive.GetVisualElemMember(TargetVisuLightHelper.BITMAP_ID_VAR);
                    IVisualElemMember ivemShowFrame = ive.GetVisualElemMember(TargetVisuLightHelper.SHOW_FRAME);
                    IVisualElemMember ivemIsotropicType = ive.GetVisualElemMember(TargetVisuLightHelper.ISOTROPIC_TYPE);
                    // A scale type other than FIXED only adds a compile error; the bitmap is still
                    // drawn. The value is cast directly to String.
                    if (MemberHasValue(ivemIsotropicType))
                    {
                        if ((String)ivemIsotropicType.Value != "FIXED")
                        {
                            string stErrorMessage = Strings.VisuLightOnlyScaleTypeFixedAllowed_Error;
                            sbErrors.AppendLine(String.Format("{0}{{error '{1}' show_compile}}", PositionPragma(ivemIsotropicType), stErrorMessage));
                        }
                    }
                    if (MemberHasValue(ivemBitmapIDVar))
                    {
                        // A bitmap id variable takes precedence and is passed by address with
                        // positional arguments; otherwise the static id is used.
                        sb.AppendLine(String.Format("TVL.DrawBitmapByID(hDisplayContext := hDisplayContext, {0}, {1}, {2}, {3}, ADR({4}), 0, TVL.BMPF_FIXED);", 
                            stX, stY, stW, stH, ivemBitmapIDVar.Value));
                    }
                    else
                    {
                        // Only the text after the last dot of the static id is used, so
                        // "Pool.Logo" becomes 'Logo'; an id without a dot is used whole.
                        String[] arrStrings = ivemStaticID.Value.ToString().Split('.');
                        sb.AppendLine(String.Format("TVL.DrawBitmapByID(hDisplayContext := hDisplayContext, iX := {0}, iY := {1}, iWidth := {2}, iHeight := {3}, psBitmapID := ADR('{4}'), udiTransparentColor := 0, udiFlags := TVL.BMPF_FIXED);", 
                            stX, stY, stW, stH, arrStrings[arrStrings.Length-1]));
                    }
                    // The optional frame around an image is drawn over the same box, after the
                    // bitmap. The value is cast directly to bool.
                    if (MemberHasValue(ivemShowFrame) && (bool)ivemShowFrame.Value)
                    {
                        sb.AppendLine(String.Format("TVL.DrawRect(hDisplayContext := hDisplayContext, iX := {0}, iY := {1}, iWidth := {2}, iHeight := {3}, eRectType := TVL.RectangleType.RT_RECTANGLE);", stX, stY, stW, stH));
                    }
                }
                else
                    sb.AppendLine(String.Format("TVL.DrawRect(hDisplayContext := hDisplayContext, iX := {0}, iY := {1}, iWidth := {2}, iHeight := {3}, eRectType := {4});", stX, stY, stW, stH, stRect));

                // Text is placed in the final box, which is the animated one when animation code
                // was emitted.
                GenerateText(sb, ive, stX, stY, stW, stH);
            }
            else if (GetElementNameHelp(ive) == "Polygon" || GetElementNameHelp(ive) == "Polyline")
            {
                // Static points are read as consecutive indexed members starting at 0. The walk
                // stops at the first index where either the X or the Y member is missing, so a gap
                // ends the list.
                String stXTemplate = TargetVisuLightHelper.POINT_TEMPLATE_X.Replace("INDEX", "0");
                String stYTemplate = TargetVisuLightHelper.POINT_TEMPLATE_Y.Replace("INDEX", "0");
                Int32 iPointCount = 0;
                IVisualElemMember ivemX = ive.GetVisualElemMember(stXTemplate);
                IVisualElemMember ivemY = ive.GetVisualElemMember(stYTemplate);
                IVisualElemMember ivemDynPoints = ive.GetVisualElemMember(TargetVisuLightHelper.DYNAMIC_POINT_ARR);
                IVisualElemMember ivemDynCount = ive.GetVisualElemMember(TargetVisuLightHelper.DYNAMIC_POINT_COUNT);

                // When both dynamic point variables are set, no static points are copied and
                // iPointCount stays 0.
                if (!(MemberHasValue(ivemDynPoints) && MemberHasValue(ivemDynCount)))
                {
                    // Write static points to the points field
                    while (ivemX != null && ivemY != null)
                    {
                        // Each static point is written into the shared VISU_PRG.pointArr. Its size
                        // comes from the maxima computed for Visu_Prg, not from this loop.
                        sb.AppendLine(String.Format("VISU_PRG.pointArr[{0}].iX := {1};",iPointCount, ivemX.Value.ToString()));
                        sb.AppendLine(String.Format("VISU_PRG.pointArr[{0}].iY := {1};", iPointCount, ivemY.Value.ToString()));
                        iPointCount++;
                        stXTemplate = TargetVisuLightHelper.POINT_TEMPLATE_X.Replace("INDEX", iPointCount.ToString());
                        stYTemplate = TargetVisuLightHelper.POINT_TEMPLATE_Y.Replace("INDEX", iPointCount.ToString());
                        ivemX = ive.GetVisualElemMember(stXTemplate);
                        ivemY = ive.GetVisualElemMember(stYTemplate);
                    }
                }

                StringBuilder sbHelp = new StringBuilder(2000);
                bool bAnimated = GenerateAbsoluteAnimation(sbHelp, ive, iPointCount);
                // With dynamic points and an animation, the runtime code copies at most
                // iMaxNumOfPolyPoints points into VISU_PRG.pointArr. With a count variable of 300
                // and a limit of 256, only 256 are copied.
                if (bAnimated && MemberHasValue(ivemDynPoints) && MemberHasValue(ivemDynCount))
                {
                    sb.AppendLine(String.Format("(* Make a copy of the points if an animation is configured *)"));
                    sb.AppendLine(String.Format("IF {0} > {1} THEN", ivemDynCount.Value.ToString(), iMaxNumOfPolyPoints));
                    sb.AppendLine(String.Format("TVL.g_iMaxPointCount := {0};", iMaxNumOfPolyPoints));
                    sb.AppendLine(String.Format("ELSE"));
                    sb.AppendLine(String.Format("{0}TVL.g_iMaxPointCount := {1};", PositionPragma(ivemDynCount), ivemDynCount.Value.ToString()));
                    sb.AppendLine(String.Format("END_IF"));
                    sb.AppendLine(String.Format("_pPointArr := {0};", ivemDynPoints.Value.ToString()));
                    sb.AppendLine("FOR TVL.g_iHelp := 0 TO TVL.g_iMaxPointCount - 1 DO");
                    sb.AppendLine(String.Format("VISU_PRG.pointArr[TVL.g_iHelp].iX := _pPointArr^[TVL.g_iHelp].iX;"));
                    sb.AppendLine(String.Format("VISU_PRG.pointArr[TVL.g_iHelp].iY := _pPointArr^[TVL.g_iHelp].iY;"));
                    sb.AppendLine("END_FOR");
                }

                // The animation code is appended only after the points it moves have been written
                // or copied.
                if (bAnimated)
                    sb.AppendLine(sbHelp.ToString());
                String stPolyType = String.Empty;
                if (GetElementNameHelp(ive) == "Polygon")
                {
                    stPolyType = "TVL.PolygonType.PT_POLYGON";
                    // The maxima only grow. A dynamic polygon contributes 0 here, so it never
                    // enlarges the array that Visu_Prg declares.
                    iMaxNumOfPolygonPoints = Math.Max(iMaxNumOfPolygonPoints, iPointCount);
                }
                else
                {
                    stPolyType = "TVL.PolygonType.PT_POLYLINE";
                    iMaxNumOfPolylinePoints = Math.Max(iMaxNumOfPolylinePoints, iPointCount);
                }

                // Dynamic points are drawn from the variables with the variable count; static
                // points are drawn from VISU_PRG.pointArr with the count found above.
                if (MemberHasValue(ivemDynPoints) && MemberHasValue(ivemDynCount))
                    sb.AppendLine(String.Format("TVL.DrawPolygon(hDisplayContext := hDisplayContext, iPoints := {0}, pPoints := {1}, ePolygonType := {2});", ivemDynCount.Value.ToString(), ivemDynPoints.Value.ToString(), stPolyType));
                else
                    sb.AppendLine(String.Format("TVL.DrawPolygon(hDisplayContext := hDisplayContext, iPoints := {0}, pPoints := ADR(VISU_PRG.pointArr), ePolygonType := {1});", iPointCount, stPolyType));

                // TVL.g_animateRect is set to the bounding rectangle of the points only when there
                // is text, because only GenerateText reads it here, and GenerateText writes
                // nothing for empty text.
                if (!String.IsNullOrEmpty(ive.Text))
                {
                    if (MemberHasValue(ivemDynPoints) && MemberHasValue(ivemDynCount))
                        sb.AppendLine(String.Format("TVL.g_animateRect := TVL.PointArrayCalcSurroundingSimpleRect(ptPoints := {0}, iPointCount := {1});", ivemDynPoints.Value.ToString(), ivemDynCount.Value.ToString()));
                    else
                        sb.AppendLine(String.Format("TVL.g_animateRect := TVL.PointArrayCalcSurroundingSimpleRect(ptPoints :=  ADR(VISU_PRG.pointArr), iPointCount := {0});", iPointCount));
                }
                GenerateText(sb, ive, "TVL.g_animateRect.ptTopLeft.iX", "TVL.g_animateRect.ptTopLeft.iY", "TVL.g_animateRect.ptBottomRight.iX - TVL.g_animateRect.ptTopLeft.iX", "TVL.g_animateRect.ptBottomRight.iY - TVL.g_animateRect.ptTopLeft.iY");
            }
            else if (GetElementNameHelp(ive) == "Frame" && ive.IsFrame)
            {
                // A frame paints other visualizations at its position offset. Only the top-left X
                // and Y members are used; the frame's size is not read here.
                IVisualElemMember ivemX = ive.GetVisualElemMember(TargetVisuLightHelper.POS_X);
                IVisualElemMember ivemY = ive.GetVisualElemMember(TargetVisuLightHelper.POS_Y);
                IVisualElemMember ivemSwitchFrame = ive.GetVisualElemMember(TargetVisuLightHelper.FRAME_SWITCH_VAR);
                IVisualElemMember ivemIsotropicType = ive.GetVisualElemMember(TargetVisuLightHelper.ISOTROPIC_TYPE);
                if (MemberHasValue(ivemIsotropicType))
                {
                    if ((String)ivemIsotropicType.Value != "FIXED")
                    {
                        string stErrorMessage = Strings.VisuLightOnlyScaleTypeFixedAllowed_Error;
                        sbErrors.AppendLine(String.Format("{0}{{error '{1}' show_compile}}", PositionPragma(ivemIsotropicType), stErrorMessage));
                    }
                }
                Debug.Assert(ivemX != null && ivemY != null);
                IVisualObjectSearchAlgorithms va = VisualizationAlgorithmFactory.CreateAlgorithm(true);
                IVisualObjectSearchAlgorithms2 va2 = va as IVisualObjectSearchAlgorithms2;
                IVisualFrameInfo fi = ive.FrameInformation;
                // The visualization manager's application decides which embedded visualizations
                // may be painted; each one is compared with it below.
                IMetaObjectStub mosVisuMan = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, mo.ObjectGuid); // get Visu Manager
                Guid mosVisuManAppGuid = GetApplicationGuid(mosVisuMan);
                if (fi != null)
                {
                    string[] visus = fi.ContainedVisualizations;
                    int iPrimProjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    // With a switch variable, each embedded visualization becomes one CASE branch,
                    // selected at runtime by that variable.
                    if (MemberHasValue(ivemSwitchFrame))
                        sb.AppendLine(String.Format("{0}CASE {1} OF", PositionPragma(ivemSwitchFrame), ivemSwitchFrame.Value.ToString()));
                    int i = 0;
                    foreach (string visu in visus) // Search for visualizations (normal, not in overlay mode)
                    {
                        // Each entry of ContainedVisualizations is resolved by name in the primary
                        // project within the manager's application, and the found object is read
                        // to inspect its interface.
                        va2.FindVisualization(visu, iPrimProjHandle, mosVisuManAppGuid, out iHandle, out objectGuid);
                        IMetaObjectStub mosVisuInFrame = SystemInstances.ObjectMgr.GetMetaObjectStub(iHandle, objectGuid);
                        Guid appGuid = GetApplicationGuid(mosVisuInFrame);
                        IMetaObject movx = SystemInstances.ObjectMgr.GetObjectToRead(iHandle, objectGuid);
                        if (movx.Object is IVisualObject)
                        {
                            IVisualObject ivo = (IVisualObject)movx.Object;
                            bool bIsDialog = Utilities.IsDialogVisualization(ivo.MetaObject);
                            // Dialog visualizations are parsed with both variable kinds, others
                            // with local, I/O and in/out variables only. The variable count
                            // decides below whether the visualization has an interface.
                            VarInfoInterfaceHelper vih = new VarInfoInterfaceHelper(bIsDialog ? GetVariablesRequest.Both : GetVariablesRequest.LocalIoAndInOut);
                            vih.ParseInterface(ivo.MetaObject.Name, ivo.Interface.Text, false);
                            // A visualization is painted only when it belongs to the same
                            // application, declares no interface variables and is not a dialog. A
                            // dialog that meets the other two conditions is skipped without any
                            // error.
                            if (mosVisuManAppGuid == appGuid && vih.Variables.Length == 0 && !bIsDialog)
                            {
                                if (MemberHasValue(ivemSwitchFrame))
                                    sb.AppendLine(String.Format("{0}:", i));
                                // Painting is wrapped in a transformation of X+1 and Y+1, pushed
                                // before and popped after, so the embedded content is drawn
                                // relative to the frame.
                                sb.AppendLine(String.Format("TVL.PushTransformation({0}+1, {1}+1);", ivemX.Value.ToString(), ivemY.Value.ToString()));
                                sb.AppendLine(String.Format("VISU_PRG.vis{0}.Paint(hDisplayContext, 1);", visu));
                                sb.AppendLine(String.Format("TVL.PopTransformation({0}+1, {1}+1);", ivemX.Value.ToString(), ivemY.Value.ToString()));
                            }
                            else
                            {
                                // The two errors are independent, so a visualization from another
                                // application that also has interface variables reports both.
                                if (mosVisuManAppGuid != appGuid)
                                    {
                                    string stErrorMessage = string.Format(Strings.VisuLightOnlySameApplicationVisusAllowed_Error, visu);
                                    sbErrors.AppendLine(String.Format("{0}{{error '{1}' show_compile}}", _basePos.PositionPragma, stErrorMessage));
                                }
                                if (vih.Variables.Length > 0)
                                {
                                    string stErrorMessage = string.Format(Strings.VisuLightNoInterfaceVisusAllowed_Error, visu);
                                    sbErrors.AppendLine(String.Format("{0}{{error '{1}' show_compile}}", _basePos.PositionPragma, stErrorMessage));
                                }
                            }
                        }
                        // The counter advances for every entry, including ones skipped or reported
                        // as errors, so CASE labels equal list positions. Without a switch
                        // variable the loop ends after the first entry, so only the first
                        // contained visualization is considered.
                        i++;
                        if (i > 0 && !MemberHasValue(ivemSwitchFrame))
                            break;
                    }
                    if (MemberHasValue(ivemSwitchFrame))
                        sb.AppendLine("END_CASE");
                }
            }
        }

        /// <summary>
        /// Clears the line and fill caches. A zero color with empty flags never equals real emitted
        /// flags, so the next line and fill calls are always written. The font cache is separate
        /// and not cleared here.
        /// </summary>
        public static void ResetStaticState()
        {
            s_uiLastFillColor = 0;
            s_stLastFillFlags = "";
            s_uiLastFrameColor = 0;
            s_stLastFrameFlags = "";
            s_iLastLineWidth = 0;
        }

        /// <summary>
        /// Emits line and fill settings for one element and skips calls whose values match the
        /// caches from earlier elements. A toggle variable wraps the alarm colors and the normal
        /// colors in IF/ELSE. Variable colors are written as expressions and clear the caches.
        /// </summary>
        public static void GenerateSetFillSetLine(StringBuilder sb, IVisualElem ive)
        {
            IVisualElemMember ivemNormFill = ive.GetVisualElemMember(NORMAL_FILL_COLOR);
            IVisualElemMember ivemNormFrame = ive.GetVisualElemMember(NORMAL_FRAME_COLOR);
            IVisualElemMember ivemAlarmFill = ive.GetVisualElemMember(ALARM_FILL_COLOR);
            IVisualElemMember ivemAlarmFrame = ive.GetVisualElemMember(ALARM_FRAME_COLOR);
            Debug.Assert(ivemNormFill != null && ivemNormFrame != null && ivemAlarmFill != null && ivemAlarmFrame != null);
            IVisualElemMember ivemToggle = ive.GetVisualElemMember(COLOR_VAR_TOGGLE);
            IVisualElemMember ivemVarNormFill = ive.GetVisualElemMember(COLOR_VAR_NORMAL_FILL_COLOR);
            IVisualElemMember ivemVarNormFrame = ive.GetVisualElemMember(COLOR_VAR_NORMAL_FRAME_COLOR);
            IVisualElemMember ivemVarAlarmFill = ive.GetVisualElemMember(COLOR_VAR_ALARM_FILL_COLOR);
            IVisualElemMember ivemVarAlarmFrame = ive.GetVisualElemMember(COLOR_VAR_ALARM_FRAME_COLOR);
            IVisualElemMember ivemLineWidth = ive.GetVisualElemMember(LINE_WIDTH);
            IVisualElemMember ivemFrameFlags = ive.GetVisualElemMember(FRAME_FLAGS);
            IVisualElemMember ivemFillFlags = ive.GetVisualElemMember(FILL_FLAGS);
            Debug.Assert(ivemLineWidth != null);
            // Images and lines take their frame color from the alternate color paths instead of
            // the normal and alarm frame color members.
            if(ive.ElementName == "Image" || ive.ElementName == "Line")
            {
                ivemNormFrame = ive.GetVisualElemMember(NORMAL_FRAME_COLOR2);
                ivemAlarmFrame = ive.GetVisualElemMember(ALARM_FRAME_COLOR2);
            }
            uint uiNormFrame, uiNormFill, uiAlarmFrame, uiAlarmFill;
            bool bCheckVarFill = false;
            string frameFlags = "DINT_TO_UDINT(TVL.PenStyle.PS_SOLID)";
            if (ivemFrameFlags != null)
                frameFlags = "DINT_TO_UDINT(TVL.PenStyle." + ivemFrameFlags.Value.ToString() + ")";
            string fillFlags = "DINT_TO_UDINT(TVL.BrushStyle.BS_SOLID)";
            if (ivemFillFlags != null)
                fillFlags = "DINT_TO_UDINT(TVL.BrushStyle." + ivemFillFlags.Value.ToString() + ")";
            // An image's fill style is always hollow, overriding any configured fill flags, so
            // only its frame is drawn.
            if (ive.ElementName == "Image") // Only Frame for Image
                fillFlags = "DINT_TO_UDINT(TVL.BrushStyle.BS_HOLLOW)";
            // The line width must be a numeric value; GetAsInt throws for any other type, before
            // anything is appended.
            int iLineWidth = GetAsInt(ivemLineWidth.Value);

            // With a toggle variable, the alarm colors go in the THEN branch. The caches are
            // cleared first, because which branch runs is only known at runtime.
            if (MemberHasValue(ivemToggle))
            {
                ResetStaticState();
                sb.AppendLine(String.Format("{0}IF {1} THEN", PositionPragma(ivemToggle), ivemToggle.Value));

                // Forces the normal colors in the ELSE branch to be written even when they match
                // the cache; without them the ELSE branch would carry no settings.
                bCheckVarFill = true;
                uiAlarmFrame = GetStaticColor(ivemAlarmFrame.Value);
                uiAlarmFill = GetStaticColor(ivemAlarmFill.Value);
                if (MemberHasValue(ivemVarAlarmFrame))
                    sb.AppendLine(String.Format("{0}TVL.SysGraphicLightSetLine(hDisplayContext := hDisplayContext, iLineWidth := {1}, udiLineColor := {2}, udiLineFlags := {3});", PositionPragma(ivemVarAlarmFrame), iLineWidth, ivemVarAlarmFrame.Value.ToString(), frameFlags));
                else
                {
                    // Static colors are written as IEC hex literals; for example 0xFF0000FF
                    // becomes 16#FF0000FF.
                    string stColor = "16#" + String.Format("{0:X2}", uiAlarmFrame);
                    sb.AppendLine(String.Format("TVL.SysGraphicLightSetLine(hDisplayContext := hDisplayContext, iLineWidth := {0}, udiLineColor := {1}, udiLineFlags := {2});", iLineWidth, stColor, frameFlags));
               }
                if (MemberHasValue(ivemVarAlarmFill))
                    sb.AppendLine(String.Format("{0}TVL.SysGraphicLightSetFill(hDisplayContext := hDisplayContext, udiFillColor := {1}, udiFillFlags := {2});", PositionPragma(ivemVarAlarmFill), ivemVarAlarmFill.Value.ToString(), fillFlags));
                else
                {
                    string stColor = "16#" + String.Format("{0:X2}", uiAlarmFill);
                    sb.AppendLine(String.Format("TVL.SysGraphicLightSetFill(hDisplayContext := hDisplayContext, udiFillColor := {0}, udiFillFlags := {1});", stColor, fillFlags));
                }
                sb.AppendLine("ELSE");
            }

            // The static normal frame color is always converted, even when a color variable
            // replaces it below.
            uiNormFrame = GetStaticColor(ivemNormFrame.Value);

            // A variable frame color clears the caches, so the fill that follows is always written
            // too, since its cached flags are empty.
            if (MemberHasValue(ivemVarNormFrame))
            {
                ResetStaticState();
                sb.AppendLine(String.Format("{0}TVL.SysGraphicLightSetLine(hDisplayContext := hDisplayContext, iLineWidth := {1}, udiLineColor := {2}, udiLineFlags := {3});", PositionPragma(ivemVarNormFrame), iLineWidth, ivemVarNormFrame.Value.ToString(), frameFlags));
            }
            else if (uiNormFrame != s_uiLastFrameColor || s_stLastFrameFlags != frameFlags || s_iLastLineWidth != iLineWidth || bCheckVarFill) // only necessary if this frame has toggle var
            {
                // A static frame is emitted when color, flags or width differ from the last static
                // frame. For example, two rectangles both with color 16#FF000000, width 1 and
                // solid lines produce only one SetLine call.
                s_uiLastFrameColor = uiNormFrame;
                s_iLastLineWidth = iLineWidth;
                s_stLastFrameFlags = frameFlags;

                string stColor = "16#" + String.Format("{0:X2}", s_uiLastFrameColor);
                sb.AppendLine(String.Format("TVL.SysGraphicLightSetLine(hDisplayContext := hDisplayContext, iLineWidth := {0}, udiLineColor := {1}, udiLineFlags := {2});", iLineWidth, stColor, frameFlags));
            }

            uiNormFill = GetStaticColor(ivemNormFill.Value);

            if (MemberHasValue(ivemVarNormFill))
            {
                ResetStaticState();
                sb.AppendLine(String.Format("{0}TVL.SysGraphicLightSetFill(hDisplayContext := hDisplayContext, udiFillColor := {1}, udiFillFlags := {2});", PositionPragma(ivemVarNormFill), ivemVarNormFill.Value.ToString(), fillFlags));
            }
            else if (uiNormFill != s_uiLastFillColor || s_stLastFillFlags != fillFlags || bCheckVarFill)
            {
                // The fill cache compares only color and flags; line width does not affect it.
                s_uiLastFillColor = uiNormFill;
                s_stLastFillFlags = fillFlags;

                string stColor = "16#" + String.Format("{0:X2}", s_uiLastFillColor);
                sb.AppendLine(String.Format("TVL.SysGraphicLightSetFill(hDisplayContext := hDisplayContext, udiFillColor := {0}, udiFillFlags := {1});", stColor, fillFlags));
            }

            // After END_IF the runtime settings depend on which branch ran, so the caches are
            // cleared once more.
            if (MemberHasValue(ivemToggle))
            {
                sb.AppendLine("END_IF");
                ResetStaticState();
            }
        }

        /// <summary>
        /// Emits a font call when the element's font, with its flag and color variables filled in,
        /// differs from the last one emitted. An element without a usable font writes nothing and
        /// leaves the cache as it is.
        /// </summary>
        public static void GenerateSetFont(StringBuilder sb, IVisualElem ive)
        {
            IVisualElemMember ivemFont = ive.GetVisualElemMember(TargetVisuLightHelper.FONT);
            IVisualElemMember ivemFontFlags = ive.GetVisualElemMember(TargetVisuLightHelper.FONT_PROP_FLAGS);
            IVisualElemMember ivemFontColor = ive.GetVisualElemMember(TargetVisuLightHelper.FONT_PROP_COLOR);
            System.Collections.ArrayList alFont = GetStaticFont(ivemFont);

            // Variable font flags replace the converted style (slot 2), and a variable font color
            // replaces the hex color (slot 4). The comparison below therefore compares the
            // variable texts.
            if (alFont != null && alFont.Count == 5)
            {
                if (MemberHasValue(ivemFontFlags))
                    alFont[2] = ivemFontFlags.Value.ToString();

                if (MemberHasValue(ivemFontColor))
                    alFont[4] = ivemFontColor.Value.ToString();

                bool bPrint = true;
                // The first font since the last reset is always printed and remembered.
                if (s_LastFont == null)
                {
                    bPrint = true;
                    s_LastFont = alFont;
                }
                else if (s_LastFont != null && s_LastFont.Count == 5)
                {
                    bool bAllequal = true;
                    for (int i = 0; i < s_LastFont.Count; i++)
                    {
                        // Entries are compared with Object.Equals, so boxed sizes must match in
                        // both value and type. A size of 12 stored as int does not equal 12 stored
                        // as float.
                        if (!Object.Equals(alFont[i], s_LastFont[i]))
                            bAllequal = false;
                    }
                    if (bAllequal)
                        bPrint = false;
                    else
                        s_LastFont = alFont;
                }
                // The font name is quoted as a string literal; the other four entries are written
                // as they are.
                if (bPrint)
                    sb.AppendLine(String.Format("TVL.SysGraphicLightSetFont(hDisplayContext := hDisplayContext, '{0}', {1}, {2}, {3}, {4});", alFont[0].ToString(), alFont[1].ToString(), alFont[2].ToString(), alFont[3].ToString(), alFont[4].ToString()));
            }
        }
        #endregion

        #region Code Generation Interface

        /// <summary>
        /// Builds the Visu_Prg program for the application that owns the given visualization
        /// manager, and adds it to the language model as a POU. The interface and body are
        /// assembled as text, parsed, and then joined with the bitmap declaration list built as
        /// language-model objects.
        /// </summary>
        public static void GenerateVisuPrgForTargetVisuLight(LanguageModelHelper lmHelp, IMetaObject metaObject, IEnumerable<IMetaObjectStub> objects)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(metaObject.ProjectHandle, metaObject.ObjectGuid);
            // All visualizations of the same application are declared, initialized and given a
            // paint branch, not only the ones reached from the start visualization.
            IMetaObjectStub[] mosVisus = GetAllAppVisualizationStubs(GetApplicationGuid(mos)); // all visus in this application have to be initialized!

            ILanguageModelBuilder3 LMBuilder = (ILanguageModelBuilder3)lmHelp.Builder;
            ISequenceStatement sequenceInterface = lmHelp.Builder.CreateSequenceStatement(null);
            // Generation stops without adding a POU unless the manager has exactly one sub-object,
            // and also stops below when no target visualization child exists.
            if (mos.SubObjectGuids.Length != 1)
                return;

            // Read the target visualization object
            IMetaObjectStub mosTargetVisu = Utilities.FindFirstChildObjectStub<ITargetVisualizationObject>(metaObject.ProjectHandle, metaObject.ObjectGuid);
            if (mosTargetVisu == null)
                return;
            ITargetVisualizationObject targetVisuObject = (ITargetVisualizationObject)SystemInstances.ObjectMgr.GetObjectToRead(metaObject.ProjectHandle, mosTargetVisu.ObjectGuid).Object;

            ICommonVisualizationClientViewSettings3 vs = targetVisuObject.ViewSettings as ICommonVisualizationClientViewSettings3;

            // Generate Interface
            StringBuilder sbInterface = new StringBuilder(2000);
            sbInterface.AppendLine("PROGRAM Visu_Prg");
            sbInterface.AppendLine("VAR_INPUT");
            Int32 iMaxNumOfPolygonPoints = -1;
            Int32 iMaxNumOfPolylinePoints = -1;
            TargetVisuLight lightVisu = new TargetVisuLight(mos.ProjectHandle, mos.ObjectGuid);
            lightVisu.MaxNumOfPolygonPolylinePoints(ref iMaxNumOfPolygonPoints, ref iMaxNumOfPolylinePoints);
            // The point array defaults to 256 entries. Once either maximum is set, the larger of
            // the two wins, so a polygon maximum of 12 with no polylines gives ARRAY[0..12-1].
            int iPointArrSize = 256; // Default
            if (iMaxNumOfPolygonPoints != -1 || iMaxNumOfPolylinePoints != -1)
                iPointArrSize = Math.Max(iMaxNumOfPolygonPoints, iMaxNumOfPolylinePoints);
            sbInterface.AppendLine(String.Format("pointArr : ARRAY[0..{0}-1] OF TVL.Point;", iPointArrSize));
            sbInterface.AppendLine(String.Format("iPointArrCount : INT := {0};", iPointArrSize));
            sbInterface.AppendLine("END_VAR");
            sbInterface.AppendLine("VAR");
            foreach (IMetaObjectStub vizObject in mosVisus)
            {
                // Each visualization gets an instance named "vis" plus its name, of type name plus
                // "__vis"; for example, Main gives visMain : Main__vis.
                sbInterface.AppendLine(String.Format("{0} : {1};", "vis" + vizObject.Name, vizObject.Name + "__vis"));
            }
            sbInterface.AppendLine("bInit : BOOL := TRUE;");
            sbInterface.AppendLine("result : TVL.SysTypes.RTS_IEC_RESULT;");

            // Fill Body
            StringBuilder sbBody = new StringBuilder(2000);
            sbBody.AppendLine("{ST_IMPLEMENTATION}");
            // Initialization runs once, guarded by bInit. It selects the start visualization, gets
            // the display context into TVL.g_hdc and initializes every instance before anything is
            // painted.
            sbBody.AppendLine("IF bInit THEN");
            sbBody.AppendLine(String.Format("TVL.CurrentVisu := '{0}';", vs.StartVisu));
            sbBody.AppendLine("TVL.g_hdc := TVL.SysGraphicLightGetDisplayDeviceContext(0, ADR(result));");
            foreach (IMetaObjectStub vizObject in mosVisus)
            {
                sbBody.AppendLine(String.Format("{0}.Initialize(TVL.g_hdc, 0);", "vis" + vizObject.Name));
            }
            // Must run before both END_VAR and "bInit := FALSE" are appended. It writes bitmap
            // declarations into the still-open VAR block and bitmap table setup into the
            // still-open init block.
            IVariableDeclarationListStatement seqVarDecl = GenerateImagePoolAndTextListCode(lmHelp, sbInterface, sbBody, objects, mos);
            sbInterface.AppendLine("END_VAR");
            sbBody.AppendLine("bInit := FALSE;");
            sbBody.AppendLine("END_IF");
            // Every cycle, only the instance whose name equals TVL.CurrentVisu is painted.
            foreach (IMetaObjectStub vizObject in mosVisus)
            {
                sbBody.AppendLine(String.Format("IF TVL.CurrentVisu = '{0}' THEN", vizObject.Name));
                sbBody.AppendLine(String.Format("{0}.Paint(TVL.g_hdc, 0);", "vis" + vizObject.Name));
                sbBody.AppendLine("END_IF");
            }

            ISequenceStatement seqBody;
            ILMPOU lmpou;

            // The parsed interface gets the separately built bitmap pointer declarations appended,
            // because those carry byte literals that are built as expressions rather than written
            // into the text.
            sequenceInterface = lmHelp.Builder.ParseInterfaceSnippet(sbInterface.ToString(), true);
            sequenceInterface.AddStatement(seqVarDecl);
            seqBody = lmHelp.Builder.ParseSTSnippet(sbBody.ToString(), true);
            lmpou = (LMBuilder as ILanguageModelBuilder).CreatePou("Visu_Prg", metaObject.ObjectGuid);
            lmpou.Interface = sequenceInterface;
            lmpou.Body = seqBody;
            lmHelp.LanguageModel.AddPou(lmpou);
        }

        public static void AddAttributes(ILanguageModelBuilder3 lmBuilder, IEnumerable<KeyValuePair<string, string>> attributes, ISequenceStatement2 seq)
        {
            Debug.Assert((object)lmBuilder != null, "lmBuilder != null");
            Debug.Assert((object)attributes != null, "attributes != null");
            Debug.Assert((object)seq != null, "seq != null");

            foreach (KeyValuePair<string, string> a in attributes)
            {
                seq.AddStatement((IStatement)lmBuilder.CreatePragmaAttributeStatement(null, a.Key, (a.Value != string.Empty) ? a.Value : null));
            }
        }

        /// <summary>
        /// Builds the declaration statements for one variable and returns its source position
        /// through pos, which is null when the variable has none.
        /// </summary>
        public static ISequenceStatement GetVariableDeclaration(ILanguageModelBuilder3 lmBuilder, VarInfo vi, out IExprementPosition pos)
        {
            Debug.Assert((object)lmBuilder != null, "lmBuilder != null");
            Debug.Assert((object)vi != null, "vi != null");

            // A prepared expression takes precedence over the initial value text, which is parsed
            // only when non-empty; with neither, the variable has no initializer.
            IExpression initValue = null;
            if (vi.InitValueExpr != null)
            {
                initValue = vi.InitValueExpr;
            }
            else if (!string.IsNullOrEmpty(vi.InitValueString))
            {
                initValue = lmBuilder.ParseExpression(vi.InitValueString, true);
            }

            pos = null;
            if (vi.sourceposition != null)
                pos = lmBuilder.CreateExprementPosition(vi.sourceposition.Position);

            ISequenceStatement2 seqVar = lmBuilder.CreateSequenceStatement(pos);

            IMessage msg;
            // When type creation reports a message, the declaration is replaced by an empty
            // statement carrying that compiler message, so the problem is reported at the
            // variable's position instead of a declaration being emitted.
            ICompiledType type = lmBuilder.CreateComplexType(vi.type, out msg);

            if (msg == null)
            {
                AddAttributes(lmBuilder, vi.AttributesEnumeration, seqVar);

                seqVar.AddStatement((IStatement)lmBuilder.CreateVariableDeclarationStatement(pos, vi.name, type, initValue, vi.address as IExpression));
            }
            else
            {
                IStatement emptyStatement = lmBuilder.CreateEmptyStatement(pos);
                lmBuilder.CreateCompilerMessage(pos, emptyStatement, msg.Text, msg.Severity, ShowAttribute.Show_All);

                seqVar.AddStatement(emptyStatement);
            }

            return seqVar;
        }

        public static IVariableDeclarationListStatement GenerateImagePoolAndTextListCode(LanguageModelHelper lmHelp, StringBuilder sbDecl, StringBuilder sbBody, IEnumerable<IMetaObjectStub> objects, IMetaObjectStub mosVisuMan)
        {
            int iCountImagePool = 0;
            VarInfoList varInfoList = new VarInfoList();

            foreach (IMetaObjectStub mos in objects)
            {
                // Only pools that have a parent and resolve to the same application as the manager
                // are considered; the application of the manager is resolved again for each
                // object.
                if (typeof(PELTELOR.ElreVia.ImagePool.IImagePoolObject).IsAssignableFrom(mos.ObjectType) && mos.ParentObjectGuid != Guid.Empty && GetApplicationGuid(mos) == GetApplicationGuid(mosVisuMan))
                {
                    // The pool named __VisualizationStyle is skipped before counting, so it
                    // neither gets embedded nor triggers the one-pool error.
                    if (mos.Name == "__VisualizationStyle")
                        continue;

                    if (iCountImagePool > 0)
                    {
                        sbBody.AppendLine(String.Format("{{error '{0}' show_compile}}", Strings.VisuLightOnlyOneImagePoolAllowed_Error));
                    }
                    else
                    {
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                        PELTELOR.ElreVia.ImagePool.IImagePoolObject imgPoolObject = mo.Object as PELTELOR.ElreVia.ImagePool.IImagePoolObject;

                        // A pool with a single item emits no table at all, but it still counts as
                        // the one allowed pool.
                        if (imgPoolObject.Count > 1) // Declaration of Variables for TargetVisuLight
                        {
                            // Last Item should be empty, but in case it the last one isn't empty!
                            int iCountBitmaps = imgPoolObject.Count;
                            // A trailing item with an empty ID is left out. Four items with an
                            // empty last ID give three bitmaps and a table declared as
                            // ARRAY[0..2].
                            if (String.IsNullOrEmpty(imgPoolObject.GetImagePoolItem(imgPoolObject.Count - 1).ID))
                                iCountBitmaps--;

                            sbDecl.AppendLine(string.Format("BitmapTable : ARRAY[0..{0}] OF TVL.BitmapEntry;", Math.Max(0, iCountBitmaps - 1)));
                            for (int i = 0; i < iCountBitmaps; i++)
                            {
                                IImagePoolItem item = imgPoolObject.GetImagePoolItem(i);
                                PELTELOR.ElreVia.Core.External.IFileReference fr = Utilities.GetFileReferenceByItem(item, imgPoolObject.MetaObject.ProjectHandle, imgPoolObject.MetaObject.ObjectGuid);
                                if (fr != null)
                                {
                                    byte[] bitmapByteArray = fr.GetPhysicalData();
                                    if (bitmapByteArray != null && bitmapByteArray.Length > 0)
                                    {
                                        // The size variable holds the byte count minus one; a
                                        // 1000-byte file gives 999.
                                        sbDecl.AppendLine(string.Format("_udiImagePoolItem{0}Size : UDINT := {1};", i, Math.Max(0, bitmapByteArray.Length - 1)));

                                        // The pointer type is POINTER TO STRING of the full byte
                                        // length. It is initialized with a unary plus applied to a
                                        // literal holding the file content, with the position of
                                        // the current element.
                                        VarInfo vi = VarInfo.Create("_pImagePoolItem" + i, String.Format("POINTER TO STRING({0})", Math.Max(0, bitmapByteArray.Length)));
                                        vi.sourceposition = _basePos;
                                        // Each byte becomes one character with the same code (0 to
                                        // 255), so the literal carries the file content byte for
                                        // byte.
                                        char[] arrText = new char[bitmapByteArray.Length];
                                        for (int iCount = 0; iCount < bitmapByteArray.Length; iCount++)
                                            arrText[iCount] = (char)bitmapByteArray[iCount];

                                        vi.InitValueExpr = lmHelp.Builder.CreateOperatorExpression(null, Operator.Plus,
                                            lmHelp.Builder.CreateLiteralExpression(null, new string(arrText)));
                                        varInfoList.AddVarInfo(vi);

                                        sbBody.AppendLine(string.Format("BitmapTable[{0}].pBitmapData := _pImagePoolItem{0};", i));
                                        sbBody.AppendLine(string.Format("BitmapTable[{0}].udiBitmapSize := _udiImagePoolItem{0}Size;", i));
                                        sbBody.AppendLine(string.Format("BitmapTable[{0}].sBitmapID := '{1}';", i, item.ID));
                                    }
                                }
                            }
                            // The table count is the number of items after dropping the empty last
                            // one. Items without a file or with no data still count, but their
                            // table slot gets no assignments.
                            sbBody.AppendLine("TVL.g_pBitmapTable := ADR(BitmapTable);");
                            sbBody.AppendLine(string.Format("TVL.g_udiBitmapTableCount := {0};", iCountBitmaps));
                        }
                    }

                    // The counter rises for each matching pool, including one that emitted an
                    // error, so later pools are always rejected.
                    iCountImagePool++;
                }

                if (typeof(PELTELOR.ElreVia.TextList.ITextListObject).IsAssignableFrom(mos.ObjectType) && mos.ParentObjectGuid != Guid.Empty && GetApplicationGuid(mos) == GetApplicationGuid(mosVisuMan))
                {
                    sbBody.AppendLine(String.Format("{{error '{0}' show_compile}}", String.Format(Strings.VisuLightNoTextListAllowed_Error, mos.Name)));
                }
            }

            ISequenceStatement2 seqVarDecl = lmHelp.Builder.CreateSequenceStatement(null);

            foreach (VarInfo variableInfo in varInfoList)
            {
                IExprementPosition pos;
                ISequenceStatement seqCurrentVar = GetVariableDeclaration(lmHelp.Builder, variableInfo, out pos);
                seqVarDecl.AddStatement(seqCurrentVar);
            }

            // The collected bitmap pointer declarations are returned as one local variable list.
            // With no embedded bitmaps the list is empty.
            return lmHelp.Builder.CreateVariableDeclarationListStatement(null, VarFlag.Local, (ISequenceStatement)seqVarDecl);
        }
        #endregion
    }
}
