/*
 * Looks up localized display names and descriptions for type nodes from the text resources of
 * their library, and caches every result. Only one instance may exist; it registers itself as
 * Singleton. Once the profile manager, engine and object manager system instances are available,
 * it subscribes to profile, project and culture changes, and each of these events empties both
 * caches. Lookups go through GetCachedLocalization. It first checks a cache keyed by library and
 * text ID, then obtains a text loader for the library, and asks the loader for the text in the
 * specific culture and, failing that, in the neutral language.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem
{
  using PELTELOR.ElreVia.Utilities;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;
  using static PELTELOR.ElreVia.Core.SystemInstances;
  using PELTELOR.ElreVia.VisualElemRepository;
  using PELTELOR.ElreVia.VisualElemRepository.Profiles;
  using Obsolete;

	// With this attribute the language server knows, that the class must not be loaded until 
	// something of it is needed. This is needed for formatting and decompiling with the language 
	// server where no profile manager is available.
	[SystemInterface("PELTELOR.ElreVia.VisualElem"), TypeGuid("{924203C6-FB0F-4fcd-90EE-E77673D2C2AA}")]
  public class LocalizedProperties
  {
    /// <summary>
    /// Cache key pairing a library ID with a display-text ID. Both parts compare case-sensitively,
    /// unlike the case-insensitive loader dictionary, so IDs that differ only in case share a
    /// loader but are cached as separate texts.
    /// </summary>
    private class Key
    {
      private string _stLib;
      private string _stDispId;
      public Key(string stLib, string stDispId)
      {
        System.Diagnostics.Debug.Assert(stLib != null);
        System.Diagnostics.Debug.Assert(stDispId != null);
        _stLib = stLib;
        _stDispId = stDispId;
      }

      public override int GetHashCode()
      {
        return _stLib.GetHashCode() ^ _stDispId.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        Key other = obj as Key;
        return other != null
          &&   other._stDispId == _stDispId
          &&   other._stLib == _stLib;
      }
    }

    /// <summary>
    /// A second construction throws InvalidOperationException. If the needed system instances do
    /// not exist yet, attaching is deferred to OnSystemInstanceCreated, which checks again each
    /// time a system instance is created.
    /// </summary>
    public LocalizedProperties()
    {
      if (s_Singleton != null)
        throw new InvalidOperationException("There must be only one instance of LocalizedProperties");

      // Two language IDs are kept for the lookup fallback; for example, the culture de-DE gives
      // "de-DE" as the specific ID and "de" as the neutral one.
      _stLanguageIdSpecific = ComponentManager.Singleton.EffectiveCulture.Name;
      _stLanguageIdNeutral = ComponentManager.Singleton.EffectiveCulture.TwoLetterISOLanguageName;
      s_Singleton = this;

      if (NeededSystemInstancesAvailable())
        AttachToSystemInstances();
      else
        ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
    }

    public static LocalizedProperties Singleton
    {
      get { return s_Singleton; }
    }

    private void AttachToSystemInstances()
    {
      IVisualizationProfileManager profileManager =
        (IVisualizationProfileManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance
        (
          typeof(IVisualizationProfileManager).FullName
        );
      profileManager.AfterActiveProfileChanged += OnAfterActiveProfileChanged;
      PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += 
        OnBeforePrimaryProjectSwitched;
      ComponentManager.Singleton.EffectiveCultureChanged += OnComponentManagerCultureChanged;
    }

    private void OnComponentManagerCultureChanged(object sender, EventArgs e)
    {
      // Cached texts are keyed without the language, so the cache is emptied along with the new
      // IDs being taken. Without this step, texts in the old language would keep being returned.
      InvalidateCache();
      _stLanguageIdSpecific = ComponentManager.Singleton.EffectiveCulture.Name;
      _stLanguageIdNeutral = ComponentManager.Singleton.EffectiveCulture.TwoLetterISOLanguageName;
    }


    private void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
    {
      InvalidateCache();
    }

    private void OnAfterActiveProfileChanged(object sender, VisualElemRepository.Profiles.VisualizationProfileChangedEventArgs e)
    {
      InvalidateCache();
    }

    private void InvalidateCache()
    {
      // Clears both caches; loaders and texts are then rebuilt lazily on the next lookup.
      _dictKey2Localization.Clear();
      _dictLibId2TextLoader.Clear();
    }

    /// <summary>
    /// Starts from the node's Name, or an empty string if it has none. A localizable ITypeNode3
    /// uses its localized text when one exists and otherwise keeps the raw Name. Every other node
    /// has its name mapped through ObsoletePropertyNames.Singleton.
    /// </summary>
    public string GetName(ITypeNode tn)
    {
      if (tn == null)
        throw new ArgumentNullException("tn");

      string stName = string.Empty;
      if (tn.Name != null && tn.Name.Length > 0)
        stName = tn.Name;

      ITypeNode3 tn3 = tn as ITypeNode3;
      if (tn3 != null && tn3.IsLocalizable)
      {
        string stDispName = GetCachedLocalization(tn3.LibraryId, tn3.DisplayTextId);
        if (!string.IsNullOrEmpty(stDispName))
          stName = stDispName;
      }
      else
        stName = ObsoletePropertyNames.Singleton[stName];
      return stName;
    }

    /// <summary>
    /// A node that uses its parent's description takes the parent's, found recursively. If that is
    /// empty and the grandparent is a pointer or array node, the grandparent's description is used
    /// instead. Otherwise the node's own description text ID is localized. Nodes without
    /// INodeWithDescription, and any lookup that finds nothing, yield an empty string.
    /// </summary>
    public string GetDescription(ITypeNode tn)
    {
      if (tn == null)
        throw new ArgumentNullException("tn");

      // return the display text of the references visualization element
      INodeWithDescription inwd = tn as INodeWithDescription;
      if (inwd != null)
      {
        if (inwd.UseParentDescription)
        {
          if (tn.Parent != null)
          {
            // use the description of the variable
            string stDescript = GetDescription(tn.Parent);
            if (!string.IsNullOrEmpty(stDescript))
              return stDescript;

            // use the description of the data type
            if (
                string.IsNullOrEmpty(stDescript) &&
                tn.Parent.Parent != null &&
                (tn.Parent.Parent is IPointerTypeNode || tn.Parent.Parent is IArrayTypeNode))
              return GetDescription(tn.Parent.Parent);
          }
        }
        else
        {
          ITypeNode3 tn3 = tn as ITypeNode3;
          if (tn3 != null && tn3.LibraryId != null && inwd.DescriptionTextId != null)
          {
            string stDescription = GetCachedLocalization(tn3.LibraryId, inwd.DescriptionTextId);
            if (!string.IsNullOrEmpty(stDescription))
              return stDescription;
          }
        }
      }
      return string.Empty;
    }

    public string GetLocalizedName(string stLibraryId, string stDisplayTextId)
    {
      // Unlike the private lookup, null IDs return null here instead of throwing.
      if (stLibraryId == null || stDisplayTextId == null)
        return null;
      return GetCachedLocalization(stLibraryId, stDisplayTextId);
    }
    
    private string GetCachedLocalization(string stLibraryId, string stDisplayTextId)
    {
      if (stLibraryId == null)
        throw new ArgumentNullException("stLibraryId");
      if (stDisplayTextId == null)
        throw new ArgumentNullException("stDisplayTextId");

      string stResult;
      // Null results are cached too, so a missing text is not looked up again until the cache is
      // cleared.
      if (_dictKey2Localization.TryGetValue(new Key(stLibraryId, stDisplayTextId), out stResult))
        return stResult;

      IVisualizationTextsLocalization vtl = null;
      if (!_dictLibId2TextLoader.TryGetValue(stLibraryId, out vtl))
      {
        // Any exception from creating or initializing the loader is swallowed. Whatever vtl then
        // holds is stored for the library (null if creation failed), so a failing library is not
        // tried again until the cache is invalidated.
        try
        {
          vtl = (IVisualizationTextsLocalization)
            ComponentManager.Singleton.CreateInstance(Guids.VisuTextsLocalization);
          vtl.Initialize(stLibraryId);
        }
        catch{}
        _dictLibId2TextLoader.Add(stLibraryId, vtl);
      }

      if (vtl != null)
      {
        LocalizationResult result;
        // Tries the specific culture first. It falls back to the neutral language only for the
        // no-text-for-language result; any other result keeps the first answer.
        stResult = vtl.GetLocalizedText(stDisplayTextId, _stLanguageIdSpecific, out result);
        if (result == LocalizationResult.NoTextToDisplayForGivenLanguage)
          stResult = vtl.GetLocalizedText(stDisplayTextId, _stLanguageIdNeutral, out result);
      }
      else
        stResult = null;
      _dictKey2Localization.Add(new Key(stLibraryId, stDisplayTextId), stResult);
      return stResult;
    }

    /// <summary>
    /// All three system instances must exist before AttachToSystemInstances can fetch the profile
    /// manager and reach the engine's projects.
    /// </summary>
    private bool NeededSystemInstancesAvailable()
    {
      return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable
      (
        typeof(IVisualizationProfileManager).FullName
      ) &&
      ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable
      (
        typeof(IEngine).FullName
      ) &&
      ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable
      (
        typeof(IObjectManager).FullName
      );
    }

    private void OnSystemInstanceCreated(object sender, EventArgs e)
    {
      if (NeededSystemInstancesAvailable())
      {
        AttachToSystemInstances();
        // Unsubscribes after the successful attach, so the change handlers are registered only
        // once.
        ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
      }
    }

    private Dictionary<Key, string> _dictKey2Localization = new Dictionary<Key, string>();
    private Dictionary<string, IVisualizationTextsLocalization> _dictLibId2TextLoader =
      new Dictionary<string, IVisualizationTextsLocalization>(StringComparer.OrdinalIgnoreCase);
    private static LocalizedProperties s_Singleton;

    private string _stLanguageIdNeutral, _stLanguageIdSpecific;
  } // class LocalizedProperties
} // namespace PELTELOR.ElreVia.VisualElem
