/*
 * Supplies the base cache with ComplexInputFbWrapper_Textual instances, so each wrapper it creates
 * resolves event names to method names through InputsFbUtil.GetMethodByEvent.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	/// <summary>
	/// Hashtable of wrappers for complexinput.
	/// </summary>
  internal class ComplexInputsCache_Textual : ComplexInputsCache
  {
    protected override ComplexInputFbWrapper CreateWrapper(IVisualElementInputInformation2 inputInfo)
    {
      return new ComplexInputFbWrapper_Textual(inputInfo);
    }
  }
}
