/*
 * Validates visualization element type nodes against what the selected target supports, and
 * gathers the image IDs the elements refer to. Each checker is set up once through Init, which
 * stores the error handler and, for the constraint checkers, reads the target's fonts, colors,
 * gradient support or button image position support from the provider found among the target
 * providers. Check is then called per node, together with the owning element and its index or ID.
 * The font and color checkers resolve named entries through the inherited _style before comparing.
 * Each reported problem goes to the stored error handler with a source position from
 * GetSourcePosition, while the image checker reports nothing and registers image IDs through
 * AddImagePoolItem instead.
 */
using System;
using System.Collections;
using System.Drawing;

using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.ApplicationObject;

using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;

using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Collects the image IDs used by an element so they can be counted in the image pool; it never
    /// reports errors, so Init only keeps the error handler and ignores the target providers.
    /// </summary>
    internal class ImageRefCountChecker : ImageRefCountCheckerBase
    {
        public ImageRefCountChecker()
            : base()
        {
        }

        #region IRefCountChecker Members

        public override void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public override bool CheckOnlyElement()
        {
            return false;
        }

        /// <summary>
        /// Only nodes carrying the ImageIdNode attribute are handled. By default the image ID is
        /// read from the node's own member; style-typed nodes may redirect it to their first child
        /// and add suffixes, which also sets the override flag passed to the pool.
        /// </summary>
        public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
        {
            if (node.Attributes.HasAttribute("ImageIdNode"))
            {
                IVisualElemMember member = elem.GetVisualElemMember(node.CompletePath);
                String stSuffix = "";
                Boolean bOverrideDefaultImageIDs = false;
                // A style-typed node with exactly one child always takes its image ID from that
                // child and is treated as overriding the default image IDs.
                if (node.Attributes.HasAttribute("StyleTypes") && node.ChildCount == 1)
                {
                    bOverrideDefaultImageIDs = true;
                    member = elem.GetVisualElemMember(node.GetChild(0).CompletePath);

                    // The suffix node attribute names another member of the element; its value is
                    // used only when it is a string.
                    if (node.Attributes.HasAttribute("ImageIdSuffixNode"))
                    {
                        String suffixNode = node.Attributes.GetAttributeValue("ImageIdSuffixNode");
                        IVisualElemMember suffixMember = elem.GetVisualElemMember(suffixNode);
                        if (suffixMember != null && suffixMember.Value is String)
                            stSuffix = (String)suffixMember.Value;
                    }

                    // A suffix list attribute, when present, replaces any suffix read from the
                    // suffix node, because it is assigned afterwards.
                    if (node.Attributes.HasAttribute("ImageIdSuffixList"))
                    {
                        stSuffix = node.Attributes.GetAttributeValue("ImageIdSuffixList");
                    }
                }
                else if (node.Attributes.HasAttribute("StyleTypes"))
                {
                    // With two or three children, the override applies only when the second child,
                    // or that child's first child in the two-child poly state layout, holds the
                    // literal value "<default>"; any other value leaves the node's own member and
                    // an empty suffix in place.
                    if (node.ChildCount == 2 || node.ChildCount == 3)
                    {
                        ITypeNode subNode = node.GetChild(1);
                        if (subNode != null && subNode.ChildCount == 2)
                            subNode = subNode.GetChild(0);    // poly state case
                        if (subNode != null)
                        {
                            IBasicTypeNode testNode = subNode as IBasicTypeNode;
                            String stValue = (testNode != null && testNode.Value != null) ? testNode.Value.ToString() : null;
                            // The string comparison is called on the literal, so a null value from
                            // a non-basic or empty node simply fails the test.
                            if ("<default>".Equals(stValue))
                            {
                                bOverrideDefaultImageIDs = true;
                                member = elem.GetVisualElemMember(node.GetChild(0).CompletePath);

                                if (node.Attributes.HasAttribute("ImageIdSuffixNode"))
                                {
                                    String suffixNode = node.Attributes.GetAttributeValue("ImageIdSuffixNode");
                                    IVisualElemMember suffixMember = elem.GetVisualElemMember(suffixNode);
                                    if (suffixMember != null && suffixMember.Value is String)
                                        stSuffix = (String)suffixMember.Value;
                                }

                                if (node.Attributes.HasAttribute("ImageIdSuffixList"))
                                {
                                    stSuffix = node.Attributes.GetAttributeValue("ImageIdSuffixList");
                                }
                            }
                        }
                    }
                }
                // Null, non-string or empty image IDs register nothing.
                if (member != null && member.Value != null && member.Value is String && !String.IsNullOrEmpty((String)member.Value))
                {
                    String stMain = (String)member.Value;
                    // A single empty entry makes the loop below register the plain main ID once
                    // when there is no suffix.
                    String[] aSubIds = new String[] { "" };
                    // The suffix is a '|' separated list: main "Btn" with suffix "on|off"
                    // registers "Btn-on" and "Btn-off".
                    if (!String.IsNullOrEmpty(stSuffix))
                        aSubIds = stSuffix.Split(new char[] { '|' });
                    for (int i = 0; i < aSubIds.Length; i++)
                    {
                        String stTotal = stMain;
                        // Empty list entries, as in "on||off", register the bare main ID instead
                        // of a trailing dash.
                        if (!String.IsNullOrEmpty(aSubIds[i]))
                            stTotal += "-" + aSubIds[i];
                        AddImagePoolItem(stTotal, bOverrideDefaultImageIDs, elem);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Reports fonts the target cannot display, matching name, size and style against the target's
    /// font list.
    /// </summary>
    internal class FontConstraintChecker : StlyeBaseConstraintChecker
    {
        /// <summary>
        /// Fonts offered by the target; null when no constraint provider or font list exists, which
        /// turns Check into a no-op.
        /// </summary>
        private IVisualTargetFont[] _fonts;
        private IVisualErrorHandler _errorHandler;

        public FontConstraintChecker() : base() { }

        #region StyleConstraintChecker Members

        public override void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler)
        {
            IAvailableTargetConstraintsProvider2 provider = FindTargetConstraintProvider(targetProviders);
            if (provider != null)
            {
                IVisualTargetFonts fonts = provider.TargetFonts;
                if (fonts != null)
                    _fonts = fonts.TargetFonts;
                else
                    _fonts = null;
            }
            else
                _fonts = null;
            _errorHandler = errorHandler;
        }

        public override bool CheckOnlyElement()
        {
            return false;
        }

        /// <summary>
        /// Handles nodes whose path ends in "Font". The font is read either from a new-format font
        /// description or from an old five-child structure, then compared with every target font; a
        /// mismatch adds an error.
        /// </summary>
        public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
        {
            if (node.CompletePath.EndsWith("Font") && _fonts != null)
            {
                IFontDescription font;
                // Defaults used when the old structure leaves name, size or style unset.
                String stFontName = "Arial";
                String stFontSize = "12";
                String stFontStyle = "regular";
                Boolean bIsFontSet = false;
                // New-format fonts may be named style entries; the active style's Font entry wins
                // over the description's own values, otherwise the description itself is used.
                if (IsNewFormatFont(node, out font))
                {
                    bIsFontSet = true;
                    INamedFontDescription namedDescription = font as INamedFontDescription;
                    IVisualizationStyleEntry entry;
                    if (namedDescription != null && _style != null && _style.TryGetEntry(namedDescription.Identifier, out entry) && entry.Type == VisualizationStyleEntryType.Font)
                    {
                        IVisualizationStyleFont styleFont = (IVisualizationStyleFont)entry.Value;
                        stFontName = styleFont.Name;
                        stFontSize = styleFont.Size.ToString();
                        stFontStyle = DeriveStringFontStyle(Utilities.ConvertFontStyle(styleFont.Style));
                    }
                    else
                    {
                        stFontName = font.Name;
                        stFontSize = font.Size.ToString();
                        stFontStyle = DeriveStringFontStyle(Utilities.ConvertFontStyle(font.Style));
                    }
                }
                else
                {
                    // Old format: only a node with exactly five children is checked; children 0, 1
                    // and 2 hold name, size and style. The name must be a string and the style a
                    // boxed uint for the casts below.
                    if (node.ChildCount == 5)
                    {
                        bIsFontSet = true;
                        ITypeNode child = node.GetChild(0);
                        Object fontName = ((IBasicTypeNode)node.GetChild(0)).Value;
                        Object size = ((IBasicTypeNode)node.GetChild(1)).Value;
                        Object style = ((IBasicTypeNode)node.GetChild(2)).Value;

                        // An empty name keeps the default "Arial".
                        if (fontName != null && !String.IsNullOrEmpty((String)fontName))
                            stFontName = fontName.ToString();
                        if (size != null)
                            stFontSize = size.ToString();
                        if (style != null)
                            stFontStyle = DeriveStringFontStyle((uint)style);
                    }
                }

                // Nodes whose font could not be read are skipped rather than reported.
                if (bIsFontSet)
                {
                    Boolean bFontIsOk = false;
                    foreach (IVisualTargetFont checkFont in _fonts)
                    {
                        // All three must match one target entry: the name by exact, case-sensitive
                        // equality, and size and style by string membership, so size 12 is looked
                        // up as "12".
                        if (checkFont.FontName.Equals(stFontName) && checkFont.Sizes.Contains(stFontSize) && checkFont.Styles.Contains(stFontStyle))
                        {
                            bFontIsOk = true;
                            break;
                        }
                    }

                    // The error text receives name, size and style in that order.
                    if (!bFontIsOk)
                    {
                        String stError = String.Format(Strings.UnsupportedTargetFont_Error, stFontName, stFontSize, stFontStyle);
                        _errorHandler.AddError(VisualErrorSeverity.Error, stError, GetSourcePosition(iElemIndexOrID, node));
                    }
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Succeeds only when the node is a structured node whose value is an ArrayList with an
        /// IFontDescription as its first item; otherwise font stays null.
        /// </summary>
        private Boolean IsNewFormatFont(ITypeNode node, out IFontDescription font)
        {
            font = null;

            IStructuredTypeNodeHasValue hasValue = node as IStructuredTypeNodeHasValue;
            if (hasValue == null || hasValue.Value == null)
                return false;
            ArrayList values = hasValue.Value as ArrayList;
            if (values == null || values.Count < 1)
                return false;
            font = values[0] as IFontDescription;
            return (font != null);
        }

        /// <summary>
        /// Maps style flags to the target's style names: bit value 2 is bold and 1 is italic, so 3
        /// gives "bold_italic", 2 "bold", 1 "italic" and 0 "regular".
        /// </summary>
        private String DeriveStringFontStyle(uint uiValue)
        {
            if ((uiValue & 2) != 0 && (uiValue & 1) != 0)
                return "bold_italic";
            else if ((uiValue & 2) != 0)
                return "bold";
            else if ((uiValue & 1) != 0)
                return "italic";
            else
                return "regular";
        }

        #endregion
    }

    /// <summary>
    /// Reports colors that are not in the target's fixed color list.
    /// </summary>
    internal class ColorConstraintChecker : StlyeBaseConstraintChecker
    {
        private IVisualTargetColor[] _colors;
        private IVisualErrorHandler _errorHandler;

        public ColorConstraintChecker() : base() { }

        #region StyleConstraintChecker Members

        /// <summary>
        /// Without a constraint provider or color list, _colors stays null and Check does nothing.
        /// </summary>
        public override void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler)
        {
            IAvailableTargetConstraintsProvider2 provider = FindTargetConstraintProvider(targetProviders);
            if (provider != null)
            {
                IVisualTargetColors colors = provider.TargetColors;
                if (colors != null)
                    _colors = colors.TargetColors;
                else
                    _colors = null;
            }
            else
                _colors = null;
            _errorHandler = errorHandler;
        }

        public override bool CheckOnlyElement()
        {
            return false;
        }

        /// <summary>
        /// Handles basic nodes whose path ends in "Color"; their value is either a raw uint color
        /// or a named style color.
        /// </summary>
        public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
        {
            if (node.CompletePath.EndsWith("Color") && _colors != null && node is IBasicTypeNode)
            {
                IBasicTypeNode colorNode = (IBasicTypeNode)node;
                uint? uiColor = null;
                if (colorNode.Value != null)
                {
                    if (colorNode.Value is uint)
                        uiColor = (uint)colorNode.Value;
                    else if (colorNode.Value is INamedStyleColor)
                    {
                        INamedStyleColor color = (INamedStyleColor)colorNode.Value;
                        IVisualizationStyleEntry entry;
                        Color clr;
                        // A named color uses the active style's Color entry when one exists under
                        // its canonical name, otherwise the color it was created with.
                        if (_style != null && _style.TryGetEntry(color.CanonicalName, out entry) && entry.Type == VisualizationStyleEntryType.Color)
                        {
                            clr = (Color)entry.Value;
                        }
                        else
                        {
                            clr = color.OriginalColor;
                        }
                        // ToArgb yields a signed int, so the cast keeps the raw bit pattern as an
                        // unsigned ARGB value.
                        uiColor = (uint)clr.ToArgb();
                    }
                }
                if (uiColor.HasValue)
                {
                    // Forcing the alpha byte to 0xFF makes, for example, 0x00FF0000 and 0x80FF0000
                    // both compare as 0xFFFF0000, the form the target list is matched against.
                    uiColor = uiColor | 0xff000000;	// target does not have alpha transparency for colors
                    Boolean bColorIsOk = false;
                    foreach (IVisualTargetColor checkColor in _colors)
                    {
                        if (checkColor.ColorValue == uiColor && uiColor != null)
                        {
                            bColorIsOk = true;
                            break;
                        }
                    }
                    if (!bColorIsOk)
                    {
                        // The color is shown in hexadecimal with a "16#" prefix, for example
                        // "16#FFFF0000".
                        String stError = String.Format(Strings.UnsupportedTargetColor_Error, String.Format("16#{0:X}", uiColor));
                        _errorHandler.AddError(VisualErrorSeverity.Error, stError, GetSourcePosition(iElemIndexOrID, node));
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Reports gradient fills and gradient styles when the target does not support gradients.
    /// </summary>
    internal class GradientConstraintChecker : StlyeBaseConstraintChecker
    {
        private IVisualErrorHandler _errorHandler;
        /// <summary>
        /// Gradient support of the target; stays false when no provider is found, so any gradient
        /// use is then reported.
        /// </summary>
        private Boolean bSupportGradient;

        public GradientConstraintChecker() : base() { }

        #region StyleConstraintChecker Members

        public override void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler)
        {
            IAvailableTargetConstraintsProvider4 provider = FindTargetConstraintProvider(targetProviders);
            if (provider != null)
            {
                this.bSupportGradient = provider.SupportGradientFill;
            }
            _errorHandler = errorHandler;
        }

        public override bool CheckOnlyElement()
        {
            return false;
        }

        public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
        {
            // A basic m_bUseGradient node set to true is an error on targets without gradient
            // support; its value must be a boxed bool for the cast.
            if (node.CompletePath.Equals("m_bUseGradient") && node is IBasicTypeNode && this.bSupportGradient == false)
            {
                if (((IBasicTypeNode)node).Value != null && (bool)((IBasicTypeNode)node).Value==true)
                {
                    _errorHandler.AddError(VisualErrorSeverity.Error, Strings.UnsupportetGradientFill_Error, GetSourcePosition(iElemIndexOrID, node));
                }
            }

            /* Check for gradient style */
            IVisualizationStyleEntry styleEntry;
            // The style test does not depend on the node's path, so it runs on each call to Check
            // and adds one error per call while a gradient style is active.
            if (_style != null && _style.TryGetEntry("Style", out styleEntry))
            {
                // Only these six style names count as gradient styles; any other value of the
                // Style entry passes.
                if (styleEntry.Value.ToString().Equals("STYLE3_GRADIENT1_LINEAR1") || styleEntry.Value.ToString().Equals("STYLE4_GRADIENT2_LINEAR2") ||
                    styleEntry.Value.ToString().Equals("STYLE5_GRADIENT3_AXIAL1") || styleEntry.Value.ToString().Equals("STYLE6_GRADIENT4_AXIAL2") ||
                    styleEntry.Value.ToString().Equals("STYLE7_GRADIENT5_DOUBLELINEAR1") || styleEntry.Value.ToString().Equals("STYLE8_GRADIENT6_DOUBLELINEAR2"))
                {
                    if (this.bSupportGradient == false)
                    {
                        _errorHandler.AddError(VisualErrorSeverity.Error, Strings.UnsupportetGradientStyle_Error, GetSourcePosition(iElemIndexOrID, node));
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Warns when a button image is positioned in a way the target cannot render.
    /// </summary>
    internal class ButtonImagePositionChecker : StlyeBaseConstraintChecker
    {
        private IVisualErrorHandler _errorHandler;
        /// <summary>
        /// Support flag read from the provider in Init; stays false when no provider is found.
        /// </summary>
        private Boolean bSupportImagePosition;

        public ButtonImagePositionChecker() : base()
        {
        }

        #region StyleConstraintChecker Members

        public override void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler)
        {
            IAvailableTargetConstraintsProvider5 provider = FindTargetConstraintProvider(targetProviders);
            if (provider != null)
            {
                this.bSupportImagePosition = provider.SupportButtonImagePosition;
            }
            _errorHandler = errorHandler;
        }

        public override bool CheckOnlyElement()
        {
            return false;
        }

        /// <summary>
        /// Only the horizontal and vertical bitmap alignment members are inspected, and only on
        /// targets lacking image position support.
        /// </summary>
        public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
        {
            if (node.CompletePath.Equals("m_BitmapInfo.m_eHorizontalAlignment") || node.CompletePath.Equals("m_BitmapInfo.m_eVerticalAlignment"))
            {
                if (node is IBasicTypeNode && bSupportImagePosition == false)
                {
                    if (((IBasicTypeNode)node).Value != null)
                    {
                        // VCENTER, BOTTOM, HCENTER and RIGHT are flagged; any other alignment
                        // value passes silently.
                        if (((IBasicTypeNode)node).Value.ToString().Equals("VCENTER") || ((IBasicTypeNode)node).Value.ToString().Equals("BOTTOM")
                            || ((IBasicTypeNode)node).Value.ToString().Equals("HCENTER") || ((IBasicTypeNode)node).Value.ToString().Equals("RIGHT"))
                        {
                            // This is a warning, not an error, unlike the other constraint
                            // checkers.
                            _errorHandler.AddError(VisualErrorSeverity.Warning, Strings.UnsupportetButtonImagePosition_Warning, GetSourcePosition(iElemIndexOrID, node));
                        }
                    }
                }
            }
        }

        #endregion
    }

}
