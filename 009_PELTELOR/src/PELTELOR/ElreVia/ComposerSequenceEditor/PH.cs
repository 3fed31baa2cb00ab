using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// Class with Parser helper methods.
    /// </summary>
    internal static class PH
    {
        /// <summary>
        /// Parses the EOI (end-of-input).
        /// </summary>
        public static bool ParseEOI(IParserArgs args)
        {
            // Any token other than Eoi left in the stream is reported as unexpected input at that
            // token's position.
            if (!IsEOI(args))
            {
                IMToken t = args.Tokens.Peek();
                string stMsg = string.Format(MSEStrings.Err_Prs_UnexpectedInput_1, t);
                Error(args, stMsg, t);
                return false;
            }

            // The stream may run out without a final Eoi token; that also counts as the end of
            // input.
            if(args.Tokens.HasToken)
                args.Tokens.Consume();

            return true;
        }

        /// <summary>
        /// Are we at the end of the input?
        /// </summary>
        public static bool IsEOI(IParserArgs args)
        {
            // This is true when no token is left or when the next token is Eoi. It never consumes
            // anything.
            return (!(args.Tokens.HasToken && EMTokenType.Eoi != args.Tokens.Peek().TokenType));
        }

        /// <summary>
        /// Parses a single element identifier.
        /// Like MID.
        /// </summary>
        public static bool ParseID(IParserArgs args, string stExpectedText, out string stName)
        {
            IMTokenId id;
            bool bRes = ParseID(args, stExpectedText, out id);
            // On failure stName is an empty string, not null.
            stName = bRes ? id.Name : "";
            return bRes;
        }

        /// <summary>
        /// Parses a single element identifier.
        /// Like MID.
        /// </summary>
        public static bool ParseID(IParserArgs args, string stExpectedText, out IMTokenId tId)
        {
            return ParseTokenWithType<IMTokenId>(args, stExpectedText, EMTokenType.Id, out tId);
        }

        /// <summary>
        /// Parses a qualified identifier.
        /// Like DataTypeIdentifier and VariableName in the Syntax.
        /// </summary>
        public static bool ParseQId(IParserArgs args, string stExpectedText, out string stName)
        {
            IMTokenId tIdFirst, tIdLast;
            return ParseQId(args, stExpectedText, out stName, out tIdFirst, out tIdLast);
        }

        /// <summary>
        /// Parses a qualified identifier.
        /// Like DataTypeIdentifier and VariableName in the Syntax.
        /// </summary>
        public static bool ParseQId(IParserArgs args, string stExpectedText, out string stName, out IMTokenId tIdFirst, out IMTokenId tIdLast)
        {
            // This parses "A.B.C" into stName "A.B.C", with tIdFirst set to A and tIdLast set to
            // C. A '.' must be followed by another identifier. For "A." the dot stays consumed,
            // and the call fails with stName "".
            tIdLast = null;
            if (!ParseID(args, stExpectedText, out tIdFirst))
            {
                stName = "";
                return false;
            }
            string stRest = "";
            if (PeekOP(args, "."))
            {
                args.Tokens.Consume();
                IMTokenId tIdRestFirst;
                if (!ParseQId(args, stExpectedText, out stRest, out tIdRestFirst, out tIdLast))
                {
                    stName = "";
                    return false;
                }
            }
            else
            {
                tIdLast = tIdFirst;
            }
            stName = tIdFirst.Name + (stRest == "" ? "" : "." + stRest);

            return true;
        }

        /// <summary>
        /// Parses a keyword of a given type.
        /// </summary>
        public static bool ParseKeyword(IParserArgs args, EMTokenType type)
        {
            IMToken tDummy;
            return ParseKeyword(args, type, out tDummy);
        }

        /// <summary>
        /// Parses a keyword of a given type.
        /// </summary>
        public static bool ParseKeyword(IParserArgs args, EMTokenType type, out IMToken t)
        {
            // The expected text shown in the error is built from the token type's name.
            return ParseTokenWithType<IMToken>(args, string.Format(MSEStrings.Prs_Prod_Keyword_1, type), type, out t);
        }

        /// <summary>
        /// Parses a symbol.
        /// </summary>
        public static bool ParseOP(IParserArgs args, string stOp)
        {
            IMTokenOp tDummy;
            return ParseOP(args, stOp, out tDummy);
        }

        /// <summary>
        /// Parses a symbol.
        /// </summary>
        public static bool ParseOP(IParserArgs args, string stOp, out IMTokenOp t)
        {
            IMToken tRes;
            // The token type is tested before the cast, so a non-operator token fails cleanly
            // instead of throwing.
            bool bRes = ParseToken<IMToken>(args, string.Format(MSEStrings.Prs_Prod_Operator_1, stOp), delegate(IMToken t_) 
                                                                                                       {
                                                                                                           return (t_.TokenType == EMTokenType.Op &&
                                                                                                                   ((IMTokenOp)t_).Operator == stOp);
                                                                                                       }, 
                                  out tRes);
            if (bRes)
                t = (IMTokenOp)tRes;
            else
                t = null;
            return bRes;
        }

        /// <summary>
        /// Parses an integer literal.
        /// </summary>
        public static bool ParseIntLit(IParserArgs args, out IMTokenIntLit tLit)
        {
            return ParseToken<IMTokenIntLit>(args, MSEStrings.Prs_Prod_IntLit, IsIntLit, out tLit);
        }
        
        /// <summary>
        /// Parses a string literal.
        /// </summary>
        public static bool ParseStringLit(IParserArgs args, out IMTokenLit tLit)
        {
            return ParseToken<IMTokenLit>(args, MSEStrings.Prs_Prod_StringLit, IsStringLit, out tLit); 
        }

        public static bool ParseUntypedNumericLit(IParserArgs args, out IMTokenLit tNLit)
        {
            return ParseToken<IMTokenLit>(args, MSEStrings.Prs_Prod_UntypedNumericLiteral, IsUntypedNumericLit, out tNLit);
        }

        /// <summary>
        /// Only literals of class AnyInt or AnyReal count. Typed literals and string literals are
        /// rejected.
        /// </summary>
        public static bool IsUntypedNumericLit(IMToken t)
        {
            if (t.TokenType == EMTokenType.Lit)
            {
                var tLit = (IMTokenLit)t;
                return (tLit.Class == TypeClass.AnyInt || tLit.Class == TypeClass.AnyReal);
            }
            return false;
        }

        /// <summary>
        /// Parses a literal.
        /// </summary>
        public static bool ParseLit(IParserArgs args, out IMTokenLit tLit)
        {
            return ParseTokenWithType<IMTokenLit>(args, MSEStrings.Prs_Prod_Lit, EMTokenType.Lit, out tLit); 
        }

        /// <summary>
        /// Is an integer literal?
        /// </summary>
        public static bool IsIntLit(IMToken t)
        {
            // The 'as' check rejects Lit tokens that are not integer literals here, so the cast in
            // ParseToken cannot fail for them.
            return t.TokenType == EMTokenType.Lit && (t as IMTokenIntLit) != null;
        }

        /// <summary>
        /// Is a String literal?
        /// </summary>
        public static bool IsStringLit(IMToken t)
        {
            if (t.TokenType == EMTokenType.Lit)
            {
                var tLit = (IMTokenLit)t;
                return (tLit.Class == TypeClass.String || tLit.Class == TypeClass.WString);
            }
            return false;
        }

        #region ParseFlags, ParseEnum

        /// <summary>
        /// Parses Flags that are bit-or'ed.
        /// Like a token stream of 'OB2 | OB5' with 'OB2' and 'OB5' in <paramref name="flags"/>.
        /// </summary>
        public static bool ParseFlags(IParserArgs args, IDictionary<string, ulong> flags, out ulong ulResult)
        {
            // "OB2 | OB5" gives flags["OB2"] | flags["OB5"]. Repeating a flag has no effect. If
            // any name after a '|' is unknown, the whole call returns 0 and false, even though
            // earlier flags already parsed.
            ulong ulFlag = 0,
                  ulRest = 0;
            if (!ParseFlag(args, flags, out ulFlag))
            {
                ulResult = 0;
                return false;
            }
            if (PeekOP(args, "|"))
            {
                args.Tokens.Consume();
                if (!ParseFlags(args, flags, out ulRest))
                {
                    ulResult = 0;
                    return false;
                }
            }
            ulResult = ulFlag | ulRest;
            return true;
        }

        /// <summary>
        /// The token must be an identifier whose name is a key of flags. Matching follows the
        /// dictionary's own key comparer.
        /// </summary>
        private static bool ParseFlag(IParserArgs args, IDictionary<string, ulong> flags, out ulong ulFlag)
        {
            IMTokenId tId;
            if (!ParseToken<IMTokenId>(args, GetFlagExpectedMsg(flags),
                       delegate(IMToken t)
                       {
                           IMTokenId tID = t as IMTokenId;
                           return (tID != null && flags.ContainsKey(tID.Name));
                       },
                       out tId))
            {
                ulFlag = 0;
                return false;
            }
            ulFlag = flags[tId.Name];
            return true;
        }

        /// <summary>
        /// Parses an enum value. Like a token stream of 'Val1' with 'Val1' and 'Val2' in <paramref name="vals"/>.
        /// </summary>
        /// <returns>false if error.</returns>
        public static bool ParseEnum(IParserArgs args, IDictionary<string, long> vals, out long lResult)
        {
            IMTokenId tId;
            if (!ParseToken<IMTokenId>(args, GetEnumExpectedMsg(vals),
                                       delegate(IMToken t)
                                       {
                                           IMTokenId tID = t as IMTokenId;
                                           return (tID != null && vals.ContainsKey(tID.Name));
                                       },
                                       out tId))
            {
                // A result of -1 also marks failure, so a dictionary value of -1 can only be told
                // apart by the return value.
                lResult = -1;
                return false;
            }
            lResult = vals[tId.Name];
            return true;
        }

        #endregion

        /// <summary>
        /// Parses a token with a certain token type.
        /// </summary>
        public static bool ParseTokenWithType<T>(IParserArgs args, string stExpectedText, EMTokenType type, out T tOut)
        {
            return ParseToken<T>(args, stExpectedText, delegate(IMToken t) { return (t.TokenType == type); }, out tOut);
        }
        
        /// <summary>
        /// Low-Level Parse method.
        /// Does all the error checking.
        /// </summary>
        public static bool ParseToken<T>(IParserArgs args, string stExpectedText, Fun1<IMToken, bool> pred, out T tOut)
        {
            // At the end of input there is no token to point at, so the error uses the stream's
            // current line and column with length 0.
            if (IsEOI(args))
            {
                string stMsg = string.Format(MSEStrings.Err_Prs_UnexpectedInput_1, stExpectedText);
                Error(args, stMsg, args.Tokens.CurrentLine, args.Tokens.CurrentColumn, 0);
                tOut = default(T);
                return false;

            }
            // A rejected token is left in the stream. Every Parse method consumes a token only on
            // success, and adds one error to args.Messages on failure.
            if (!pred(args.Tokens.Peek()))
            {
                IMToken t = args.Tokens.Peek();
                string stMsg = string.Format(MSEStrings.Err_Prs_UnexpectedTok_2, t, stExpectedText);
                Error(args, stMsg, t);
                tOut = default(T);
                return false;
            }
            // The predicate must accept only tokens that are of type T. Otherwise this cast throws
            // InvalidCastException.
            tOut = (T)args.Tokens.Peek();
            args.Tokens.Consume();
            return true;
        }

        /// <summary>
        /// Is <paramref name="stOp"/> the next token?
        /// </summary>
        public static bool PeekOP(IParserArgs args, string stOp)
        {
            return PeekToken(args, delegate(IMToken t) { return t.TokenType == EMTokenType.Op && ((IMTokenOp)t).Operator == stOp; });
        }

        /// <summary>
        /// Is token of type <paramref name="type"/> the next token?
        /// </summary>
        public static bool PeekTokenByType(IParserArgs args, EMTokenType type)
        {
            return PeekTokenByTypes(args, type);
        }

        /// <summary>
        /// Are any tokens of the types <paramref name="types"/> the next type?
        /// </summary>
        public static bool PeekTokenByTypes(IParserArgs args, params EMTokenType[] types)
        {
            return args.Tokens.HasToken && Fun.FindFirstEqIdx(args.Tokens.Peek().TokenType, types) != -1;
        }

        /// <summary>
        /// Low-Level Peek.
        /// </summary>
        public static bool PeekToken(IParserArgs args, Fun1<IMToken, bool> pred)
        {
            // This never consumes a token, and it returns false on an empty stream. An Eoi token
            // is still handed to the predicate.
            return args.Tokens.HasToken && pred(args.Tokens.Peek());
        }

        /// <summary>
        /// Message to display on enum parse error.
        /// </summary>
        private static string GetEnumExpectedMsg(IDictionary<string, long> dvals)
        {
            return string.Format(MSEStrings.Prs_Prod_EnumValues_1, ListH.ToStr(dvals.Keys));
        }

        /// <summary>
        /// Message to display on flag parse error.
        /// </summary>
        private static string GetFlagExpectedMsg(IDictionary<string, ulong> flags)
        {
            return string.Format(MSEStrings.Prs_Prod_FlagValues_1, ListH.ToStr(flags.Keys));
        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        public static void Error(IParserArgs args, string stMsg, IMToken t)
        {
            Error(args, stMsg, t.Pos);
        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        public static void Error(IParserArgs args, string stMsg, ITokPos pos)
        {
            Error(args, stMsg, pos.Line, pos.Column, pos.Length);
        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        public static void Error(IParserArgs args, string stMsg, int iLine, int iCol, int iLen)
        {
            // Every parse error is logged with Error severity. The position is mapped to the
            // source through args.CreateSourcePos.
            args.Messages.Add(new Msg(ELogSeverity.Error, stMsg, args.CreateSourcePos(iLine, iCol, iLen)));
        }

        /// <summary>
        /// Is a range from two given positions.
        /// Overlaps tokens include themselves.
        /// </summary>
        private static ITokPos RangePos(ITokPos pFirst, ITokPos pLast)
        {
            // The range starts at the first token and ends at the end of the last one. A first
            // token at offset 10 and a last token at offset 20 with length 3 give length 13. Line
            // and column come from the first token.
            return new TokPos(pFirst.StartOffset, pFirst.Line, pFirst.Column, (pLast.StartOffset - pFirst.StartOffset) + pLast.Length);
        }

        /// <summary>
        /// Is a range from two given tokens.
        /// Overlaps tokens include themselves.
        /// </summary>
        public static ITokPos RangePos(IMToken tFirst, IMToken tLast)
        {
            return RangePos(tFirst.Pos, tLast.Pos);
        }


        /// <summary>
        /// Create source pos from token.
        /// </summary>
        public static ISourcePos CreatePos(ParserArgs args, IMToken t)
        {
            return args.CreateSourcePos(t.Pos.Line, t.Pos.Column, t.Pos.Length);
        }

        /// <summary>
        /// Create source pos from first and last token.
        /// </summary>
        public static ISourcePos CreatePos(ParserArgs args, IMToken tFirst, IMToken tLast)
        {
            ITokPos pRange = RangePos(tFirst, tLast);
            return args.CreateSourcePos(pRange.Line, pRange.Column, pRange.Length);
        }

        /// <summary>
        /// Parses Vals.
        /// </summary>
        public static IList<IMToken> ParseVals(ParserArgs args)
        {
            // This reads one or more Id, Op or Lit tokens in a row and stops without error at the
            // first other token. If the first token is not a Val, it returns an empty list and
            // logs one error.
            var tokens = new List<IMToken>();
            IMToken v;
            if (ParseVal(args, out v))
            {
                tokens.Add(v);
                if (PeekVal(args))
                {
                    tokens.AddRange(ParseVals(args));
                }
            }
            return tokens;
        }


        /// <summary>
        /// Parses an Val.
        /// </summary>
        private static bool ParseVal(ParserArgs args, out IMToken v)
        {
            return ParseToken<IMToken>(args, MSEStrings.Prs_Prod_Val, IsVal, out v);
        }

        /// <summary>
        /// Is Val.
        /// </summary>
        private static bool IsVal(IMToken t)
        {
            switch (t.TokenType)
            {
                case EMTokenType.Id:
                case EMTokenType.Op:
                case EMTokenType.Lit:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Is an Val the next thing?
        /// </summary>
        private static bool PeekVal(ParserArgs args)
        {
            return PeekToken(args, IsVal);
        }
    }
}
