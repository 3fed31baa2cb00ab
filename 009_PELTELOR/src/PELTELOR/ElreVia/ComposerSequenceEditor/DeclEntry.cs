/*
 * Supplies the declaration, entry and definition specs that the composer uses to check and
 * navigate sequence declarations. DeclSpec bundles a check delegate, section specs and extension
 * declaration creators. InsertDeclSpec accepts every declaration and has no entries and an empty
 * parent path. EntrySpec holds a name, a mandatory flag and the allowed modifiers.
 * DefSpecDeclRefList extends EntrySpec to resolve go-to-definition for an identifier token by
 * searching the declaration's sections.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor {

  class DeclSpec : IDeclSpec {
    CheckDecl m_check;
    List<ISecSpec> m_specs;
    List<IExtensionDeclCreator> m_extDeclCreators;
    public DeclSpec(CheckDecl check, IEnumerable<ISecSpec> specs,IEnumerable<IExtensionDeclCreator> extDeclCreators) {
      // Any null argument, or any null element in either sequence, throws before any field is set.
      if (check == null || specs == null || extDeclCreators==null || Fun.Exists(specs, s => s == null)||Fun.Exists(extDeclCreators, e=> e==null))
        throw new ArgumentNullException("DeclSpec");
      m_check = check;
      m_specs = ListH.Create<ISecSpec>(specs);
      m_extDeclCreators = ListH.Create<IExtensionDeclCreator>(extDeclCreators);
    }
    public IList<ISecSpec> SecSpecs {
      get{ return m_specs; }
    }
    public bool Check(IAnalyzerArgs args, IMDecl mdcl, IMDecl mdclFull) {
      return m_check(args,mdcl,mdclFull);
    }

    public IList<IExtensionDeclCreator> DeclCreators {
      get { return m_extDeclCreators; }
    }
    // The composer reads the creators under this name.
    public IList<IExtensionDeclCreator> Creators {
      get { return m_extDeclCreators; }
    }
  }

  class InsertDeclSpec : IInsertDeclSpec {
    public IList<IEntrySpec> EntrySpecs { 
      // A new empty list is built on each call, so items a caller adds to it are not kept.
      get{ return new List<IEntrySpec>(); } 
    }

    public bool Check(IAnalyzerArgs args, IMDecl mdcl, IMDecl mdclFull) {
      return true;
    }
    public string ParentSecPath { 
      get { return string.Empty; } 
    }
  }

  class EntrySpec : IEntrySpec {
    string m_stName;
    bool m_bIsMandatory;
    IList<string> m_allowedModifiers;

    /// <summary>
    /// Throws for a null or empty name or null modifiers. The modifier list is stored as given, so
    /// later changes by the caller show through AllowedModifiers.
    /// </summary>
    public EntrySpec(string stName,bool bIsMandatory,IList<string> allowedModifiers) {
      if (string.IsNullOrEmpty(stName) || allowedModifiers==null)
        throw new ArgumentException("EntrySpec");
      m_stName = stName;
      m_bIsMandatory = bIsMandatory;
      m_allowedModifiers = allowedModifiers;
    }
    public EntrySpec(string stName,bool bIsMandatory) : this(stName,bIsMandatory,new List<string>()) { }

      public string Name {
      get{ return m_stName; }
    }

    public bool IsMandatory {
      get{ return m_bIsMandatory; }
    }

    public IList<string> AllowedModifiers {
      get { return m_allowedModifiers; }
    }
  }

  class DefSpecDeclRefList : EntrySpec,IDefSpec,IGotoDefinition {
    /// <summary>
    /// Selects the search mode. When false, only IDef entries are matched. When true, only ISec
    /// entries are matched and searched recursively.
    /// </summary>
    bool m_SearchSec;

    public DefSpecDeclRefList(string stName, bool bIsMandatory, IList<string> allowedModifiers,bool SearchSec)
      : base(stName, bIsMandatory, allowedModifiers) {
        m_SearchSec = SearchSec;
      }

    public DefSpecDeclRefList(string stName, bool bIsMandatory,bool SearchSec)
      : this(stName, bIsMandatory, new List<string>(), SearchSec) { }

    public IDefType Type {
      get{ return DTVarList.Instance; }
    }

    /// <summary>
    /// Non-identifier tokens are skipped, and names are compared with string.Equals, which is
    /// case-sensitive.
    /// </summary>
    private bool ValTokenIdsContainString(IList<IMToken> tokList, string str) {
      foreach (IMToken tok in tokList) {
        IMTokenId tokId = tok as IMTokenId;
        if (tokId != null && str.Equals(tokId.Name))
          return true;
      }
      return false;
    }

    // Suche nach Var in anderer Variable oder innerhalb einer Section (Var.init.value)
    private IEntry FindEntryNotBelongingToTok(IEnumerable<IEntry> entries, IMTokenId idTok) {
      // Returns the first match in depth-first order. In def mode only the given entries are
      // inspected, because recursion goes only through sections. A def matches when its value
      // tokens name the identifier but do not contain idTok itself, so a token never resolves to
      // the def it sits in. In section mode a section matches on its target name; otherwise its
      // own entries are searched.
      foreach (IEntry ent in entries) {
        IDef def = null;
        ISec sec = null;
        
         if( !m_SearchSec)
          def = ent as IDef;
         else
          sec = ent as ISec;

        if (def != null && ValTokenIdsContainString(def.DefSyn.ValTokens, idTok.Name) && !def.DefSyn.ValTokens.Contains(idTok))
          return def;
        if (sec != null) {
          if (sec.SecSyn.Target.Equals(idTok.Name))
            return sec;
          IEntry entTmp = FindEntryNotBelongingToTok(sec.Entries, idTok);
          if (entTmp != null)
            return entTmp;
        }
      }
      return null;
    }
    /// <summary>
    /// Returns null when ent is not a def or no entry matches; otherwise returns the matched
    /// entry's source position. The search starts at declMd.Sections.
    /// </summary>
    public ISourcePos GetDefinitionPos(IMTokenId idTok, IEntry2 ent, IMDecl declMd) {
      IDef def = ent as IDef;
      if (def == null)
        return null;
      IEntry entTarget = FindEntryNotBelongingToTok(declMd.Sections,idTok);
      if (entTarget == null)
        return null;
      return entTarget.EntrySyn.Pos;
    }
  } // end of class DefSpecDeclRefList
}
