/*
 * Writes XML language-model elements for generated visualization code (global variable lists,
 * POUs, methods and a dialog struct type) and builds ST text snippets for profile-compatibility
 * checks and font initialisation. Each XML writer opens its outer element, writes an "interface"
 * child holding the declaration text and closes what it opened; POUs and methods also get a
 * sibling "body" element through GenerateLanguageModelBody. The font helpers chain:
 * HaveToGenerateFontDescription validates the node, GenerateFontDescriptionInitializationIf builds
 * the font assignments, and GenerateFontColorAssignment supplies the colour line.
 */
using Cd = PELTELOR.ElreVia.Core.LanguageModel;

using System;
using System.Collections;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;
using static PELTELOR.ElreVia.VisualObject.CodeGeneration.Attributes;

using Plc = PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Holds no state: every member is static and either writes to the given XmlWriter or returns a
    /// string, so calls may come in any order.
    /// </summary>
    public static class TextualLanguageModelUtils
    {

        /// <summary>
        /// Gets the declaration text from the helper's GenerateST; a null helper or an empty result
        /// gives a placeholder VAR_GLOBAL block with one empty statement, and the rest is done by
        /// the string overload.
        /// </summary>
        internal static void WriteGlobalVarList(XmlWriter writer, Guid guid, string stListName, DeclarationHelper dh, string stMessageGuid, string stGlobalInitSlot, VisuSignatureFlag flags)
        {
            string stDeclaration = null;
            if (dh != null)
                stDeclaration = dh.GenerateST();

            if (String.IsNullOrEmpty(stDeclaration))
                stDeclaration = "VAR_GLOBAL\n" +
                    ";\n" +
                    "END_VAR";
            WriteGlobalVarList(writer, guid, stListName, stDeclaration, stMessageGuid, stGlobalInitSlot, flags);
        }

        /// <summary>
        /// Throws only for a null writer; stListName and stMessageGuid are written as given, and an
        /// empty declaration gets the same placeholder block as in the other overload.
        /// </summary>
        internal static void WriteGlobalVarList(XmlWriter writer, Guid guid, string stListName, string stDeclaration, string stMessageGuid, string stGlobalInitSlot, VisuSignatureFlag flags)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (String.IsNullOrEmpty(stDeclaration))
                stDeclaration = "VAR_GLOBAL\n" +
                    ";\n" +
                    "END_VAR";

            writer.WriteStartElement("global-interface");
            writer.WriteAttributeString("id", guid.ToString());
            writer.WriteAttributeString("name", stListName);
            writer.WriteStartElement("interface");

            // write global init slot
            if (stGlobalInitSlot != null && stGlobalInitSlot.Length > 0)
                writer.WriteString(string.Format("{{attribute 'global_init_slot' := '{0}'}}", stGlobalInitSlot));

            // write attribute that our signature be evaluated
            Plc.SignatureFlag signatureFlag = 0L;
            // Only LinkAlways, Generated and SuperGlobal map to Plc.SignatureFlag bits; e.g.
            // LinkAlways|Generated sets both bits and the attribute carries their combined value
            // written as a long number.
            if ((flags & VisuSignatureFlag.LinkAlways) != 0)
                signatureFlag |= Plc.SignatureFlag.LinkAlways;
            if ((flags & VisuSignatureFlag.Generated) != 0)
                signatureFlag |= Plc.SignatureFlag.Generated;
            if ((flags & VisuSignatureFlag.SuperGlobal) != 0)
                signatureFlag |= Plc.SignatureFlag.SuperGlobal;
            // With none of the three flags set, no signature attribute is written at all.
            if (signatureFlag != 0)
                writer.WriteString(string.Format("{{attribute '{0}' := '{1}'}}", Plc.CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, (long)signatureFlag));

            // write flag that it must be checked by compiler, even if it is "Super Global"
            if ((flags & VisuSignatureFlag.CheckEvenIfSuperGlobal) != 0)
                writer.WriteString(string.Format("{{attribute '{0}'}}", Plc.CompileAttributes.ATTRIBUTE_CHECKSUPERGLOBAL));

            // write message guid and declaration
            if (stMessageGuid != null)
                writer.WriteString(stMessageGuid);
            writer.WriteString(stDeclaration);
            // Closes interface first, then global-interface, leaving the writer at the depth it
            // had on entry.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// A Guid.Empty POU id is rejected with ArgumentNullException like the null strings; the
        /// writer itself is not checked, and stMessageGuid is written both in the interface and
        /// again at the start of the body.
        /// </summary>
        public static void GeneratePouLanguagemodel(XmlWriter xmlwriter, string stName, Guid gdPou, string stDecl, string stImpl, string stMessageGuid)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            if (gdPou == Guid.Empty)
                throw new ArgumentNullException("gdPou");
            if (stDecl == null)
                throw new ArgumentNullException("stDecl");

            xmlwriter.WriteStartElement("pou");
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(gdPou));
            xmlwriter.WriteAttributeString("name", stName);
            xmlwriter.WriteStartElement("interface");
            // generate message guid
            xmlwriter.WriteString(stMessageGuid);
            // generate declaration
            xmlwriter.WriteString(stDecl);
            // Closing interface before the body makes body a sibling of interface inside pou
            // rather than a child of it.
            xmlwriter.WriteEndElement();
            // generate body
            GenerateLanguageModelBody(xmlwriter, stMessageGuid, stImpl);


            xmlwriter.WriteEndElement();
        }

        /// <summary>
        /// Same layout as the POU writer, but the element is "method", identified by gdMethod and
        /// tied to its owner by the pou-id attribute; both guids must be non-empty.
        /// </summary>
        public static void GenerateMethodLanguageModel(XmlWriter xmlwriter, string stName, Guid gdPou, Guid gdMethod, string stDecl, string stImpl, string stMessageGuid, bool bInhibitOnlineChange)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            if (gdPou == Guid.Empty)
                throw new ArgumentNullException("gdPou");
            if (gdMethod == Guid.Empty)
                throw new ArgumentNullException("gdMethod");
            if (stDecl == null)
                throw new ArgumentNullException("stDecl");

            xmlwriter.WriteStartElement("method");
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(gdMethod));
            xmlwriter.WriteAttributeString("pou-id", XmlConvert.ToString(gdPou));
            xmlwriter.WriteAttributeString("name", stName);
            xmlwriter.WriteStartElement("interface");
            // generate message guid
            xmlwriter.WriteString(stMessageGuid);
            // generate declaration
            xmlwriter.WriteString(stDecl);
            xmlwriter.WriteEndElement();
            // generate body
            GenerateLanguageModelBody(xmlwriter, stMessageGuid, stImpl);

            xmlwriter.WriteEndElement();
        }

        internal static void CreateDutForDialog(XmlWriter writer, string visuObjName, Guid dialogDutGuid, VisualizationInterfaceInfo itfInfo)
        {
            System.Diagnostics.Debug.Assert(visuObjName != null, "visuObjName != null");
            string typeName = visuObjName + Common.DIALOG_DUT_EXTENSION;

            writer.WriteStartElement("data-type");
            writer.WriteAttributeString("id", XmlConvert.ToString(dialogDutGuid));
            writer.WriteAttributeString("name", typeName);

            // Only an initial capacity guess (100 plus 100 per variable, so 5 variables gives
            // 600); the builder grows if the text is longer.
            StringBuilder sb = new StringBuilder(100 + itfInfo.Variables.Length * 100);
            sb.AppendFormat("{{implicit on}}\r\nTYPE {0}:\r\nSTRUCT\r\n", typeName);
            foreach (VarInfo vi in itfInfo.Variables)
            {
                if (vi.vartype == Cd.Operator.InitDecl) // if it's just a meta-tag (see MakeDeclarationLine in VcDialogTemplateGenerator), 
                    continue;// without a name, unused by the runtime, skip it: we can't create an element of empty name, and our 'vi.GetDeclaration' (IBSG 9043)

                sb.AppendFormat("{0}\r\n", vi.GetDeclaration());
            }
            sb.Append("END_STRUCT\r\nEND_TYPE\r\n{implicit off}\r\n");
            writer.WriteElementString("interface", sb.ToString());
            writer.WriteEndElement(); // data-type
        }

        public static string GetProfileCompatibilityError(string stPouName, long lNecessaryProfileId)
        {
            if (stPouName == null)
                throw new ArgumentNullException("stPouName");
            if (CompilerVersions.LT_V33)
                return String.Empty;
            if (lNecessaryProfileId < 0)
                lNecessaryProfileId = 0; // invalid id value provided, fall back to zero

            // Dots in the POU name become underscores for the define suffix so it stays an
            // identifier, e.g. "Lib.Visu" gives VISU_PROFILECOMPATIBILITY_IGNORE_Lib_Visu.
            string id = GeneratedVisuAttributes.GetProfileCompatibilityAttribute(lNecessaryProfileId);
            return String.Format("{{IF NOT hasattribute(pou:{0}, '{1}') AND hasattribute(pou:{0}, '{2}') AND NOT defined(VISU_PROFILECOMPATIBILITY_IGNORE) AND NOT defined(VISU_PROFILECOMPATIBILITY_IGNORE_{3}) }}\r\n" +
                "\t{{error '{4}' show_compile}}\r\n" +
                "{{END_IF}}\r\n",
                stPouName,
                id,
                "visuattr_hasprofilecompatibility",
                stPouName.Replace('.', '_'),
                Strings.VisuProfileMismatch_Error);
        }

        /// <summary>
        /// A named style colour yields a conditional block that uses the style variable if it is
        /// defined and otherwise warns at compile time and assigns the fallback; any other object
        /// must be a System.Drawing.Color.
        /// </summary>
        private static string GenerateFontColorAssignment(string stFontAccess, object objColor)
        {
            INamedStyleColor namedColor = objColor as INamedStyleColor;
            if (namedColor != null)
            {
                // write named style variable and fallback value
                string stWarningNameToCompile = String.Format(Strings.StyleValueNotDefined_Warning, namedColor.CanonicalName);
                string stIdentifier = StylesNamedObjectsHelper.GetNamedObjectIdentifier(namedColor.CanonicalName, true);
                string stFallbackValue = namedColor.FallbackValue.ToString();
                return String.Format("\r\n" +
                    "{{IF defined(variable:{0})}}\r\n" +
                    "\t{1}.Color := {0};\r\n" +
                    "{{ELSE}}\r\n" +
                    "\t{{warning '{2}' show_compile}}\r\n" +
                    "\t{1}.Color := {3};\r\n" +
                    "{{END_IF}}\r\n",
                    stIdentifier, stFontAccess, stWarningNameToCompile, stFallbackValue);
            }
            else
            {
                System.Diagnostics.Debug.Assert(objColor is System.Drawing.Color, "color is System.Drawing.Color");
                System.Drawing.Color color = (System.Drawing.Color)objColor;
                // Casting ToArgb to uint prints the colour unsigned: opaque red has ToArgb -65536,
                // written as 4294901760.
                return String.Format("{0}.Color := {1};", stFontAccess, (uint)color.ToArgb());
            }
        }

        /// <summary>
        /// Returns three lines assigning Name (quoted), Height from the font size and Flags from
        /// the converted style, each prefixed by stCurAccess.
        /// </summary>
        private static string GenerateFontDescriptionInitializationHelp(IFontDescription fontDesc, string stCurAccess)
        {
            System.Diagnostics.Debug.Assert(fontDesc != null, "fontDesc != null");
            System.Diagnostics.Debug.Assert(stCurAccess != null, "stCurAccess != null");

            string stFontAssignments =
                String.Format("{0}.Name := '{1}';\r\n" +
                 "{0}.Height := {2};\r\n" +
                 "{0}.Flags := {3};\r\n",
                 stCurAccess, fontDesc.Name, fontDesc.Size,
                 Utilities.ConvertFontStyle(fontDesc.Style));

            return stFontAssignments;
        }

        /// <summary>
        /// Convenience overload for callers that need only the yes/no answer and discard the font.
        /// </summary>
        internal static bool HaveToGenerateFontDescription(IStructuredTypeNode stn, CodeGenContext context)
        {
            IFontDescription fontDesc;
            return HaveToGenerateFontDescription(stn, context, out fontDesc);
        }

        /* checks that following are satisfied:
         * - stn has value
         * - value is ArrayList
         * - ArrayList contains at least one element
         * - first element is IFontDescription
         * - stn has the attribute "EditorType" with value "Font"
         * - exported version of ELREVIA file supports attributes
         */
        private static bool HaveToGenerateFontDescription(IStructuredTypeNode stn, CodeGenContext context, out IFontDescription fontDesc)
        {
            System.Diagnostics.Debug.Assert(stn != null, "stn != null");
            System.Diagnostics.Debug.Assert(context != null, "context != null");
            // fontDesc is cleared so the early false returns leave it null; note that when only
            // the EditorType attribute check fails, fontDesc already holds the font, so callers
            // must go by the return value.
            fontDesc = null;

            // valid STN?
            IStructuredTypeNodeHasValue stnWithValue = stn as IStructuredTypeNodeHasValue;
            if (stnWithValue == null)
                return false;

            // correct value of STN?
            ArrayList values = stnWithValue.Value as System.Collections.ArrayList;
            if (values == null)
                return false;

            // not empty?
            if (values.Count < 1)
                return false;

            // is font?
            fontDesc = values[0] as IFontDescription;
            if (fontDesc == null)
                return false;

            // attribute available?
            if (!Utilities.NodeHasAttribute(stn, CommonAttributes.VcFontAttribute, context.LanguageModelVersionCombined, "EditorType") ||
                (stn.Attributes.GetAttributeValue("EditorType") != "Font"))
                return false;

            // looks like we have a valid font
            return true;
        }

        /// <summary>
        /// Returns null when the node carries no usable font; otherwise ST text assigning the font
        /// (named style or plain) followed by its colour assignment.
        /// </summary>
        internal static string GenerateFontDescriptionInitializationIf(IStructuredTypeNode stn, CodeGenContext context, string stCurAccess)
        {
            System.Diagnostics.Debug.Assert(stn != null, "stn != null");
            System.Diagnostics.Debug.Assert(context != null, "context != null");
            System.Diagnostics.Debug.Assert(stCurAccess != null, "stCurAccess != null");

            IFontDescription fontDesc;
            if (!HaveToGenerateFontDescription(stn, context, out fontDesc)) // do we have a font ?
                return null;

            INamedStyleFont namedFont = fontDesc as INamedStyleFont;
            if (namedFont != null) // Named Definition
            {
                // write named style variable and fallback value
                string stIdentifier = StylesNamedObjectsHelper.GetNamedObjectIdentifier(namedFont.CanonicalName, true);
                string stWarningNameToCompile = String.Format(Strings.StyleValueNotDefined_Warning, namedFont.CanonicalName);
                string stFontColorAssignment = GenerateFontColorAssignment(stCurAccess, namedFont.FontColor);
                // The explicit cast throws InvalidCastException if a named font's fallback is not
                // an IFontDescription.
                IFontDescription fallback = (IFontDescription)namedFont.FallbackValue;
                string stDefaultFontAssignments = GenerateFontDescriptionInitializationHelp(fallback, stCurAccess);
                // The named branch always wraps its text in implicit on/off, whatever the compiler
                // version; the ELSE part assigns the fallback font field by field after a
                // compile-time warning.
                string stFontAssignments =
                    String.Format("{{implicit on}}\r\n" +
                    "{{IF defined(variable:{0})}}\r\n" +
                    "\t{1} := {0};\r\n" +
                    "{{ELSE}}\r\n" +
                    "\t{{warning '{2}' show_compile}}\r\n" +
                    "\t{3}\r\n" +
                    "{{END_IF}}\r\n" +
                    "{4}\r\n" +
                    "{{implicit off}}",
                    stIdentifier, stCurAccess, stWarningNameToCompile, stDefaultFontAssignments, stFontColorAssignment);

                return stFontAssignments;
            }
            else // an override native font
            {
                string stFontAssignments = GenerateFontDescriptionInitializationHelp(fontDesc, stCurAccess), stFontColorAssignment;
                stFontColorAssignment = GenerateFontColorAssignment(stCurAccess, fontDesc.Color);
                string implicitAnnotation = String.Empty, implicitAnnotationCloser = String.Empty;
                if (CompilerVersions.GE_V35)
                {
                    implicitAnnotation = "{implicit on}" + Environment.NewLine;
                    implicitAnnotationCloser = "{implicit off}" + Environment.NewLine;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append(implicitAnnotation);
                sb.Append(stFontAssignments);
                sb.Append(stFontColorAssignment);
                sb.Append(implicitAnnotationCloser);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Writes the body element; a null message guid becomes empty and a null implementation
        /// becomes ";" so the body always holds at least an empty statement.
        /// </summary>
        private static void GenerateLanguageModelBody(XmlWriter xmlwriter, string stMessageGuid, string stImpl)
        {
            if (stMessageGuid == null)
                stMessageGuid = String.Empty;
            if (stImpl == null)
                stImpl = ";";

            xmlwriter.WriteStartElement("body");
            xmlwriter.WriteString(stMessageGuid);
            xmlwriter.WriteString(stImpl);
            xmlwriter.WriteEndElement();
        }
    }
}
