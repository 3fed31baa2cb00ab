/*
 * Collects the initialize assignments of a type node tree on first request and caches them.
 * Initialize must be called first, because the getter uses the collector and tree it stores.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode;
using PELTELOR.ElreVia.VisualElem;
  using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement
{
  [TypeGuid("{26E9EA20-C60C-48e2-911D-9D80F5490348}")]
  public class InitializeAssignmentsCollector : IInitializeAssignmentsCollector
  {
    private TypeNodeCollector    _collector;
    private ITypeNodeTree        _treeToCheck;
    private IAssignment[]        _assignments;

    public void Initialize(IVisualisationFactoryCreateArguments createArguments, ITypeNodeTree typeNodes)
    {
      if (createArguments == null)
      {
        throw new ArgumentNullException("createArguments");
      }
      if (typeNodes == null)
      {
        throw new ArgumentNullException("typeNodes");
      }
      
      _collector = new TypeNodeCollectorInitOnly(createArguments);
      _treeToCheck = typeNodes;
    }

    public IAssignment[] InitializeAssignments
    {
      get
      {
        // Only the first read runs the collection, and the update assignments from the same pass
        // are discarded; a result cached before a later Initialize call is kept.
        if (_assignments == null)
        {
          IUpdateAssignment[] updAssignments;
          _collector.CollectAssignments(_treeToCheck, 0, out _assignments, out updAssignments);
          Debug.Assert(_assignments != null);
        }
        return _assignments;
      }
    }
  }
}
