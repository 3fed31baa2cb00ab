/*
 * One component of a type node path: a path string paired with an object value.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated
{
  [ReleasedInterface]
  [RegisterIdentifiers(false)]
  public interface ITypeNodePathComponent
  {
    string Path { get; }
    object Value { get; }
  }
}
