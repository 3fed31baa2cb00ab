/*
 * Supplies one shared, lazily created processor whose validity check accepts an object only when
 * it implements IComplexElementCall; null is rejected, and the ref argument is left unchanged.
 */
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
  internal sealed class ComplexElementCallProcessor : IComplexElementCallProcessorDelegate
  {
    private static ComplexElementCallProcessor s_instance = null;

    internal static ComplexElementCallProcessor GetInstance()
    {
      if (s_instance == null)
      {
        s_instance = new ComplexElementCallProcessor();
      }
      return s_instance;
    }

    private ComplexElementCallProcessor()
		{ }

    #region IComplexElementCallProcessorDelegate Members

    public bool IsValidInstance(ref object obj)
    {
      return (obj is IComplexElementCall);
    }

    #endregion
  }
}
