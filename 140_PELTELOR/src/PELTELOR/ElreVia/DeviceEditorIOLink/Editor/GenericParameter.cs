/*
 * Builds an IODD variable definition from user-entered parameter values, together with a UI
 * reference and a VariableInstance for it. The values come either from an AddParameterDialog or as
 * explicit arguments. Both constructors copy the values into the public fields and then run
 * initParameter, which reads those fields, so they must be set first. initParameter also adds the
 * name as a text entry to the primary language of the IODD held by ioddTools, so each construction
 * changes that shared document.
 */
using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    public class GenericParameter
    {
        public VariableT variable;
        public UIVariableRefT variableRef;
        public VariableInstance variableInstance;

        public string VarName;
        public UInt16 Index;
        public byte Subindex;
        public string AccessRights;
        public string Datatype;
        public UInt16 BitLength;
        public Byte FixedLength;
        public string Encoding;

        /// <summary>
        /// Shared by all instances and incremented once per construction, so within one process
        /// each parameter gets a distinct key such as genericParameter_0, then genericParameter_1;
        /// it starts again at zero in a new process.
        /// </summary>
        private static int textRefKey;

        public GenericParameter(IODDTools ioddTools, AddParameterDialog dialog)
        {
            this.VarName = dialog.VarName;
            this.Index = dialog.Index;
            this.Subindex = dialog.Subindex;
            this.AccessRights = dialog.AccessRights;
            this.Datatype = dialog.Datatype;
            this.BitLength = dialog.BitLength;
            this.FixedLength = dialog.FixedLength;
            this.Encoding = dialog.Encoding;
            this.initParameter(ioddTools);
        }

        public GenericParameter(IODDTools ioddTools, string varName, UInt16 index, byte subindex, string accessRights, string datatype, UInt16 bitLength, byte fixedLength, string encoding)
        {
            this.VarName = varName;
            this.Index = index;
            this.Subindex = subindex;
            this.AccessRights = accessRights;
            this.Datatype = datatype;
            this.BitLength = bitLength;
            this.FixedLength = fixedLength;
            this.Encoding = encoding;
            this.initParameter(ioddTools);
        }

        private void initParameter(IODDTools ioddTools)
        {
            // The same generated key serves as the text id, the variable Id and the VariableId of
            // the UI reference, which is what ties the three objects together.
            string textRef = "genericParameter_" + (textRefKey++).ToString();
            ioddTools.IODD.ExternalTextCollection.PrimaryLanguage.Text.Add(new TextDefinitionT(textRef, VarName));

            this.variable = new VariableT(this.Index);
            this.variable.Name = new TextRefT(textRef);
            this.variable.Id = textRef;
            // Strings other than rw, ro or wo leave the variable's access rights at whatever
            // VariableT sets by default.
            switch (AccessRights)
            {
                case "rw": this.variable.AccessRights = AccessRightsT.rw; break;
                case "ro": this.variable.AccessRights = AccessRightsT.ro; break;
                case "wo": this.variable.AccessRights = AccessRightsT.wo; break;
            }
            // BitLength is used only by the two integer types and FixedLength only by the
            // octet-string and string types; an unknown Datatype leaves Item unset.
            switch (Datatype)
            {
                case "IntegerT":
                    variable.Item = new IntegerT(this.BitLength); break;
                case "UIntegerT":
                    variable.Item = new UIntegerT(this.BitLength); break;
                case "Float32T":
                    variable.Item = new Float32T(); break;
                case "BooleanT":
                    variable.Item = new BooleanT(); break;
                case "OctetStringT":
                    variable.Item = new OctetStringT(this.FixedLength); break;
                case "StringT":
                    // Any Encoding other than exactly "UTF8" falls back to ISO-8859-1.
                    CharacterEncodingT characterEncoding = this.Encoding == "UTF8" ? CharacterEncodingT.UTF8 : CharacterEncodingT.ISO_8859_1;
                    variable.Item = new StringT(this.FixedLength, characterEncoding); break;
                case "TimeT":
                    variable.Item = new TimeT(); break;
                case "TimeSpanT":
                    variable.Item = new TimeSpanT(); break;
            }
            this.variableRef = new UIVariableRefT();
            this.variableRef.VariableId = textRef;
            // Built last because it takes the completed variable together with the subindex.
            this.variableInstance = new VariableInstance(this.variable, this.Subindex, ioddTools);
        }
    }
}
