using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor {
  // one node for each placeholder
  internal class PlaceholderNode2 : ITreeTableNode {

    private PlaceholderModel2 _model;

    private String _stName;                  // name of the placeholder (e.g., PlaceholderStandard)
    private String _stResolutionInfo;        // the reason why the placeholder resolves the way it does

    private String _stOriginalRedirection;   // the currently stored resolution

    private String _stCurrentRedirection;    // the resolution which should be stored (nothing to be done if both of the references are identical

    private String _stEffectiveResolution;   // the actually resolved resolution reference of the placeholder

    internal PlaceholderNode2(PlaceholderModel2 model, String stName, String stCurrentRedirection, String stEffectiveResolution, String stResolutionInfo) {
      if (model == null)
        throw new ArgumentNullException("model");

      if (stName == null)
        throw new ArgumentNullException("stName");

      _model = model;
      _stName = stName;
      // The same value starts as both original and current. Changed compares the two, so null and
      // an empty string count as different.
      _stOriginalRedirection = stCurrentRedirection;
      _stCurrentRedirection = stCurrentRedirection;
      _stEffectiveResolution = stEffectiveResolution;
      _stResolutionInfo = stResolutionInfo;
    }

    // the name (e.g., PlaceholderStandard, PlaceholderVisVersion, etc.)
    internal String Name { get { return _stName; } }

    // the current resolution reference
    internal String CurrentRedirection {
      get {
        return _stCurrentRedirection;
      }
      set {
        if (value != _stCurrentRedirection) {
          _stCurrentRedirection = value;
          // Fires only on a real change. The event is raised against the sentinel because every
          // node is a root node.
          RaiseChanged();
        }
      }
    }

    // the name of the placeholder resolution
    internal String EffectiveResolution { get { return _stEffectiveResolution; } }

    // the reason of the resolution
    internal String ResolutionInfo { get { return _stResolutionInfo; } }

    // has at least one of the references been changed?
    internal bool Changed { get { return (_stOriginalRedirection != _stCurrentRedirection); } }

    private void RaiseChanged() {
      _model.RaiseChanged(new TreeTableModelEventArgs(_model.Sentinel, -1, this));
    }

    internal void ResetRedirection() {
      // Null means no redirection. On OK it is written as null for this placeholder.
      CurrentRedirection = null;
    }

    internal void SetRedirection(String redirection) {
      CurrentRedirection = redirection;
    }

    // Assembles available actions as a data structure
    internal PlaceholderNode2Actions GetActions() {
      PlaceholderNode2Actions actions = null;

      // when the node has been changed from its initial state, we will allow a reset return
      if (Changed) {
        // no redirection at all? there is nothing to reset
        String inPlace = CurrentRedirection;

        // A reset is offered only when the node has changed and currently holds a non-empty
        // redirection.
        if (inPlace != null && inPlace.Length > 0) {
          String toReset;

          // if there is no original redirection, we will reset to the effective resolution of the placeholder;
          String original = _stOriginalRedirection;

          // When there was no original redirection, the reset text falls back to the effective
          // resolution. If that is empty too, no reset entry is offered.
          if (original == null || original.Length == 0)
            toReset = EffectiveResolution;
          // if there is an original resolution, we will reset to it
          else
            toReset = original;

          // well, for now nothing to reset to? then there is nothing to reset
          if (toReset != null && toReset.Length > 0) {
            actions = new PlaceholderNode2Actions();
            actions.Reset = toReset;
          }
        }
      }

      // try to find another simple format placeholder resolution in the managed library manager
      // that shares the same title and the same company and has a different version!
      // to be able to do this, we need, in any case, the resolution...
      String currentRedirection = CurrentRedirection;

      if (currentRedirection != null) {
        String libTitle;
        AbstractVersion libVersion;
        String libCompany;

        // well, parse the resolution into title, version and company
        if (Common.ParseDisplayName(currentRedirection, out libTitle, out libVersion, out libCompany)) {
          Debug.Assert(libVersion != null);

          // let's collect other versions of a library with the same title and company
          List<Version> other = new List<Version>();

          // Only the user repository is searched for other versions.
          IManagedLibraryRepository rep1 = (IManagedLibraryRepository)Common.ManagedLibraryMgr.GetUserRepository();
          IManagedLibraryRepository[] reps = { rep1 };

          // check each repository
          foreach (IManagedLibraryRepository rep in reps) {
            foreach (IManagedLibrary library in rep.GetLibraries()) {
              // each library definition includes simple format information (title, version, and company)
              String title;
              AbstractVersion version;
              String company;

              // Title and company compare case-insensitively, and the current version is excluded.
              // For example, a current 1.0 lists 1.1 and 2.0 but not 1.0.
              if (Common.ParseSimpleFormat(library, out title, out version, out company)) {
                Debug.Assert(version != null);

                // now, we could have found
                // - a library by another company: ignore them
                // - a library with another title: ignore them
                // - the same version: ignore them
                // the list of titles of the libraries in the repositories is usually small, therefore we may
                // shortcut the test for title and company, for it will mostly succeed
                if (String.Compare(libCompany, company, StringComparison.OrdinalIgnoreCase) != 0 ||
                  String.Compare(libTitle, title, StringComparison.OrdinalIgnoreCase) != 0 ||
                  libVersion.CompareTo(version) == 0)
                  continue;

                other.Add((Version)version);
              }
            }
          }

          // something found? then create actions
          if (other.Count > 0) {
            // Reuses the object if a reset was already added. actions stays null unless some entry
            // is found.
            actions = actions ?? new PlaceholderNode2Actions();
            actions.OtherVersions = other.ToArray();
            actions.Title = libTitle;
            actions.Company = libCompany;
          }
        }
      }

      // collect placeholder displayName candidates for this placeholder
      List<String> candidates = new List<String>();
      String cur = CurrentRedirection;

      foreach (ILibraryProfileEntry entry in Common.GetPlaceholderCandidates(Name)) {
        Debug.Assert(entry.DisplayName != null);

        // we do not offer the candidate that is currently resolved for it is known to work.
        if (cur == null || (cur != null && String.Compare(cur, entry.DisplayName, true) != 0)) {
          candidates.Add(entry.DisplayName);
        }
      }

      // something found?
      if (candidates.Count > 0) {
        actions = actions ?? new PlaceholderNode2Actions();
        actions.Candidates = candidates.ToArray();
      }

      // if there is nothing to do at all, return null
      return actions;
    }

    public int ChildCount { get { return 0; } }

    public ITreeTableNode GetChild(int nIndex) {
      throw new ArgumentOutOfRangeException("nIndex");
    }

    public int GetIndex(ITreeTableNode node) { return -1; }

    public object GetValue(int nColumnIndex) {
      if (nColumnIndex == 0)
        return _stName;

      if (nColumnIndex == 1)
        return (_stCurrentRedirection != null && _stCurrentRedirection.Length > 0) ? _stCurrentRedirection : _stEffectiveResolution;

      if (nColumnIndex == 2)
        return _stResolutionInfo;

      throw new ArgumentOutOfRangeException("nColumnIndex");
    }

    public bool HasChildren { get { return false; } }

    public bool IsEditable(int nColumnIndex) { return false; }

    /// <summary>
    /// Always null, because every node sits directly under the sentinel.
    /// </summary>
    public ITreeTableNode Parent { get { return null; } }

    public void SetValue(int nColumnIndex, object value) {
      throw new InvalidOperationException("This cell is read-only.");
    }

    public void SwapChildren(int nIndex1, int nIndex2) {
      throw new ArgumentOutOfRangeException("nIndex1");
    }
  }
}
