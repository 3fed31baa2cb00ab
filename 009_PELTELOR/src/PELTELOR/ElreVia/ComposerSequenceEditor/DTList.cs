/*
 * Parses a bracketed, comma-separated list such as [a, b, c] into a List<T>. It hands each element
 * to the parse function supplied at construction and uses the PH helpers for brackets, commas and
 * end of input. ParseSeq is the generic loop, and Parse fixes its end test to "]" and its
 * separator to ",".
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor {
  class DTList<T> : IDefType where T:class {
    string m_stDisplayName;
    Fun1<IParserArgs,T> m_parseElem;
    public DTList(string stDisplayName,Fun1<IParserArgs,T> parseElem){
      m_stDisplayName = stDisplayName;
      m_parseElem = parseElem;
    }
    public string DisplayName {
      get { return m_stDisplayName; } 
    }
    /// <summary>
    /// Succeeds only when the whole input is consumed. For example, "[]" gives an empty list, while
    /// "[a b]" fails at the missing comma; on failure val is null.
    /// </summary>
    public bool Parse(IParserArgs args,out object val) {
      List<T> vals;
      if (!PH.ParseOP(args,"[") ||
          !ParseSeq(args,PeekEnd,ParseSep,m_parseElem,out vals) ||
          !PH.ParseOP(args,"]") ||
          !PH.ParseEOI(args)) {
        val = null;
        return false;
      }
      val = vals;
      return true;
    }
    static bool PeekEnd(IParserArgs args) {
      return PH.PeekOP(args,"]");
    }
    static bool ParseSep(IParserArgs args) {
      return PH.ParseOP(args,",");
    }
    /// <summary>
    /// A null result from parseElem counts as failure. On any failure elems is null rather than a
    /// partial list, so callers see either the whole list or nothing.
    /// </summary>
    public static bool  ParseSeq(IParserArgs args,Fun1<IParserArgs,bool> peekEnd,Fun1<IParserArgs,bool> parseSep,Fun1<IParserArgs,T> parseElem,out List<T> elems) {
      if (peekEnd(args)) {
        elems = new List<T>();
        return true;
      }
      T elem = parseElem(args);
      if (elem == null) {
        elems = null;
        return false;
      }
      elems = new List<T>();
      elems.Add(elem);
      while (!peekEnd(args)) {
        if (!parseSep(args) || (elem = parseElem(args)) == null) {
          elems = null;
          return false;
        }
        elems.Add(elem);
      }
      return true;
    }
  } // end of class DTList<T>
}
