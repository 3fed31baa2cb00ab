/*
 * Holds the choices for installing one package: the selected components, the selected target
 * profiles and the target directory values, plus some per-call state. Selecting a component also
 * selects its children and required components. Deselecting a component, or replacing the whole
 * selection, is checked against the package's requirements, and the previous selection is put back
 * before the error is thrown. Target profile candidates start from the environment's profile list
 * and from profile items in the selected components, are narrowed by profile selection lists, and
 * are then filtered by each selected component's dependencies. While installing, the context holds
 * the current target profile and call data value: elevation checks set these briefly and restore
 * them in finally blocks. Items queue finalization delegates, which run first-in first-out with
 * progress reports; progress and log reports go through events whose handlers can cancel.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Collects information about archive installation. The information
    /// is used by package installation to perform the action to be taken.<br/>
    /// The user is asked for this information. Package installation fails if
    /// this object is used in a conflicting or wrong way.<br/>
    /// If package installation fails, it throws appropriate <see cref="IPackageInstallationException"/>
    /// containing this object.
    /// </summary>
    internal class PackageInstallationContext : IPackageInstallationContext4
    {
        #region Construction

        /// <summary>
        /// Creates a fresh context. After the null checks, SelectTypical seeds the selection with
        /// the default-selected components and their requirements, and SetDefaultTargetDirectories
        /// gives every directory definition its default value. The timestamp comes from the field
        /// initializer; the installation key and log stay null until the internal setters assign
        /// them.
        /// </summary>
        internal PackageInstallationContext(
            IEnvironment env,
            IPackage package,
            InstallationMode mode,
            bool bHideInUI)
        {
            if (env == null)
            {
                throw new ArgumentNullException("env");
            }
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            _env = env;
            _package = package;
            _mode = mode;
            _bHideInUI = bHideInUI;
            // Both calls read _package, so they must come after the assignments above.
            SelectTypical();
            SetDefaultTargetDirectories();
        }

        /// <summary>
        /// Restores a context from stored values. The component ids are taken exactly as given:
        /// nothing cascades to children or requirements, and no requirement check runs. _mode is
        /// not assigned here, so Mode returns the enum's default value.
        /// </summary>
        internal PackageInstallationContext(
            IEnvironment env,
            IPackage package,
            bool bHideInUI,
            int[] selectedComponentIds,
            string[] selectedTargetProfiles,
            IDictionary<int, string> targetDirectories,
            DateTime dtTimestamp,
            string stInstallationKey,
            string stInstallationLog)
        {
            if (env == null)
            {
                throw new ArgumentNullException("env");
            }
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (selectedComponentIds == null)
            {
                throw new ArgumentNullException("selectedComponentIds");
            }
            if (selectedTargetProfiles == null)
            {
                throw new ArgumentNullException("selectedTargetProfiles");
            }
            if (targetDirectories == null)
            {
                throw new ArgumentNullException("targetDirectories");
            }
            if (stInstallationKey == null)
            {
                throw new ArgumentNullException("stInstallationKey");
            }
            if (stInstallationLog == null)
            {
                throw new ArgumentNullException("stInstallationLog");
            }
            _env = env;
            _package = package;
            _bHideInUI = bHideInUI;
            _dtTimestamp = dtTimestamp;
            _stInstallationKey = stInstallationKey;
            _stInstallationLog = stInstallationLog;
            // The dictionaries serve as sets whose values are always null, so a duplicate id in
            // the input just becomes one entry.
            foreach (int nSelectedComponentId in selectedComponentIds)
            {
                _selectedComponentIds[nSelectedComponentId] = null;
            }
            foreach (string stSelectedTargetProfile in selectedTargetProfiles)
            {
                _selectedTargetProfiles[stSelectedTargetProfile] = null;
            }
            // Defaults are written first and the stored map then overrides them. A directory id
            // missing from targetDirectories keeps its package default, and a stored id the
            // package does not define is still added.
            SetDefaultTargetDirectories();
            foreach (KeyValuePair<int, string> kvp in targetDirectories)
            {
                _targetDirectories[kvp.Key] = kvp.Value;
            }
        }

        #endregion
        #region Components

        public IPackage Package
        {
            get
            {
                return _package;
            }
        }

        public bool IsComponentSelected(int nComponentId)
        {
            return _selectedComponentIds.ContainsKey(nComponentId);
        }

        /// <summary>
        /// Only _SelectComponent calls this, after it has already found the component, so the
        /// lookup here is expected to succeed.
        /// </summary>
        private bool IsComponentSelectedByDefault(int nComponentId)
        {
            IComponent component = _package.FindComponent(nComponentId);
            Debug.Assert(component != null);
            return component.SelectedByDefault;
        }

        /// <summary>
        /// Returns a new array rather than the live key collection. Callers can therefore loop over
        /// it while the selection changes. The order follows dictionary enumeration.
        /// </summary>
        public int[] GetSelectedComponents()
        {
            return new List<int>(_selectedComponentIds.Keys).ToArray();
        }

        /// <summary>
        /// Selecting cascades to children and required components, so only deselection can leave a
        /// requirement unmet and only that path is checked. Example: B requires A and both are
        /// selected. Deselecting A removes A and its children; the check then finds B without A,
        /// restores the snapshot and throws the requirement exception naming A and B. An unknown id
        /// throws ArgumentException before anything changes.
        /// </summary>
        public void SelectComponent(int nComponentId, bool bSelect)
        {
            // The snapshot is taken before _SelectComponent changes the dictionary in place,
            // because restoring needs the earlier state.
            int[] backup = GetSelectedComponents();
            _SelectComponent(nComponentId, bSelect
                ? SelectionState.SelectAlways
                : SelectionState.Deselect);
            if (!bSelect)
            {
                Exception ex = CheckComponentRequirementsFulfilled();
                if (ex != null)
                {
                    _selectedComponentIds.Clear();
                    foreach (int nBackupId in backup)
                    {
                        _selectedComponentIds[nBackupId] = null;
                    }
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Replaces the selection with exactly the given ids. Nothing cascades, and ids are not
        /// checked against the package. If any selected component's requirement is missing, the
        /// earlier selection comes back and the exception is thrown. An empty array clears the
        /// selection and passes the check, because no component is selected.
        /// </summary>
        public void SetSelectedComponents(int[] componentIds)
        {
            if (componentIds == null)
            {
                throw new ArgumentNullException("componentIds");
            }
            int[] backup = GetSelectedComponents();
            _selectedComponentIds.Clear();
            foreach (int nComponentId in componentIds)
            {
                _selectedComponentIds[nComponentId] = null;
            }
            {
                // This check always runs here, unlike in SelectComponent, because an arbitrary id
                // list can break requirements whether it adds or removes ids.
                Exception ex = CheckComponentRequirementsFulfilled();
                if (ex != null)
                {
                    _selectedComponentIds.Clear();
                    foreach (int nBackupId in backup)
                    {
                        _selectedComponentIds[nBackupId] = null;
                    }
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Visits each component GetComponentsRecursively yields and, for the selected ones,
        /// confirms that every required component is selected too. It returns the first violation
        /// as an exception object instead of throwing it, so callers can restore state first. It
        /// returns null when everything is fulfilled. Selected ids that the package does not yield
        /// are never examined.
        /// </summary>
        private Exception CheckComponentRequirementsFulfilled()
        {
            foreach (IComponent component in _package.GetComponentsRecursively())
            {
                if (IsComponentSelected(component.Id))
                {
                    if (component.RequiredComponents != null)
                    {
                        foreach (IComponent requiredComponent in component.RequiredComponents)
                        {
                            if (!IsComponentSelected(requiredComponent.Id))
                            {
                                return new ComponentRequirementNotFulfilledExceptionImpl(this, requiredComponent.Id, component.Id);
                            }
                        }
                    }
                }
            }
            return null;
        }

        // helper enumeration for _SelectComponent
        private enum SelectionState
        {
            Deselect = 0,
            SelectAlways = 1,
            /// <summary>
            /// Selects a component only if its SelectedByDefault flag is set, applies the same rule
            /// to its children, and forces its required components with SelectAlways.
            /// </summary>
            SelectIfSelectedByDefault = 2,
        }

        // helper function for all component selection methods
        private void _SelectComponent(int nComponentId, SelectionState state)
        {
            // The recursion ends because every case first checks the current state: a component
            // that is already selected, or already deselected, is not processed again. That also
            // stops cycles between requirements. An id the package cannot find throws
            // ArgumentException.
            IComponent component = _package.FindComponent(nComponentId);
            if (component == null)
            {
                throw new ArgumentException("nComponentId");
            }
            switch (state)
            {
                // Removes the component and, recursively, its children. It does not touch its
                // requirements or the components that require it; callers handle those with
                // CheckComponentRequirementsFulfilled.
                case SelectionState.Deselect:
                    if (IsComponentSelected(nComponentId))
                    {
                        _selectedComponentIds.Remove(nComponentId);
                        if (component.ChildComponents != null)
                        {
                            foreach (IComponent childComponent in component.ChildComponents)
                            {
                                _SelectComponent(childComponent.Id, SelectionState.Deselect);
                            }
                        }
                    }
                    break;
                case SelectionState.SelectAlways:
                    if (!IsComponentSelected(nComponentId))
                    {
                        // The id is added before recursing, so a requirement chain that leads back
                        // to this component finds it selected and stops.
                        _selectedComponentIds[nComponentId] = null;
                        if (component.ChildComponents != null)
                        {
                            foreach (IComponent childComponent in component.ChildComponents)
                            {
                                _SelectComponent(childComponent.Id, SelectionState.SelectAlways);
                            }
                        }
                        if (component.RequiredComponents != null)
                        {
                            foreach (IComponent requiredComponent in component.RequiredComponents)
                            {
                                _SelectComponent(requiredComponent.Id, SelectionState.SelectAlways);
                            }
                        }
                    }
                    break;
                case SelectionState.SelectIfSelectedByDefault:
                    // Example: a default-selected parent with a child that is not default-selected
                    // gets the parent selected and leaves the child off. A required component is
                    // still selected even if its own flag is false.
                    if (!IsComponentSelected(nComponentId) &&
                        IsComponentSelectedByDefault(nComponentId))
                    {
                        _selectedComponentIds[nComponentId] = null;
                        if (component.ChildComponents != null)
                        {
                            foreach (IComponent childComponent in component.ChildComponents)
                            {
                                _SelectComponent(childComponent.Id, SelectionState.SelectIfSelectedByDefault);
                            }
                        }
                        if (component.RequiredComponents != null)
                        {
                            foreach (IComponent requiredComponent in component.RequiredComponents)
                            {
                                _SelectComponent(requiredComponent.Id, SelectionState.SelectAlways);
                            }
                        }
                    }
                    break;
            }
        }

        public void SelectComplete()
        {
            // Clearing first removes ids that are not in the package. Since SelectAlways cascades,
            // later calls for components that are already selected return at once.
            _selectedComponentIds.Clear();
            foreach (IComponent component in _package.GetComponentsRecursively())
            {
                _SelectComponent(component.Id, SelectionState.SelectAlways);
            }
        }

        public void SelectTypical()
        {
            // select all components that have their SelectedByDefault flag set
            _selectedComponentIds.Clear();
            // Each component the package returns gets its own call, so selection does not depend
            // only on cascading down from a parent.
            foreach (IComponent component in _package.GetComponentsRecursively())
            {
                _SelectComponent(component.Id, SelectionState.SelectIfSelectedByDefault);
            }
        }

        #endregion
        #region Target Profile

        /// <summary>
        /// Returns true as soon as any item of any selected component implements
        /// IItemRequiresTargetProfile. With nothing selected it returns false.
        /// </summary>
        public bool RequiresTargetProfile()
        {
            foreach (int nComponentId in GetSelectedComponents())
            {
                IComponent component = _package.FindComponent(nComponentId);
                Debug.Assert(component != null);
                if (component.Items != null)
                {
                    foreach (IItem item in component.Items)
                    {
                        if (item is IItemRequiresTargetProfile)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when no selected component has a profile selection list. Otherwise it
        /// returns true only if every such list has Hide set. Example: two lists, one with Hide
        /// true and one with Hide false, give false.
        /// </summary>
        public bool HideProfileSelectionList
        {
            get
            {
                bool result = true;
                int nProfileSelectionListsFound = 0;
                foreach (int nComponentId in GetSelectedComponents())
                {
                    IComponent2 component2 = _package.FindComponent(nComponentId) as IComponent2;
                    if (component2 != null && component2.ProfileSelectionList != null)
                    {
                        ++nProfileSelectionListsFound;
                        if (!component2.ProfileSelectionList.Hide)
                        {
   
                            result = false;
                        }
                    }
                }
                if (nProfileSelectionListsFound == 0)
                {
                    return false;
                }
                return result;
            }
        }

        /// <summary>
        /// Works in three stages. First, every environment profile is a candidate, and each profile
        /// item in a selected component adds or replaces a candidate keyed by its file name without
        /// extension (".../Std.xml" becomes "Std"). Second, if any selected component has a profile
        /// selection list, the union of those lists replaces the candidates entirely. Third, a
        /// candidate survives only if every dependency of every selected component accepts it.
        /// Names come back in dictionary enumeration order.
        /// </summary>
        public string[] CalculatePossibleTargetProfiles()
        {
            Dictionary<string, IProfile> candidates = new Dictionary<string, IProfile>();
            // all Profiles initially candidates
            foreach (string stTargetProfile in _env.ComponentManager.ProfileList.GetProfiles())
            {
                IProfile profile = _env.ComponentManager.ProfileList.GetProfile(stTargetProfile);
                candidates[stTargetProfile] = profile;
            }
            // Profiles would be overwritten by content.
            foreach (int nComponentId in GetSelectedComponents())
            {
                IComponent component = _package.FindComponent(nComponentId);
                Debug.Assert(component != null);
                if (component.Items != null)
                {
                    foreach (IItem item in component.Items)
                    {
                        if (item is IProfileItem)
                        {
                            string stCandidate = System.IO.Path.GetFileNameWithoutExtension(
                                ((IProfileItem)item).Path.ExtractedLocalPath);
                            IProfile profile = _env.ComponentManager.GetProfileFromFile(
                                ((IProfileItem)item).Path.ExtractedLocalPath);
                            // An item whose file name matches an existing profile name replaces
                            // that entry, so the dependency checks use the profile loaded from the
                            // package file.
                            candidates[stCandidate] = profile;
                        }
                    }
                }
            }
            {
                bool bProfileSelectionList = false;
                {
                    Dictionary<string, IProfile> newCandidates = new Dictionary<string, IProfile>();
                    // intersect candidates with profile selection lists
                    foreach (int nComponentId in GetSelectedComponents())
                    {
                        IComponent2 component2 = _package.FindComponent(nComponentId) as IComponent2;
                        if (component2 != null && component2.ProfileSelectionList != null)
                        {
                            // When ActiveProfileOnly is set, the list contributes the active
                            // profile's name from ComponentManager.Singleton, whatever its
                            // Profiles array holds.
                            if (component2.ProfileSelectionList.ActiveProfileOnly)
                            {
                                string stProfile = ComponentManager.Singleton.ActiveProfileName;
                                IProfile profile = _env.ComponentManager.ProfileList.GetProfile(stProfile);
                                newCandidates[stProfile] = profile;
                                bProfileSelectionList = true;
                            }
                            else if (component2.ProfileSelectionList.Profiles != null &&
                                component2.ProfileSelectionList.Profiles.Length > 0)
                            {
                                // A profile name that looks up to null, or whose lookup throws, is
                                // skipped, but bProfileSelectionList is still set. A list naming
                                // only unknown profiles therefore leaves no candidates. A list
                                // with a null or empty Profiles array and no ActiveProfileOnly
                                // flag restricts nothing.
                                foreach (string stProfile in component2.ProfileSelectionList.Profiles)
                                {
                                    try
                                    {
                                        IProfile profile = _env.ComponentManager.ProfileList.GetProfile(stProfile);
                                        if (profile != null)
                                        {
                                            newCandidates[stProfile] = profile;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    bProfileSelectionList = true;
                                }
                            }
                        }
                    }
                    {
                        Dictionary<string, IProfile> workingCandidates = new Dictionary<string, IProfile>();
                        // Without any selection list, the stage-one candidates are used. With one,
                        // the list-derived set is used and the stage-one candidates are discarded,
                        // including profiles taken from package files.
                        if (!bProfileSelectionList)
                        {
                            workingCandidates = candidates;
                        }
                        else
                        {
                            workingCandidates = newCandidates;
                        }
                        {
                            List<string> result = new List<string>();
                            // intersect candidates with contraints
                            foreach (KeyValuePair<string, IProfile> kvp in workingCandidates)
                            {
                                string stProfile = kvp.Key;
                                IProfile profile = kvp.Value;
                                bool bAccepted = true;
                                // The candidate is rejected at the first failing dependency of any
                                // selected component. Dependency types other than the three tested
                                // here never reject. Example: a minimum plug-in version 2.1
                                // dependency rejects a profile that resolves that plug-in to 2.0
                                // and keeps one that resolves to 2.1.
                                foreach (int nComponentId in GetSelectedComponents())
                                {
                                    IComponent component = _package.FindComponent(nComponentId);
                                    Debug.Assert(component != null);
                                    if (component.Dependencies != null)
                                    {
                                        foreach (IDependency dependency in component.Dependencies)
                                        {
                                            if ((dependency is IMinimumProfileDependency &&
                                                  !CheckMinimumProfile(
                                                      profile, ((IMinimumProfileDependency)dependency).Path)) ||
                                                (dependency is IMinimumPlugInVersionDependency &&
                                                  !CheckMinimumPlugInVersion(
                                                      profile, ((IMinimumPlugInVersionDependency)dependency).PlugInGuid,
                                                      ((IMinimumPlugInVersionDependency)dependency).MinimumVersion)) ||
                                                (dependency is IExternalDependency &&
                                                  !CheckExternalDependency(
                                                      profile, (IExternalDependency)dependency)))
                                            {
                                                bAccepted = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (!bAccepted)
                                    {
                                        break;
                                    }
                                }
                                if (bAccepted)
                                {
                                    result.Add(stProfile);
                                }
                            }
                            return result.ToArray();
                        }
                    }
                }
            }
        }

        public bool IsTargetProfileSelected(string stProfile)
        {
            if (stProfile == null)
            {
                throw new ArgumentNullException("stProfile");
            }
            // String keys use the default comparer, so profile names match ordinally and
            // case-sensitively.
            return _selectedTargetProfiles.ContainsKey(stProfile);
        }

        public string[] GetSelectedTargetProfiles()
        {
            return new List<string>(_selectedTargetProfiles.Keys).ToArray();
        }

        /// <summary>
        /// Any non-null name is accepted, even one CalculatePossibleTargetProfiles did not return.
        /// Removing a name that is not selected does nothing.
        /// </summary>
        public void SelectTargetProfile(string stProfile, bool bSelect)
        {
            if (stProfile == null)
            {
                throw new ArgumentNullException("stProfile");
            }
            if (bSelect)
            {
                _selectedTargetProfiles[stProfile] = null;
            }
            else
            {
                _selectedTargetProfiles.Remove(stProfile);
            }
        }

        #endregion
        #region Internal

        /// <summary>
        /// Ambient per-call state. ReportLogItem and ReportLogItemInfo attach it to their events,
        /// and the elevation checks set it for each target profile and then restore the previous
        /// value.
        /// </summary>
        public string CurrentTargetProfile
        {
            get
            {
                return _stCurrentTargetProfile;
            }
            set
            {
                _stCurrentTargetProfile = value;
            }
        }

        /// <summary>
        /// Ambient value for items that need several calls. RequiresElevationOuter sets it to each
        /// value in turn, or to null, and restores the previous value afterwards.
        /// </summary>
        public string CurrentCallDataValue
        {
            get
            {
                return _stCurrentCallDataValue;
            }
            set
            {
                _stCurrentCallDataValue = value;
            }
        }
        #endregion
        #region Target Directory

        /// <summary>
        /// Collects the distinct directory ids used by items of the selected components. An id is
        /// kept only if it is zero or greater, has a definition in the package and that definition
        /// has PromptUser set. The dictionary merges ids that several items share.
        /// </summary>
        public int[] GetRequiredTargetDirectoryIdsToConfigure()
        {
            Dictionary<int, object> requiredTargetDirectories = new Dictionary<int, object>();
            foreach (int componentId in GetSelectedComponents())
            {
                IComponent component = _package.FindComponent(componentId);
                System.Diagnostics.Debug.Assert(component != null);

                if (component.Items != null)
                {
                    foreach (IItem item in component.Items)
                    {
                        if (item is IItemRequiresTargetDirectory)
                        {
                            int nTargetDirectoryId = ((IItemRequiresTargetDirectory)item).TargetDirectoryId;
                            if (nTargetDirectoryId >= 0)
                            {
                                ITargetDirectoryDefinition targetDirectory = _package.FindTargetDirectoryDefinition(nTargetDirectoryId);
                                if (targetDirectory != null && targetDirectory.PromptUser)
                                {
                                    requiredTargetDirectories[nTargetDirectoryId] = null;
                                }
                            }
                        }
                    }
                }
            }
            return new List<int>(requiredTargetDirectories.Keys).ToArray();
        }

        public string GetTargetDirectory(int nTargetDirectoryId)
        {
            string stValue;
            // TryGetValue leaves stValue null for an unknown id, so an unknown id and a stored
            // null both return null.
            _targetDirectories.TryGetValue(nTargetDirectoryId, out stValue);
            if (stValue != null)
            {
                // Stored values stay raw; environment variables are expanded on each read using
                // the environment.
                stValue = Common.ExpandEnvironmentVariables(_env, stValue);
            }
            return stValue;
        }

        /// <summary>
        /// The id is not checked against the package's definitions, and null is stored as given.
        /// </summary>
        public void SetTargetDirectory(int nTargetDirectoryId, string stValue)
        {
            _targetDirectories[nTargetDirectoryId] = stValue;
        }

        private void SetDefaultTargetDirectories()
        {
            // Clearing first means no value survives from an earlier call, including values from
            // SetTargetDirectory.
            _targetDirectories.Clear();
            foreach (ITargetDirectoryDefinition targetDir in _package.GetTargetDirectoryDefinitions())
            {
                _targetDirectories[targetDir.Id] = targetDir.DefaultValue;
            }
        }

        #endregion
        #region Installation Step

        /// <summary>
        /// Runs the prerequisite check of each item of each selected component and stops at the
        /// first non-null exception, returning false with that component's id and the exception. On
        /// success the outputs stay -1 and null. Items that implement neither interface are
        /// skipped, and reason stays null for them.
        /// </summary>
        public bool AssertEnvironmentPrerequisites(
            out int nFailedComponentId, out Exception reason)
        {
            nFailedComponentId = -1;
            reason = null;
            foreach (int nComponentId in GetSelectedComponents())
            {
                IComponent component = _package.FindComponent(nComponentId);
                Debug.Assert(component != null);
                if (component.Items != null)
                {
                    foreach (IItem item in component.Items)
                    {
                        // The context-aware interface is tested first, so an item implementing
                        // both interfaces is checked once, with this context.
                        if (item is IItemRequiresEnvironmentPrerequisites2)
                        {
                            reason = ((IItemRequiresEnvironmentPrerequisites2)item)
                                .AssertEnvironmentPrerequisites(this);
                        }
                        else
                            if (item is IItemRequiresEnvironmentPrerequisites)
                        {
                                reason = ((IItemRequiresEnvironmentPrerequisites)item)
                                .AssertEnvironmentPrerequisites();
                        }

                        if (reason != null)
                        {
                            nFailedComponentId = nComponentId;
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Holds the creation time for a fresh context, or the stored time for a restored one.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return _dtTimestamp;
            }
        }

        public string InstallationKey
        {
            get
            {
                return _stInstallationKey;
            }
            // Only internal code can assign the key; the restoring constructor requires a non-null
            // value.
            internal set
            {
                _stInstallationKey = value;
            }
        }

        public string Log
        {
            get
            {
                return _stInstallationLog;
            }
            internal set
            {
                _stInstallationLog = value;
            }
        }

        /// <summary>
        /// Loads the minimum profile from its extracted file; a profile that cannot be loaded fails
        /// the check. For each cached plug-in that the minimum profile constrains, the constraint
        /// picks a version from the cached versions. The candidate profile must then resolve that
        /// plug-in to at least the same version. Plug-ins the minimum profile leaves unconstrained
        /// are ignored.
        /// </summary>
        private bool CheckMinimumProfile(IProfile profile, IPath minimumProfilePath)
        {
            IProfile profileCheck = _env.ComponentManager.GetProfileFromFile(minimumProfilePath.ExtractedLocalPath);
            if (profileCheck == null)
            {
                return false;
            }
            foreach (Guid plugInGuid in _env.ComponentManager.PlugInCache.GetPlugInsFast())
            {
                IVersionConstraint verCstrCheck = profileCheck.GetVersionConstraint(plugInGuid);
                if (verCstrCheck != null)
                {
                    IEnumerable<Version> versions = _env.ComponentManager.PlugInCache.GetPlugInVersionsFast(plugInGuid);
                    if (versions == null)
                    {
                        return false;
                    }
                    Version minimumVersion = verCstrCheck.FindVersionFast(versions);
                    if (minimumVersion == null)
                    {
                        return false;
                    }
                    if (!CheckMinimumPlugInVersion(profile, plugInGuid, minimumVersion))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fails if the candidate profile has no constraint for the plug-in, no versions are
        /// cached, or the constraint picks no version. It also fails when the picked version is
        /// below the minimum. An equal version passes.
        /// </summary>
        private bool CheckMinimumPlugInVersion(IProfile profile, Guid plugInGuid, Version minimumVersion)
        {
            IVersionConstraint verCst = profile.GetVersionConstraint(plugInGuid);
            if (verCst == null)
            {
                return false;
            }
            IEnumerable<Version> versions = _env.ComponentManager.PlugInCache.GetPlugInVersionsFast(plugInGuid);
            if (versions == null)
            {
                return false;
            }
            Version version = verCst.FindVersionFast(versions);
            if (version == null || version < minimumVersion)
            {
                return false;
            }
            return true;
        }

        private bool CheckExternalDependency(IProfile profile, IExternalDependency externalDependency)
        {
            return false;
        }

        /// <summary>
        /// Set by FlagNeedRestart, including when a finalization delegate asks for a restart.
        /// Nothing here clears it.
        /// </summary>
        public bool NeedRestart
        {
            get
            {
                return _bNeedRestart;
            }
        }

        internal void FlagNeedRestart()
        {
            _bNeedRestart = true;
        }

        public bool NeedOptionProtection
        {
            get
            {
                return _bNeedOptionProtection;
            }
        }

        /// <summary>
        /// Nothing here clears this flag once it is set.
        /// </summary>
        internal void FlagNeedOptionProtection()
        {
            _bNeedOptionProtection = true;
        }

        /// <summary>
        /// Fixed record of one queued finalization. Name holds the display text taken when the item
        /// is queued, for use in progress reports.
        /// </summary>
        private class FinalizationQueueItem
        {
            internal readonly string Name;
            internal readonly FinalizationDelegate Delegate;
            internal readonly object Data;

            internal FinalizationQueueItem(
                string stName,
                FinalizationDelegate dlgt,
                object data)
            {
                Name = stName;
                Delegate = dlgt;
                Data = data;
            }
        }

        /// <summary>
        /// The display text is computed now. The delegate and its data run later, in
        /// DequeueAllFinalizations, in the order they were queued.
        /// </summary>
        public void EnqueueFinalization(IItem item, FinalizationDelegate finalizationDelegate, object finalizationData)
        {
            _finalizationQueue.Enqueue(new FinalizationQueueItem(Common.GetDisplayText(item), finalizationDelegate, finalizationData));
        }

        /// <summary>
        /// Drains the queue in FIFO order. Each item's progress is reported before its delegate
        /// runs. If an ItemProgress handler cancels, the method returns false: that item has
        /// already been dequeued and does not run, and the rest stay queued. Example: with three
        /// items and a cancel on the second report, the first runs, the second is dropped and the
        /// third remains. An exception from a delegate propagates in the same way.
        /// </summary>
        internal bool DequeueAllFinalizations()
        {
            // The total is taken once. The loop tests Count, so items queued while a delegate runs
            // are also run.
            int nNumFinalizations = _finalizationQueue.Count;
            int nCurrentItem = 0;
            while (_finalizationQueue.Count > 0)
            {
                FinalizationQueueItem item = _finalizationQueue.Dequeue();
                if (!ReportItemProgress(Properties.Resources.Finalizing, item.Name, nCurrentItem++, nNumFinalizations))
                {
                    return false;
                }
                bool restart;
                item.Delegate(item.Data, out restart);
                // Any delegate that sets restart marks the whole installation as needing a
                // restart.
                if (restart)
                {
                    FlagNeedRestart();
                }
            }
            return true;
        }
        #endregion
        #region Event signaling
        /// <summary>
        /// These events are how progress and log reports leave the context. With no subscriber, the
        /// report methods below never cancel.
        /// </summary>
        public event EventHandler<ComponentProgressEventArgs> ComponentProgress;
        public event EventHandler<ItemProgressEventArgs> ItemProgress;
        public event EventHandler<PostInstallActionProgressEventArgs> PostInstallActionProgress;
        public event EventHandler<LogItemEventArgs> LogItem;
        public event EventHandler<LogItemInfoEventArgs> LogItemInfo;
        public event EventHandler<LogItemExceptionEventArgs> LogItemException;

        /// <summary>
        /// Returns false only if a handler set Cancel on the shared event args. All handlers
        /// receive the same args object, and the value left after the last one decides.
        /// </summary>
        internal bool ReportComponentProgress(
            string stCurrentComponent,
            int nFinishedComponents,
            int nTotalComponents)
        {
            if (ComponentProgress != null)
            {
                ComponentProgressEventArgs e = new ComponentProgressEventArgs(
                    stCurrentComponent, nFinishedComponents, nTotalComponents);
                ComponentProgress(this, e);
                return !e.Cancel;
            }
            return true;
        }

        /// <summary>
        /// Works like ReportComponentProgress. DequeueAllFinalizations depends on its return value
        /// to stop early.
        /// </summary>
        internal bool ReportItemProgress(
            string stCurrentComponent,
            string stCurrentItem,
            int nFinishedItems,
            int nTotalItems)
        {
            if (ItemProgress != null)
            {
                ItemProgressEventArgs e = new ItemProgressEventArgs(
                    stCurrentComponent, stCurrentItem, nFinishedItems, nTotalItems);
                ItemProgress(this, e);
                return !e.Cancel;
            }
            return true;
        }

        internal bool ReportPostInstallActionProgress(
            string stCurrentComponent,
            int nFinishedComponents,
            int nTotalComponents,
            string stCurrentAction,
            int nFinishedActions,
            int nTotalActions)
        {
            if (PostInstallActionProgress != null)
            {
                PostInstallActionProgressEventArgs e = new PostInstallActionProgressEventArgs(
                    stCurrentComponent, nFinishedComponents, nTotalComponents, stCurrentAction, nFinishedActions, nTotalActions);
                PostInstallActionProgress(this, e);
                return !e.Cancel;
            }
            return true;
        }

        internal void ReportLogItem(IItem item)
        {
            if (LogItem != null)
            {
                // The current target profile is captured when the event is raised, so the log
                // entry shows which profile the item was handling.
                LogItemEventArgs e = new LogItemEventArgs(item, _stCurrentTargetProfile);
                LogItem(this, e);
            }
        }

        internal void ReportLogItemInfo(IItem item, string stPattern, params object[] args)
        {
            if (LogItemInfo != null)
            {
                LogItemInfoEventArgs e = new LogItemInfoEventArgs(item, _stCurrentTargetProfile, stPattern, args);
                LogItemInfo(this, e);
            }
        }

        /// <summary>
        /// With no handler, the exception is rethrown. With handlers, it is swallowed unless one of
        /// them sets Cancel, in which case it is rethrown.
        /// </summary>
        internal void ReportLogItemException(IItem item, Exception ex)
        {
            if (LogItemException != null)
            {
                LogItemExceptionEventArgs e = new LogItemExceptionEventArgs(item,ex);
                LogItemException(this, e);
                if (e.Cancel)
                {
                    throw ex;
                }
            }
            else
            {
                throw ex;
            }
        }
        #endregion
        #region Elevation
        #region current selection

        /// <summary>
        /// Checks each selected component in turn. A selected id that the package does not contain
        /// makes DoesComponentRequireElevation throw.
        /// </summary>
        public int[] GetSelectedComponentsWhichRequireElevation()
        {
            List<int> list = new List<int>();
            foreach (int id in GetSelectedComponents())
            {
                if (DoesComponentRequireElevation(id))
                {
                    list.Add(id);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Items that need several calls are checked once for each call data value; other items are
        /// checked once with a null value. The finally blocks restore the caller's
        /// CurrentCallDataValue even after an early true or an exception.
        /// </summary>
        private bool RequiresElevationOuter(IItem2 item)
        {
            if (item is IItemRequiresMultipleCalls)
            {
                foreach (string stCallDataValue in ((IItemRequiresMultipleCalls)item).GetCallDataValues())
                {
                    string stSaveCallDataValue = CurrentCallDataValue;
                    try
                    {
                        CurrentCallDataValue = stCallDataValue;
                        if (RequiresElevationInner(item))
                        {
                            return true;
                        }
                    }
                    finally
                    {
                        CurrentCallDataValue = stSaveCallDataValue;
                    }
                }
            }
            else
            {
                string stSaveCallDataValue = CurrentCallDataValue;
                try
                {
                    CurrentCallDataValue = null;
                    if (RequiresElevationInner(item))
                    {
                        return true;
                    }
                }
                finally
                {
                    CurrentCallDataValue = stSaveCallDataValue;
                }
            }
            return false;
        }

        private bool RequiresElevationInner(IItem2 item)
        {
            return item.RequiresElevation(this);
        }

        /// <summary>
        /// Items that do not implement IItem2 count as needing elevation. Items that need a target
        /// profile are checked once for each selected target profile, so with no profile selected
        /// they add nothing. Other items are checked with CurrentTargetProfile set to null.
        /// Together with RequiresElevationOuter this covers every profile and call value pair.
        /// Example: two profiles and three call values give up to six RequiresElevation calls,
        /// stopping at the first true.
        /// </summary>
        public bool DoesComponentRequireElevation(int componentId)
        {
            IComponent component = _package.FindComponent(componentId);
            // Unlike _SelectComponent, this reports an unknown id with a descriptive message.
            if (component == null)
            {
                throw new ArgumentException("Component does not exist.");
            }
            if (component.Items != null)
            {
                foreach (IItem item in component.Items)
                {
                    IItem2 item2 = item as IItem2;
                    if (item2 == null)
                    {
                        return true;
                    }
                    if (item2 is IItemRequiresTargetProfile)
                    {
                        // Target profiles should be selected before this is asked, because the
                        // answer for these items depends on them.
                        string[] targets = GetSelectedTargetProfiles();
                        foreach (string target in targets)
                        {
                            string oldTarget = CurrentTargetProfile;
                            try
                            {
                                CurrentTargetProfile = target;
                                if (RequiresElevationOuter(item2))
                                {
                                    return true;
                                }
                            }
                            finally
                            {
                                CurrentTargetProfile = oldTarget;
                            }
                        }
                    }
                    else
                    {
                        string oldTarget = CurrentTargetProfile;
                        try
                        {
                            CurrentTargetProfile = null;
                            if (RequiresElevationOuter(item2))
                            {
                                return true;
                            }
                        }
                        finally
                        {
                            CurrentTargetProfile = oldTarget;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fixed when the context is constructed.
        /// </summary>
        public bool HideInUI
        {
            get
            {
                return _bHideInUI;
            }
        }

        #endregion
        #endregion
        #region Fields

        /// <summary>
        /// Both constructors reject null, so _env and _package are never null afterwards.
        /// </summary>
        private IEnvironment _env;
        private IPackage _package;
        private string _stCurrentTargetProfile;
        private string _stCurrentCallDataValue;
        private string _stInstallationKey;
        private string _stInstallationLog;
        private bool _bNeedRestart;
        private bool _bNeedOptionProtection;
        private bool _bHideInUI;

        /// <summary>
        /// The values are always null; only key presence counts, which makes these dictionaries
        /// sets.
        /// </summary>
        private Dictionary<int, object> _selectedComponentIds = new Dictionary<int, object>();
        private Dictionary<string, object> _selectedTargetProfiles = new Dictionary<string, object>();
        /// <summary>
        /// Holds raw directory values, which may contain environment variables that
        /// GetTargetDirectory expands.
        /// </summary>
        private Dictionary<int, string> _targetDirectories = new Dictionary<int, string>();
        /// <summary>
        /// The initializer runs before either constructor body, and the restoring constructor may
        /// then replace it, which a readonly field allows.
        /// </summary>
        private readonly DateTime _dtTimestamp = DateTime.Now;
        /// <summary>
        /// Only the first constructor assigns this field.
        /// </summary>
        private InstallationMode _mode;

        /// <summary>
        /// EnqueueFinalization fills this queue and DequeueAllFinalizations drains it.
        /// </summary>
        private Queue<FinalizationQueueItem> _finalizationQueue = new Queue<FinalizationQueueItem>();

        #endregion

        /// <summary>
        /// Returns the enum's default value for contexts built by the restoring constructor.
        /// </summary>
        public InstallationMode Mode
        {
            get
            {
                return _mode;
            }
        }
    }
}
