/*
 * A library reference identified by a placeholder name and resolved on demand to a concrete
 * managed library. Resolve asks Common.ResolvePlaceholderLibrary for a library display name and
 * looks that name up through ManagedLibraryManager.Singleton. It then caches the library, its
 * repository, the redirection flag and the resolution info in fields, which TryLoad, Path,
 * ToString and the parameter queries read. Setting the default resolution or the resolver runs
 * Resolve and raises OnChanged, and a change of the found library raises OnContentChanged. An
 * empty resolution means the library is not required, while null means it is unresolved.
 */
using System;
using System.Collections.Generic;
using __CC = PELTELOR.ElreVia.Core.Components;
using __CO = PELTELOR.ElreVia.Core;
using __LM = PELTELOR.ElreVia.Core.LanguageModel;
using __OB = PELTELOR.ElreVia.Core.Objects;
using __SI = PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.LibManObject
{
  [__CC.TypeGuid("{4723EBE7-5BFC-43c6-BE6B-5097002EF6B4}")]
  [__OB.StorageVersion("3.3.0.0")]
  public class PlaceholderLibManItem : AbstractLibManItem, IPlaceholderLibManItem4
  {
    [__OB.DefaultSerialization("PlaceholderName")]
    [__OB.StorageVersion("3.3.0.0")]
    [__OB.DefaultDuplication(__OB.DuplicationMethod.Copy)]
    private string _stPlaceholderName;
    [__OB.StorageVersion("3.3.0.0")]
    [__OB.DefaultDuplication(__OB.DuplicationMethod.Copy)]
    [__OB.DefaultSerialization("ResolverGuid")]
    private Guid _resolverGuid = PlaceholderResolution.TypeGuid;
    /// <summary>
    /// Runtime resolution state, refreshed by Resolve. These fields carry no storage attributes
    /// here.
    /// </summary>
    private string _stDefaultResolution;
    private string _stEffectiveResolution;
    private IManagedLibrary _effectiveResolution;
    private IManagedLibraryRepository _effectiveRepos;
    private bool _resolutionNotRequired;
    private bool _bRedirectedResolution;
    private string _stResolutionInfo;

    public PlaceholderLibManItem()
    {
    }

    public PlaceholderLibManItem(long nId, string stPlaceholderName, string stDefaultResolution)
      : base(nId)
    {
      if (stPlaceholderName == null)
        throw new ArgumentNullException("stPlaceholderName");
      if (stDefaultResolution == null)
        throw new ArgumentNullException("stDefaultResolution");
      this._stPlaceholderName = stPlaceholderName;
      this._stDefaultResolution = stDefaultResolution;
      if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 3, 0))
      {
        this.Resolve(null);
        if (!string.IsNullOrEmpty(this._stNamespace))
          return;
        this._stNamespace = Common.MakeValidIdentifier(stPlaceholderName);
      }
      else
      {
        this._stNamespace = Common.MakeValidIdentifier(stPlaceholderName);
        this.Resolve(null);
      }
    }

    [__OB.DefaultSerialization("DefaultResolution")]
    [__OB.DefaultDuplication(__OB.DuplicationMethod.Copy)]
    [__OB.StorageVersion("3.3.0.0")]
    public string DefaultResolution
    {
      get
      {
        return this._stDefaultResolution;
      }
      set
      {
        this.SetDefaultResolution(value, null);
      }
    }

    private void SetDefaultResolution(string value, ILibraryResolutionContext ctx)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      // An unchanged value does nothing: no resolution and no OnChanged.
      if (!(value != this._stDefaultResolution))
        return;
      this._stDefaultResolution = value;
      this.Resolve(ctx);
      this.OnChanged(EventArgs.Empty);
    }

    public IManagedLibrary EffectiveResolution
    {
      get
      {
        return this._effectiveResolution;
      }
    }

    private IManagedLibraryRepository EffectiveRepos
    {
      get
      {
        return this._effectiveRepos;
      }
    }

    private void SetEffective(IManagedLibrary effectiveResolution, IManagedLibraryRepository effectiveRepos, bool resolutionNotRequired)
    {
      // The change test compares libraries by DisplayName and also checks the not-required flag. A
      // different repository alone raises no event, although all three fields are always
      // overwritten.
      bool bChanged = false;
      if (effectiveResolution != null)
      {
        if (this._effectiveResolution == null)
          bChanged = true;
        else if (this._effectiveResolution.DisplayName != effectiveResolution.DisplayName)
          bChanged = true;
      }
      else if (this._effectiveResolution != null)
        bChanged = true;
      if (resolutionNotRequired != this._resolutionNotRequired)
        bChanged = true;
      this._effectiveResolution = effectiveResolution;
      this._effectiveRepos = effectiveRepos;
      this._resolutionNotRequired = resolutionNotRequired;
      if (!bChanged)
        return;
      this.OnContentChanged(EventArgs.Empty);
    }

    public string PlaceholderName
    {
      get
      {
        return this._stPlaceholderName;
      }
    }

    public override string Name
    {
      get
      {
        // Example: placeholder "Util" is shown as "#Util".
        return "#" + this._stPlaceholderName;
      }
    }

    public override string Path
    {
      get
      {
        // Needs both the library and its repository. A repository implementing
        // IManagedLibraryRepository2 supplies the file path itself; otherwise the manager does.
        if (this.EffectiveResolution != null && this.EffectiveRepos != null)
        {
          if (this.EffectiveRepos is IManagedLibraryRepository2)
            return ((IManagedLibraryRepository2) this.EffectiveRepos).GetFilePath(this.EffectiveResolution);
          return ((IManagedLibraryManager) ManagedLibraryManager.Singleton).GetFilePath(this.EffectiveResolution);
        }
        return null;
      }
    }

    public override Exception TryLoad(ILibraryResolutionContext ctx)
    {
      string stManLibPath = this.Resolve(ctx);
      // Null covers two outcomes. An unresolved placeholder returns an exception, while one marked
      // not required returns null without loading.
      if (stManLibPath == null)
      {
        if (!this.ResolutionNotRequired)
          return (Exception) new PlaceholderLibraryNotResolvedException(this._stPlaceholderName);
        return null;
      }
      // A name was resolved, but no installed library or file path matches it.
      if (this.EffectiveResolution == null || this.Path == null)
        return (Exception) new ManagedLibraryNotInstalledException(stManLibPath);
      return (Exception) Common.LibraryLoader.TryLoadLibrary(this.EffectiveResolution, this.Path, null, false);
    }

    private string Resolve(ILibraryResolutionContext ctx)
    {
      string effectiveResolution = Common.ResolvePlaceholderLibrary(ctx, this._nRootLibManProjectHandle, this._rootLibManObjectGuid, this._stPlaceholderName, this._stDefaultResolution, true, this._resolverGuid, out this._stResolutionInfo, out this._bRedirectedResolution);
      // The lookup reruns whenever the resolved name changed or no library was found before, so an
      // item without a found library is looked up again on every call.
      if (effectiveResolution != this._stEffectiveResolution || this.EffectiveResolution == null)
      {
        if (!string.IsNullOrEmpty(effectiveResolution))
        {
          IManagedLibraryRepository repos;
          IManagedLibrary managedLibrary = ManagedLibraryManager.Singleton.FindLibrary(ctx, effectiveResolution, out repos);
          this.SetEffective(managedLibrary, repos, false);
        }
        else
          this.SetEffective(null, null, effectiveResolution == string.Empty);
        this._stEffectiveResolution = effectiveResolution;
        // Empty is stored as null, so both cases return null and callers check
        // ResolutionNotRequired to tell them apart.
        if (this._stEffectiveResolution != null && this._stEffectiveResolution.Length == 0)
          this._stEffectiveResolution = null;
        if (this.EffectiveResolution != null)
        {
          // Same version split as the constructor: newer compilers keep an existing namespace,
          // while older ones always take the library's default namespace or title.
          if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 3, 0))
          {
            if (string.IsNullOrEmpty(this._stNamespace))
              this._stNamespace = Common.GetDefaultNamespace(this.EffectiveResolution);
          }
          else
            this._stNamespace = Common.GetDefaultNamespace(this.EffectiveResolution);
        }
      }
      return this._stEffectiveResolution;
    }

    public override bool Equals(object obj)
    {
      PlaceholderLibManItem placeholderLibManItem = obj as PlaceholderLibManItem;
      if (placeholderLibManItem == null)
        return false;
      // Identity is the case-sensitive placeholder name alone, matching GetHashCode. Default and
      // resolution state are ignored.
      return this._stPlaceholderName == placeholderLibManItem._stPlaceholderName;
    }

    public override int GetHashCode()
    {
      return this._stPlaceholderName.GetHashCode();
    }

    public override string ToString()
    {
      // Formatting resolves again, which may update state and raise OnContentChanged. It gives,
      // for example, "Util = " followed by the resolved name or the localized not-required or
      // not-resolved text.
      string stManLibPath = this.Resolve(null);
      if (stManLibPath != null)
        return string.Format("{0} = {1}", this._stPlaceholderName, stManLibPath);
      if (this.ResolutionNotRequired)
        return string.Format("{0} = {1}", this._stPlaceholderName, NOT_REQUIRED);
      return string.Format("{0} = {1}", this._stPlaceholderName, NOT_RESOLVED);
    }

    public Guid ResolverGuid
    {
      get
      {
        return this._resolverGuid;
      }
      set
      {
        // Guid.Empty resets to the default resolver. A real change re-resolves before OnChanged
        // fires.
        if (value == Guid.Empty)
          value = PlaceholderResolution.TypeGuid;
        if (!(value != this._resolverGuid))
          return;
        this._resolverGuid = value;
        this.Resolve(null);
        this.OnChanged(EventArgs.Empty);
      }
    }

    public bool ResolutionNotRequired
    {
      get
      {
        return this._resolutionNotRequired;
      }
    }

    public bool RedirectedResolution
    {
      get
      {
        return this._bRedirectedResolution;
      }
    }

    public string EffectiveResolutionIgnoreRedirection
    {
      get
      {
        bool bHasBeenRedirected;
        string stResolutionInfo;
        // Resolves afresh with redirection off and without a context cache. The item's cached
        // state, info and redirection flag are left untouched.
        return Common.ResolvePlaceholderLibrary(null, this._nRootLibManProjectHandle, this._rootLibManObjectGuid, this._stPlaceholderName, this._stDefaultResolution, false, this._resolverGuid, out stResolutionInfo, out bHasBeenRedirected);
      }
    }

    public string ResolutionInfo
    {
      get
      {
        return this._stResolutionInfo;
      }
    }

    private Dictionary<string, __LM.IExpression> WrongGetParameterValues(ILibraryResolutionContext ctx)
    {
      // Built once and cached in _dicParams. While no parameter list is found, a fresh empty
      // dictionary is returned and the search repeats on the next call.
      if (this._dicParams == null)
      {
        __LM.IPreCompileContext[] libraryContexts = __SI.LanguageModelMgr.LibraryContexts;
        string stManLibPath = this.Resolve(ctx);
        foreach (__LM.IPreCompileContext preCompileContext in libraryContexts)
        {
          // Library paths are compared case-insensitively. Each matching context rebuilds the
          // dictionary from its first parameter-list signature, so the last match wins, and Add
          // throws on a duplicate variable name.
          if (string.Compare(preCompileContext.LibraryPath, stManLibPath, true) == 0)
          {
            foreach (__LM.ISignature signature in preCompileContext.GVLSignatures)
            {
              if (signature.HasAttribute(__LM.CompileAttributes.ATTRIBUTE_PARAMETERLIST))
              {
                this._dicParams = new Dictionary<string, __LM.IExpression>();
                foreach (__LM.IVariable iVariable in signature.All)
                  this._dicParams.Add(iVariable.Name, iVariable.Initial);
                break;
              }
            }
          }
        }
      }
      if (this._dicParams == null)
        return new Dictionary<string, __LM.IExpression>();
      return this._dicParams;
    }

    public override Dictionary<string, __LM.IExpression> GetParameterValues(ILibraryResolutionContext ctx)
    {
      if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 5, 4, 0))
        return this.WrongGetParameterValues(ctx);
      string stManLibPath = this.Resolve(ctx);
      // Without a found library, an empty dictionary is returned and the cache is left as it is.
      if (this._effectiveResolution == null)
        return new Dictionary<string, __LM.IExpression>();
      if (this._dicParams == null)
        this._dicParams = new Dictionary<string, __LM.IExpression>();
      foreach (__LM.IPreCompileContext preCompileContext in __SI.LanguageModelMgr.LibraryContexts)
      {
        if (string.Compare(preCompileContext.LibraryPath, stManLibPath, true) == 0)
        {
          foreach (__LM.ISignature signature in preCompileContext.GVLSignatures)
          {
            if (signature.HasAttribute(__LM.CompileAttributes.ATTRIBUTE_PARAMETERLIST))
            {
              foreach (__LM.IVariable iVariable in signature.All)
              {
                // Entries already present are kept, so across all matching contexts and signatures
                // the first value recorded for a name wins.
                if (!this._dicParams.ContainsKey(iVariable.Name))
                  this._dicParams[iVariable.Name] = iVariable.Initial;
              }
            }
          }
        }
      }
      return this._dicParams;
    }

    public override object Clone(ILibraryResolutionContext ctx)
    {
      PlaceholderLibManItem managItem = new PlaceholderLibManItem();
      managItem.CloneFromBase(this, ctx);
      // Name and resolver are copied to the fields directly, bypassing the ResolverGuid setter's
      // resolution and event. The clone's default starts as null, so SetDefaultResolution always
      // sees a change and resolves the clone once through ctx.
      managItem._stPlaceholderName = this._stPlaceholderName;
      managItem._resolverGuid = this._resolverGuid;
      managItem.SetDefaultResolution(this._stDefaultResolution, ctx);
      return managItem;
    }

    /// <summary>
    /// Localized texts read once at type initialization and used by ToString.
    /// </summary>
    private static readonly string NOT_RESOLVED = __SI.Engine.ResourceManager.GetString(typeof (Strings), "NotResolved");
    private static readonly string NOT_REQUIRED = __SI.Engine.ResourceManager.GetString(typeof (Strings), "NotRequired");
  }
}
