namespace PELTELOR.ElreVia.VisualElemRepository
{
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualElem;


/// <summary>
/// base class for internal cache of visual element information.
/// </summary>    
internal abstract class RepositoryCacheBase
    {
    #region methods
    public RepositoryCacheBase(VisualElementRepository parent)
        { 
        // Handlers are never detached here, so the cache receives repository events for as long as
        // the parent raises them.
        AttachToEvents(parent);
        }
    /// <summary>
    /// Called when the information in the repository should be updated.
    /// </summary>
    public abstract void Invalidate();
    #endregion
    #region implementation
    /// <summary>
    /// attach event handlers to events of repository.
    /// </summary>
    /// <param name="parent">Repository the Element is attached to.</param>
    private void AttachToEvents(VisualElementRepository parent)
        {
        //NOTE simpler event handling: changes of profiles and extensions does not invalidate cache but instead the cache is queried again.
        parent.RepositorySourceAdded += OnRepositorySourceAdded;
        parent.RepositorySourceRemoved += OnRepositorySourceRemoved;
        parent.RepositorySourceMoved += OnRepositoryMoved;
        parent.RepositorySourceUpdated += OnRepositoryUpdated;
        parent.RepositorySourceLoaded += OnRepositorySourceLoaded;
        }

    /// <summary>
    /// Handles the VisuProfileLoaded event, invodes Invalidate to update the internal data.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Empty argument.</param>
    private void OnVisuProfileLoaded(object sender, VisualizationProfileEventArgs e)
        {
        if (e.Profile != null)
            {// new profile loaded
            Invalidate();
            }
        }
    /// <summary>
    /// Handles the ActiveProfileChanged event, invokes Invalidate to update internal data.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Contains the new profile.</param>
    private void OnActiveProfileChanged(object sender, VisualizationProfileChangedEventArgs e)
        {
        if (e.NewProfile != null)
            { // profile changes.
            Invalidate();
            }
        }
    /// <summary>
    /// Invalidates the internal cache when a new extension is added.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Extension which has been added.</param>
    private void OnRepositorySourceAdded(object sender, RepositorySourceEventArgs e)
        {
        Invalidate();
        }
    /// <summary>
    /// Invalidates the internal cache when an extension is removed.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Extension which has been removed.</param>
    private void OnRepositorySourceRemoved(object sender, RepositorySourceEventArgs e)
        {
        Invalidate();
        }
    /// <summary>
    /// Invalidated the internal cache when an extension is moved (reorganized).
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Argument contains the moved extension.</param>
    private void OnRepositoryMoved(object sender, RepositorySourceMovedEventArgs e)
        {
        Invalidate();
        }
    /// <summary>
    /// Invalidates the internal cache when an extension is updated.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Argument contains extension which has been updated.</param>
    private void OnRepositoryUpdated(object sender, RepositorySourceUpdatedEventArgs e)
        {
        // An update that neither installs nor uninstalls elements leaves the cache as it is. For
        // example, 0 installed and 0 uninstalled causes no refill.
        if ((e.InstalledElements.Length > 0) || (e.UninstalledElements.Length > 0))
            {
            Invalidate();
            }
        }
    private void OnRepositorySourceLoaded(object sender, RepositorySourceEventArgs e)
        {
        // A reloaded source may change its elements, so the cache is cleared without checking its
        // content.
        Invalidate();
        }
    #endregion
    }

/// <summary>
/// Caches the information about visual element inputs in the repository.
/// </summary>
internal class RepositoryInputsCache : RepositoryCacheBase
    {
    #region attributes
    private Dictionary<string, IVisualElementInputInformation2> _dictCache =
        new Dictionary<string, IVisualElementInputInformation2>(StringComparer.OrdinalIgnoreCase);
    #endregion
    #region methods
    public RepositoryInputsCache(VisualElementRepository parent)
    : base(parent)
        { }
    public override void Invalidate()
        {
        // clear dictionary if invalid cache
        _dictCache.Clear();
        }
    #endregion
    #region indexer
    /// <summary>
    /// Indexer to get information about inputs from cache.
    /// </summary>
    /// <param name="stType">Type string of input.</param>
    /// <returns>Interface to input information. Null if input is not known.</returns>
    public IVisualElementInputInformation2 this [string stType]
        {
        get
            { // if cache is invalid recreate it.
            // An empty dictionary is the only mark of an invalid cache. Invalidate clears it, and
            // the next lookup refills it. If the fill finds nothing, the cache stays empty, so
            // every lookup tries to fill again.
            if (_dictCache.Count == 0)
                {
                FillCache();
                }
            IVisualElementInputInformation2 info;
            // Type names are matched ignoring case. A missing key leaves info null, which is
            // returned as is. A null stType throws from the dictionary.
            _dictCache.TryGetValue(stType, out info);
            return info;
            }
        }
    /// <summary>
    /// Clears the cache and copies all input information of the active profile in it.
    /// </summary>
    private void FillCache()
        {
        // If the active profile may not be read, or there is none, the cache stays empty and
        // lookups return null until a later lookup can fill it.
        if (VisualProfileManager.Singleton.AccessingGetActiveProfileAllowed
            && (VisualProfileManager.Singleton._ActiveProfile != null))
            {
            foreach (IVisualElementInputInformation info in VisualProfileManager.Singleton._ActiveProfile.RepositoryProfileInternal._Content.Inputs)
                {
                // Every input of the profile must also implement IVisualElementInputInformation2,
                // or this cast throws and the fill stops partway.
                IVisualElementInputInformation2 input2 = (IVisualElementInputInformation2)info;
                // When two inputs share a type name, differing only by case, the later one
                // replaces the earlier.
                _dictCache[((IVisualElementInputInformation)input2).TypeName] = input2;
                }
            }
        }
    #endregion
    }

/// <summary>
/// Caches the information about visual elements in the repository.
/// </summary>
internal class RepositoryElementsCache : RepositoryCacheBase
    {
    #region attributes
    private Dictionary<string, IVisualElementIdentification4> _dictCache =
        new Dictionary<string, IVisualElementIdentification4>(StringComparer.OrdinalIgnoreCase);
    #endregion
    #region methods
    public RepositoryElementsCache(VisualElementRepository parent)
    : base(parent)
        {
        }
    public override void Invalidate()
        { // clear dictionary to invalidate the cache
        _dictCache.Clear();
        }
    /// <summary>
    /// Clears the cace and copies all element identifications from active profile and extensions to the cache.
    /// </summary>
    private void FillCache()
        {
        if (VisualProfileManager.Singleton.AccessingGetActiveProfileAllowed
            && (VisualProfileManager.Singleton._ActiveProfile != null))
            { // fill identfications from elements of active profile
            // The active profile is read before the extensions. An extension element with the same
            // type name therefore replaces the profile's entry, and among extensions the last one
            // listed wins.
            foreach (IVisualElementIdentification elem in VisualProfileManager.Singleton._ActiveProfile.RepositoryProfileInternal._Content.Elements)
                {
                // Each element must implement IVisualElementIdentification4, or the cast throws.
                IVisualElementIdentification4 info = (IVisualElementIdentification4)elem;
                _dictCache[((IVisualElementIdentification)info).TypeName] = info;
                }
            }
        // if extensions are active, also fill identifications from elements of extensions
        if (VisualProfileManager.Singleton.AccessingGetActiveProfileAllowed && 
            VisualProfileManager.Singleton.ActiveExtensions != null)
            {
            // This block runs even when there is no active profile, so extension elements can be
            // cached alone.
            foreach (IVisualizationProfile extProfile in VisualProfileManager.Singleton.ActiveExtensions)
                {
                // Each active extension must be a VisualizationProfile to reach its internal
                // content.
                VisualizationProfile ext = (VisualizationProfile)extProfile;
                foreach(IVisualElementIdentification elem in ext.RepositoryProfileInternal._Content.Elements)
                    {
                    IVisualElementIdentification4 info = (IVisualElementIdentification4)elem;
                    _dictCache[((IVisualElementIdentification)info).TypeName] = info;
                    }
                }
            }
        }
    #endregion
    #region indexer
    /// <summary>
    /// Indexer to access identifications from the internal cache.
    /// </summary>
    /// <param name="stType">Type string of the desired identification.</param>
    /// <returns>Interface of visual element identification. Null if identification does not exist.</returns>
    public IVisualElementIdentification this [string stType]
        {
        get
            {
            // The same empty-means-invalid rule applies here: clearing the cache forces a refill
            // on the next lookup.
            if (_dictCache.Count == 0)
                { // if cache is empty fill it with the actual data
                FillCache();
                }
            IVisualElementIdentification4 info;
            _dictCache.TryGetValue(stType, out info);
            return info;
            }
        }
    #endregion
    }
}
