/*
 * Defines a shared list type whose elements are parsed as strings. Each element may be written
 * either as an identifier, which yields its name, or as a string literal, which yields its value.
 */
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ComposerSequenceEditor {
    class DTVarList : DTList<string> {

        public static DTVarList Instance {
            get { return s_inst; }
        }
        static DTVarList s_inst = new DTVarList();

        public DTVarList()
            : base(MSEStrings.MSpec_Type_MSEList, ParseMSEListElem) { }

        static string ParseMSEListElem(IParserArgs args) {
            IMToken tkToken;
            // The predicate admits only identifier or string-literal tokens. When ParseToken
            // returns false, the element parses to null.
            if(!PH.ParseToken<IMToken>(args, MSEStrings.MSpec_Type_MSEList, tt => tt.TokenType == EMTokenType.TT_ID || PH.IsStringLit(tt), out tkToken)) {
                return null;
            }

            if(tkToken.TokenType == EMTokenType.TT_ID) {
                IMTokenId ttId = (IMTokenId)tkToken;
                return ttId.Name;
            } else {
                IMTokenLit ttLit = (IMTokenLit)tkToken;
                return (string)ttLit.Value;
            }
        }
    }
}
