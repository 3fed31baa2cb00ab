using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem
{
  using PELTELOR.ElreVia.Utilities;
  
  /// <summary>
  /// Factory class to create ILibraryIdentifiers dependend on the compiler version currently used.
  /// </summary>
  public static class LibraryIdentifiersFactory
  {
    /// <summary>
    /// Factory-Method to create the library identifiers.
    /// </summary>
    public static ILibraryIdentifiers CreateLibraryIdentifiers()
    {
      ILibraryIdentifiers ident;
      if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3,2,1,20))
        ident = new PublishSymbolsLibraryIdentifiers();
      else
        ident = new NamespacePrefixedLibraryIdentifiers("VisuElems.");
      // keep track of library identifiers and raise event, if they have changed.
      if (s_lastIdentifiers != null && !ident.Equals(s_lastIdentifiers)) {
        s_lastIdentifiers = ident;
        RaiseLibraryIdentifersChanged();
      }
      s_lastIdentifiers = ident;
      return ident;
    }

    /// <summary>
    /// Handler is invoked after a different ident-set was returned by <see cref="CreateLibraryIdentifiers"/>
    /// as in the time before.
    /// </summary>
    public static event EventHandler LibraryIdentifersChanged
    {
      add
      {
        // Handlers are kept in a WeakMulticastDelegate rather than an ordinary event field; adding
        // goes through CombineUnique and removing goes through Remove.
        _ehLibraryIdentifiersChanged = WeakMulticastDelegate.CombineUnique(_ehLibraryIdentifiersChanged, value);
      }
      remove
      {
        _ehLibraryIdentifiersChanged = WeakMulticastDelegate.Remove(_ehLibraryIdentifiersChanged, value);
      }
    }

    /// <summary>
    /// Invokes with a null sender and EventArgs.Empty, packed as an argument array. Nothing happens
    /// while no handler has been added.
    /// </summary>
    private static void RaiseLibraryIdentifersChanged()
    {
      if (_ehLibraryIdentifiersChanged != null)
        _ehLibraryIdentifiersChanged.Invoke(new object[] { null, EventArgs.Empty });
    }

    private static ILibraryIdentifiers s_lastIdentifiers;
    private static WeakMulticastDelegate _ehLibraryIdentifiersChanged;
  }

  /// <summary>
  /// Base naming scheme, in which every property returns a fixed literal symbol name with no
  /// prefix. The prefixed scheme reads its names from an instance of this class, so changing a name
  /// here changes it in both schemes.
  /// </summary>
  internal class PublishSymbolsLibraryIdentifiers : ILibraryIdentifiers
  {
    /// <summary>
    /// Fixed names of the input tags for the execute-application, recipe and print commands.
    /// </summary>
    class InputTagIdentifiersImpl : ILibraryInputTagIdentifiers
    {
      public string ExecuteApplicationOnClient
      {
        get { return "VISU_ITC_TAG_EXECUTEAPPLICATION_CLIENT"; }
      }

      public string ExecuteApplicationOnPlc
      {
        get { return "VISU_ITC_TAG_EXECUTEAPPLICATION_PLC"; }
      }

      public string SelectRecipeDefinition
      {
        get { return "VISU_ITC_TAG_SELECT_RECIPE_DEFINITION"; }
      }

      public string SelectRecipe
      {
        get { return "VISU_ITC_TAG_SELECT_RECIPE"; }
      }

      public string ReadRecipe
      {
        get { return "VISU_ITC_TAG_READ_RECIPE"; }
      }

      public string WriteRecipe
      {
        get { return "VISU_ITC_TAG_WRITE_RECIPE"; }
      }

      public string LoadRecipe
      {
        get { return "VISU_ITC_TAG_LOAD_RECIPE"; }
      }

      public string SaveRecipe
      {
        get { return "VISU_ITC_TAG_SAVE_RECIPE"; }
      }

      public string CreateRecipe
      {
        get { return "VISU_ITC_TAG_CREATE_RECIPE"; }
      }

      public string DeleteRecipe
      {
        get { return "VISU_ITC_TAG_DELETE_RECIPE"; }
      }

      public string SaveRecipeAs
      {
        get { return "VISU_ITC_TAG_RECIPESAVEAS"; }
      }

      public string LoadRecipeFrom
      {
        get { return "VISU_ITC_TAG_RECIPELOADFROM"; }
      }

      public string Print
      {
        get { return "VISU_ITC_TAG_PRINTCOMMAND"; }
      }

    }

    /// <summary>
    /// Fixed names of the library version flag variables, one for each version threshold that
    /// appears in the property name.
    /// </summary>
    class VersionIdentifiersImpl : ILibraryVersionVariables
    {
      public string VisuElemBase_3_1_2_0
      {
        get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_1_2_0_"; }
      }

      public string VisuElemBase_3_1_3_0
      {
        get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_1_3_0_"; }
      }

      public string VisuElemBase_3_2_0_0
      {
        get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_2_0_0_"; }
      }

      public string VisuElemFct_3_0_2_1
      {
        get { return "_VISUELEMFCT_VERSION_LARGEROREQUAL_3_0_2_1_"; }
      }

      public string VisuElemBase_3_3_0_20
      {
        get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_3_0_20_"; }
      }

      public string VisuElemBase_3_5_4_0
      {
        get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_5_4_0_"; }
      }
    }

    /// <summary>
    /// Created once per instance, so every read of InputTagIdentifiers or VersionIdentifiers
    /// returns the same group object.
    /// </summary>
    private ILibraryInputTagIdentifiers _inputTagIdentifiers = new InputTagIdentifiersImpl();
    private ILibraryVersionVariables _versionIdents = new VersionIdentifiersImpl();

    #region ILibraryIdentifiers Members

    public ILibraryInputTagIdentifiers InputTagIdentifiers
    {
      get { return _inputTagIdentifiers; }
    }

    public ILibraryVersionVariables VersionIdentifiers
    {
      get { return _versionIdents; }
    }

    public string VisuStructClientData
    {
      get { return "VisuStructClientData"; }
    }

    public string IVisualisationDialog
    {
      get { return "IVisualisationDialog"; }
    }

    public string IDialogManager
    {
      get { return "IDialogManager"; }
    }

    public string IFrameManager
    {
      get { return "IFrameManager"; }
    }

    public string Visu_InternCommandParameters
    {
      get { return "Visu_InternCommandParameters"; }
    }

    public string Visu_FctInvalidateAll
    {
      get { return "Visu_FctInvalidateAll"; }
    }

    public string Visu_FctSetByteFlag
    {
      get { return "Visu_FctSetByteFlag"; }
    }

    public string Visu_InputFlags
    {
      get { return "Visu_InputFlags"; }
    }

    public string InternCommandManagerInst
    {
      get { return "g_InternCommandManager"; }
    }

    public string VisuManagerItf
    {
      get { return "g_VisuManager"; }
    }

    public string Visu_StateFlags
    {
      get { return "Visu_StateFlags"; }
    }

    public string Visu_DialogResult
    {
      get { return "Visu_DialogResult"; }
    }

    /// <summary>
    /// Unlike the other names this is a qualified constant, so the prefixed scheme turns it into
    /// VisuElems.Visu_Constants.EDITBOX_SUCCESS.
    /// </summary>
    public string EditBoxSuccess
    {
      get { return "Visu_Constants.EDITBOX_SUCCESS"; }
    }

    public string Visu_FctSetLrealEditBoxInputMax
    {
      get { return "Visu_FctSetLrealEditBoxInputMax"; }
    }

    public string Visu_FctSetLrealEditBoxInputMin
    {
      get { return "Visu_FctSetLrealEditBoxInputMin"; }
    }

    public string Visu_FctLogoutUser
    {
      get { return "Visu_FctLogoutUser"; }
    }

    #endregion

    #region -- override Equals
    /// <summary>
    /// Any two instances are equal because the class holds no configurable state. As a result,
    /// repeated factory calls below the version threshold count as unchanged and raise no event.
    /// </summary>
    public override bool Equals(object obj)
    {
      PublishSymbolsLibraryIdentifiers other = obj as PublishSymbolsLibraryIdentifiers;
      if (other == null)
        return false;
      return true;
    }

    #endregion

    /// <summary>
    /// The hash depends only on the type, which keeps it consistent with Equals treating all
    /// instances alike.
    /// </summary>
    public override int GetHashCode()
    {
      return typeof(PublishSymbolsLibraryIdentifiers).GetHashCode();
    }
    
  }
  
  /// <summary>
  /// LibraryIdentifiers implementaiton that prefixes the library identifiers with 
  /// a namespace encapsulating the library identifiers.
  /// </summary>
  class NamespacePrefixedLibraryIdentifiers : ILibraryIdentifiers
  {
    /// <summary>
    /// Normalizes the prefix: it is trimmed and, if non-empty, given a trailing dot. For example, "
    /// VisuElems" becomes "VisuElems." and _stNamespace becomes "VisuElems". A null prefix throws
    /// ArgumentNullException. The nested groups built at the end wrap the groups of _base, whose
    /// initializer has already run before this body.
    /// </summary>
    public NamespacePrefixedLibraryIdentifiers(string stPrefix)
    {
      if ( stPrefix == null )
        throw new ArgumentNullException("stPrefix");
      stPrefix = stPrefix.Trim();
      if (stPrefix.Length > 0 && ! stPrefix.EndsWith("."))
        stPrefix += ".";
      _stPrefix = stPrefix;
      _stNamespace = stPrefix.Substring(0, stPrefix.Length-1); // cut off the dot
      _inputTagIdents = new InputTagIdentifiersImpl(stPrefix, _base.InputTagIdentifiers);
      _versionIdents = new VersionIdentifiersImpl(stPrefix, _base.VersionIdentifiers);
    }

    /// <summary>
    /// Every name in this class is _stPrefix followed by the base name. With the prefix VisuElems.
    /// this gives VisuElems.VisuStructClientData.
    /// </summary>
    public string VisuStructClientData
    {
      get { return _stPrefix + _base.VisuStructClientData; }
    }

    #region class InputTagIdentifiers
    /// <summary>
    /// Adds the same prefix to the base input-tag names; for example, Print becomes
    /// VisuElems.VISU_ITC_TAG_PRINTCOMMAND.
    /// </summary>
    class InputTagIdentifiersImpl : ILibraryInputTagIdentifiers
    {
      public InputTagIdentifiersImpl(string stPrefix, ILibraryInputTagIdentifiers baseImpl)
      {
        System.Diagnostics.Debug.Assert(stPrefix != null);
        System.Diagnostics.Debug.Assert(baseImpl != null);
        _stPrefix = stPrefix;
        _base = baseImpl;
      }

      public string ExecuteApplicationOnClient
      {
        get { return _stPrefix + _base.ExecuteApplicationOnClient; }
      }

      public string ExecuteApplicationOnPlc
      {
        get { return _stPrefix + _base.ExecuteApplicationOnPlc; }
      }

      public string SelectRecipeDefinition
      {
        get { return _stPrefix + _base.SelectRecipeDefinition; }
      }

      public string SelectRecipe
      {
        get { return _stPrefix + _base.SelectRecipe; }
      }

      public string ReadRecipe
      {
        get { return _stPrefix + _base.ReadRecipe; }
      }

      public string WriteRecipe
      {
        get { return _stPrefix + _base.WriteRecipe; }
      }

      public string LoadRecipe
      {
        get { return _stPrefix + _base.LoadRecipe; }
      }

      public string SaveRecipe
      {
        get { return _stPrefix + _base.SaveRecipe; }
      }

      public string CreateRecipe
      {
        get { return _stPrefix + _base.CreateRecipe; }
      }

      public string DeleteRecipe
      {
        get { return _stPrefix + _base.DeleteRecipe; }
      }

      public string SaveRecipeAs
      {
        get { return _stPrefix + _base.SaveRecipeAs; }
      }

      public string LoadRecipeFrom
      {
        get { return _stPrefix + _base.LoadRecipeFrom; }
      }

      public string Print
      {
        get { return _stPrefix + _base.Print; }
      }

      private string _stPrefix;
      private ILibraryInputTagIdentifiers _base;
    }
    #endregion

    ILibraryInputTagIdentifiers _inputTagIdents;
    public ILibraryInputTagIdentifiers InputTagIdentifiers
    {
      get { return _inputTagIdents; }
    }


    #region class VersionIdentifiersImpl
    /// <summary>
    /// Adds the same prefix to the version flag names; for example, VisuElemBase_3_1_2_0 becomes
    /// VisuElems._VISUELEMBASE_VERSION_LARGEROREQUAL_3_1_2_0_.
    /// </summary>
    class VersionIdentifiersImpl : ILibraryVersionVariables
    {
      public VersionIdentifiersImpl(string stPrefix, ILibraryVersionVariables baseImpl)
      {
        System.Diagnostics.Debug.Assert(stPrefix != null);
        System.Diagnostics.Debug.Assert(baseImpl != null);
        _stPrefix = stPrefix;
        _base = baseImpl;
      }

      public string VisuElemBase_3_1_2_0
      {
        get { return _stPrefix + _base.VisuElemBase_3_1_2_0; }
      }

      public string VisuElemBase_3_1_3_0
      {
        get { return _stPrefix + _base.VisuElemBase_3_1_3_0; }
      }

      public string VisuElemBase_3_2_0_0
      {
        get { return _stPrefix + _base.VisuElemBase_3_2_0_0; }
      }

      public string VisuElemFct_3_0_2_1
      {
        get { return _stPrefix + _base.VisuElemFct_3_0_2_1; }
      }

      public string VisuElemBase_3_3_0_20
      {
        get { return _stPrefix + _base.VisuElemBase_3_3_0_20; }
      }

      public string VisuElemBase_3_5_4_0
      {
        get { return _stPrefix + _base.VisuElemBase_3_5_4_0; }
      }

      private string _stPrefix;
      private ILibraryVersionVariables _base;
    }
    #endregion

    ILibraryVersionVariables _versionIdents;
    public ILibraryVersionVariables VersionIdentifiers
    {
      get { return _versionIdents; }
    }

    public string IVisualisationDialog
    {
      get { return _stPrefix + _base.IVisualisationDialog; }
    }

    public string IDialogManager
    {
      get { return _stPrefix + _base.IDialogManager; }
    }

    public string IFrameManager
    {
      get { return _stPrefix + _base.IFrameManager; }
    }

    public string Visu_InternCommandParameters
    {
      get { return _stPrefix + _base.Visu_InternCommandParameters; }
    }

    public string Visu_FctInvalidateAll
    {
      get { return _stPrefix + _base.Visu_FctInvalidateAll; }
    }

    public string Visu_FctSetByteFlag
    {
      get { return _stPrefix + _base.Visu_FctSetByteFlag; }
    }

    public string Visu_InputFlags
    {
      get { return _stPrefix + _base.Visu_InputFlags; }
    }

    public string InternCommandManagerInst
    {
      get { return _stPrefix + _base.InternCommandManagerInst; }
    }

    public string VisuManagerItf
    {
      get { return _stPrefix + _base.VisuManagerItf; }
    }

    public string Visu_StateFlags
    {
      get { return _stPrefix + _base.Visu_StateFlags; }
    }

    public string Visu_DialogResult
    {
      get { return _stPrefix + _base.Visu_DialogResult; }
    }

    public string EditBoxSuccess
    {
      get { return _stPrefix + _base.EditBoxSuccess; }
    }

    public string Visu_FctSetLrealEditBoxInputMax
    {
      get { return _stPrefix + _base.Visu_FctSetLrealEditBoxInputMax; }
    }

    public string Visu_FctSetLrealEditBoxInputMin
    {
      get { return _stPrefix + _base.Visu_FctSetLrealEditBoxInputMin; }
    }

    public string Visu_FctLogoutUser
    {
      get { return _stPrefix + _base.Visu_FctLogoutUser; }
    }

    #region -- override Equals
    /// <summary>
    /// Equal only to another prefixed set whose prefix matches when case is ignored. So VisuElems.
    /// and VISUELEMS. count as the same set, and the factory raises no event when switching between
    /// them.
    /// </summary>
    public override bool Equals(object obj)
    {
      NamespacePrefixedLibraryIdentifiers other = obj as NamespacePrefixedLibraryIdentifiers;
      if (other == null)
        return false;
      return string.Compare(_stPrefix, other._stPrefix, StringComparison.OrdinalIgnoreCase) == 0;
    }

    #endregion

    public override int GetHashCode()
    {
      // Upper-casing with the invariant culture keeps the hash in step with the case-insensitive
      // comparison in Equals.
      return _stPrefix.ToUpperInvariant().GetHashCode();
    }

    #region -- fields
    private string _stPrefix;
    private string _stNamespace;
    /// <summary>
    /// Source of every unprefixed name. Each instance gets its own base set from this initializer.
    /// </summary>
    private ILibraryIdentifiers _base = new PublishSymbolsLibraryIdentifiers();
    #endregion -- fields
 
  }
}
