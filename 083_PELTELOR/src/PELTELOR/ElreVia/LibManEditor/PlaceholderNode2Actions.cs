using System;

namespace PELTELOR.ElreVia.LibManEditor {
  // helper structure holding the actions available for a node
  internal class PlaceholderNode2Actions {
    // to what may the node be reset, or null for no reset possible
    public String Reset { get; set; }       // if none, null
    /// <summary>
    /// Set only when non-empty. Title and Company are filled together with OtherVersions.
    /// </summary>
    public Version[] OtherVersions { get; set; }  // if none, null
    public String[] Candidates { get; set; } // if none, null
    public String Title { get; set; }       // only valid when OtherVersions != null
    public String Company { get; set; }     // only valid when OtherVersions != null
  }
}
