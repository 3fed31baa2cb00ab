namespace PELTELOR.ElreVia.VisuGenerated {
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.VisualObject;
	using PELTELOR.ElreVia.TextList;
	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.OnlineExpressionInterpreter;

	/// <summary>
	/// Gets an asynchronous element call request for a complex element two-step initialization.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public interface IComplexElementCallInitialized {
		/// <summary>
		/// First step of initialization. The element itself cannot yet reference the value assigned from the outside
		/// but it could already read simple parameters.
		/// </summary>
		/// <param name="initParams">Comon parameters available in both steps. One object can be used for multiple initializations.</param>
		void Initialize(IComplexElementCallInitializeParameters initParams);

		/// <summary>
		/// Only done for dynamic arrays: May not apply preprocessing to dynamic arrays, as they cannot be
		/// directly initialized from the outside; instead the sub-elements need to be initialized.
		/// </summary>
		/// <param name="array"></param>
		void PreprocessDynamicArray(ref object[] array);
	}

	/// <summary>
	/// Allows initializing a generated element object with a different value.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	public interface IComplexElementCallInitialized2 : IComplexElementCallInitialized {
		/// <summary>
		/// Second step of initialization
		/// </summary>
		/// <param name="initParams">The object passed in the first step.</param>
		/// <param name="value">The value to assign the element to.</param>
		void Initialize(IComplexElementCallInitializeParameters initParams, object value);
	}
}
