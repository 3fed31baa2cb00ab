using System;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	/// <summary>
	/// Reads complex input variables and properties, defined in the configuration and in the instancexml
	/// </summary>
  internal class ComplexInputFbWrapper_Textual : ComplexInputFbWrapper
	{
    public ComplexInputFbWrapper_Textual(IVisualElementInputInformation2 inputInfo)
      : base(inputInfo)
    {
    }

    #region base classes abstract method implementation

    /// <summary>
    /// Resolves events through the table built from the embedded XML. An unmapped event trips the
    /// debug assertion there and throws KeyNotFoundException in release.
    /// </summary>
    protected override string GetMethodByEvent(string eventName)
    {
      return InputsFbUtil.GetMethodByEvent(eventName);
    }

    #endregion  
	}
}
