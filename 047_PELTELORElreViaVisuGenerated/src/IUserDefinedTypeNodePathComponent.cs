/*
 * A path component for a user-defined type that adds a class name and nested path components, so
 * components can nest into a tree.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated
{
  [ReleasedInterface]
  [RegisterIdentifiers(false)]
  public interface IUserDefinedTypeNodePathComponent : ITypeNodePathComponent
  {
    string ClassName { get; }
    ITypeNodePathComponent[] Values { get; }
  }
}
