using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated
{
	/// <summary>
	/// Client IDs are short here, while IGeneratedVisualizationInstance.ClientId is uint. Passing
	/// one to the other needs an explicit conversion. Every method takes the global context as its
	/// last parameter.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IClientManager)]
	/*================================================*/
	public interface IClientManager
	/*================================================*/
	{
		/// <summary>
		/// GetNextClient takes no position argument, so the iteration position lives in the
		/// implementation, not with the caller.
		/// </summary>
		bool BeginIteration(IGlobalContext globalContext);
		/// <summary>
		/// Looks a client up by the same short ID that getClientId returns.
		/// </summary>
		IVisuStructClientData GetClientData(short iId, IGlobalContext globalContext);
		/// <summary>
		/// The lower-case name is part of the interface contract. Renaming it breaks every
		/// implementation.
		/// </summary>
		short getClientId(IVisuStructClientData pClient, IGlobalContext globalContext);
		IVisuStructClientData GetNextClient(IGlobalContext globalContext);
		/// <summary>
		/// Takes the short that SaveIteration returned, so a caller can save the position, iterate
		/// elsewhere and then resume.
		/// </summary>
		bool RestoreIteration(short iIt, IGlobalContext globalContext);
		short SaveIteration(IGlobalContext globalContext);
	}

	/// <summary>
	/// Extended client manager with client listeners and client memory handling
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IClientManager2)]
	/*================================================*/
	public interface IClientManager2 : IClientManager
	/*================================================*/
	{
		/// <summary>
		/// Add reports success as a bool but Remove returns nothing, so a failed removal cannot be
		/// detected through this interface.
		/// </summary>
		bool AddClientManagerListener(IClientManagerListener pClientManagerListener, IGlobalContext globalContext);
		void RemoveClientManagerListener(IClientManagerListener pClientManagerListener, IGlobalContext globalContext);
		/// <summary>
		/// Allocation needs both an element and a client, while each Free method below takes only
		/// one of them. The size is a long and the block comes back as an untyped object.
		/// </summary>
		object AllocateMemory(IVisualElementIEC pitfVisualElement, IVisuStructClientData pClientData, long udiBufferSize, IGlobalContext globalContext);
		bool FreeMemoryForClient(IVisuStructClientData pClientData, IGlobalContext globalContext);
		bool FreeMemoryForVisualElement(IVisualElementIEC pitfVisualElement, IGlobalContext globalContext);
	}

	/// <summary>
	/// Listener notified when clients are created or destroyed
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IClientManagerListener)]
	/*================================================*/
	public interface IClientManagerListener
	/*================================================*/
	{
		/// <summary>
		/// Both callbacks receive the global context of the notifying call along with the client
		/// data.
		/// </summary>
		void ClientCreated(IVisuStructClientData pClientData, IGlobalContext globalContext);
		void ClientDestroyed(IVisuStructClientData pClientData, IGlobalContext globalContext);
	}

	/// <summary>
	/// Processor for a generated element call
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IComplexElementCall)]
	/*================================================*/
	public interface IComplexElementCall
	/*================================================*/
	{
		/// <summary>
		/// The element call
		/// </summary>
		/// <param name="pVisElement">The element to be executed</param>
		/// <param name="parentVis">The containing visualization or null.</param>
		/// <param name="dwFlags">Call flags</param>
		/// <param name="globalContext">The client context.</param>
		/// <returns>Returns true if the element was visisble and its code was executed</returns>
		/*================================================*/
		bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, long dwFlags, IGlobalContext globalContext);

		/// <summary>
		/// The element call
		/// </summary>
		/// <param name="pVisElement">The element to be executed</param>
		/// <param name="parentVis">The containing visualization or null.</param>
		/// <param name="callParams">Additional object that may contain an out parameter for element call results</param>
		/// <param name="globalContext">The client context.</param>
		/// <returns>Returns true if the element was visisble and its code was executed</returns>
		/*================================================*/
		bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, object callParams, IGlobalContext globalContext);
	}

	/// <summary>
	/// Parameters of an <see cref="IComplexElementCallInitialized"/>.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	public interface IComplexElementCallInitializeParameters
	{
		/// <summary>
		/// The online application.
		/// </summary>
		Guid OnlineApplication {get;}
		/// <summary>
		/// Handle of the project containing the visualization
		/// </summary>
		int VisuContainingProjectHandle {get;}
		/// <summary>
		/// The visualization instance for the current client
		/// </summary>
		IGeneratedVisualizationInstance VisualizationInstance {get;}
		/// <summary>
		/// The element object factory
		/// </summary>
		IGeneratedElementObjectFactory ElementObjectFactory {get;}
		/// <summary>
		/// The assembly object factory
		/// </summary>
		IGeneratedAssemblyObjectFactory AssemblyObjectFactory {get;}
		/// <summary>
		/// The enum value lookup
		/// </summary>
		IEnumValueLookup EnumValueLookup {get;}
		/// <summary>
		/// The type node collector
		/// </summary>
		ITypeNodeCollector TypeNodeCollector {get;}
		/// <summary>
		/// The visualization data
		/// </summary>
		IVisualizationData VisualizationData {get;}
		/// <summary>
		/// The online manager
		/// </summary>
		IVisuOnlineManagerInitialized VisuOnlineManager {get;}
		/// <summary>
		/// The visu message manager
		/// </summary>
		IVisuMessageManager VisuMessageManager {get;}
		/// <summary>
		/// Top-Level position
		/// </summary>
		int TopLevelPosition {get;}
		/// <summary>
		/// Debug position
		/// </summary>
		long SourcePosition {get;}
	}

	/// <summary>
	/// Parameters of an <see cref="IComplexElementCallInitialized"/> that can be initialized.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	public interface IComplexElementCallInitializeParameters2 : IComplexElementCallInitializeParameters
	{
		/// <summary>
		/// The Obsolete attribute has no error flag, so callers only get a warning. Implementers
		/// must still provide this method because it remains an interface member.
		/// </summary>
		[Obsolete("No longer used. Replaced by IComplexElementCallInitializeParameters3.Initialize()")]
		void Initialize(Guid gdOnlineApplication, int iVisuContainingProjectHandle, IGeneratedVisualizationInstance instance, IGeneratedElementObjectFactory elementObjectFactory, IGeneratedAssemblyObjectFactory assemblyObjectFactory, IEnumValueLookup enumValueLookup, ITypeNodeCollector typeNodeCollector, IVisualizationData visualizationData, IVisuOnlineManagerInitialized visuOnlineManager, IVisuMessageManager visuMessageManager, int iTopLevelPosition, long lSourcePosition);
	}

	/// <summary>
	/// Parameters of an <see cref="IComplexElementCallInitialized"/> initialized from create arguments.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	public interface IComplexElementCallInitializeParameters3 : IComplexElementCallInitializeParameters2
	{
		/// <summary>
		/// Takes six arguments instead of the twelve of the obsolete overload. The online
		/// application, project handle, instance, factories, lookups and message manager have no
		/// parameter of their own here.
		/// </summary>
		void Initialize(IVisualisationFactoryCreateArguments createArguments, PELTELOR.ElreVia.VisualObject.IVisualObject visualObject, ITypeNodeCollector typeNodeCollector, IVisuOnlineManagerInitialized visuOnlineManager, int iTopLevelPosition, long lSourcePosition);
		/// <summary>
		/// Counterpart of the first argument of Initialize.
		/// </summary>
		IVisualisationFactoryCreateArguments GetCreateArguments();
		PELTELOR.ElreVia.VisualObject.IVisualObject GetVisualObject();
	}

	/// <summary>
	/// The ref parameter lets an implementation replace the object it was given, not only judge it.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	/*================================================*/
	public interface IComplexElementCallProcessorDelegate
	/*================================================*/
	{
		/// <summary>
		/// Validates an instance object.
		/// </summary>
		/// <param name="obj">An object with the specified method.</param>
		/// <returns>true, if the object has the specified method.</returns>
		bool IsValidInstance(ref object obj);
	}

	/// <summary>
	/// Generic method execution on a complex input
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IComplexInputGenericAccess)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	/*================================================*/
	public interface IComplexInputGenericAccess : IGenericAccess
	/*================================================*/
	{
		/// <summary>
		/// Parameters travel by name in an untyped Hashtable, so neither the method name nor the
		/// keys are checked at compile time.
		/// </summary>
		void ExecuteGeneric(string stMethod, Hashtable htParameters, IGlobalContext globalContext);
	}

	/// <summary>
	/// Initialize takes the checker that ProcessComplexInput has no parameter for, so it has to
	/// come first.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	public interface IComplexInputVariableCollector
	{
		void Initialize(IInputVariablesChecker inputVariablesChecker);
		void ProcessComplexInput(IComplexInput complexInput, IVisualisationElement visualElement, IVariablePreprocessor variablePreprocessor);
	}

	/// <summary>
	/// Provides access to the variables of a dialog
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IDialogInterface)]
	/*================================================*/
	public interface IDialogInterface
	/*================================================*/
	{
		/*================================================*/
		void SetValue(string stVariableName, object value);
		/*================================================*/
		object GetValue(string stVariableName);
		/// <summary>
		/// SetValue and GetValue use untyped objects in both directions, so callers cast to the
		/// variable's type themselves.
		/// </summary>
		System.Collections.Generic.ICollection<string> Variables {get;}
	}

	/// <summary>
	/// Base interface for implementing a dialog manager
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IDialogManagerBase)]
	/*================================================*/
	public interface IDialogManagerBase
	/*================================================*/
	{
        /// <summary>
        /// Dialogs are looked up by name. The returned dialog is what the other methods here take.
        /// </summary>
        IVisualisationDialogIEC GetDialog(string stName, IGlobalContext globalContext);
        bool OpenDialog(IVisualisationDialogIEC dialog, IVisuStructClientData pClient, bool bModal, IVisuStructSimpleRectangle pRect, IGlobalContext globalContext);
		/// <summary>
		/// Same parameters as OpenDialog plus an output info list.
		/// </summary>
		bool OpenDialog2(IVisualisationDialogIEC dialog, IVisuStructClientData pClient, bool bModal, IVisuStructSimpleRectangle pRect, IVisuStructDialogOutputInfoList pOutputInfolist, IGlobalContext globalContext);
        bool CloseDialog(IVisualisationDialogIEC dialog, IVisuStructClientData pClient, IGlobalContext globalContext);
        /// <summary>
        /// Register and Unregister report a short, unlike the bool returned by the open and close
        /// calls.
        /// </summary>
        short RegisterDialog(IVisualisationDialogIEC dialog, IGlobalContext globalContext);
        short UnregisterDialog(IVisualisationDialogIEC dialog, IGlobalContext globalContext);
		/// <summary>
		/// Access to a dialog's variables is per client, so both the dialog and the client are
		/// needed.
		/// </summary>
		IDialogInterface GetClientInterface(IVisualisationDialogIEC dialog, IVisuStructClientData pClient, IGlobalContext globalContext);
	}

	/// <summary>
	/// Interface provided by the complex element call processor, if the element supports being
	/// the item of a dynamic array.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IDynamicArrayElementGetterProvider)]
	/*================================================*/
	public interface IDynamicArrayElementGetterProvider
	/*================================================*/
	{
		/// <summary>
		/// Returns a <see cref="IGenericSetterProvider"/> for setting the specified array element to the specified member.
		/// </summary>
		/// <param name="key">The member of the array element to actually be set for the array (Key of the scalar subnode).</param>
		/// <param name="iIndex">The index of the array element.</param>
		/// <returns>The requested setter provider object.</returns>
		IGenericSetterProvider GetDynamicArrayElementGeneric(string key, int iIndex);
	}

	/// <summary>
	/// Interface implemented by IElementCallProcessors for CompiledVisu generated elements when Visualization Engine supports generated dynamic
	/// arrays.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	public interface IDynamicArrayProcessorDelegate
	{
		/// <summary>
		/// Initializes this IDynamicArrayProcessorDelegate with the current create arguments. It is called once right after
		/// this IDynamicArrayProcessorDelegate is created.
		/// </summary>
		/// <param name="createArguments">The current create arguments object for createing sub-elements</param>
		void Initialize(IVisualisationFactoryCreateArguments createArguments);
		/// <summary>
		/// Called before the children of the dynamic array are initialized (created and bound)
		/// </summary>
		/// <param name="stTypeName"></param>
		/// <param name="iChildCount"></param>
		/// <returns>The value or common objects needed for the subsequently following calls for create
		/// the array items and finishing the array creation.</returns>
		object CreateArray(string stTypeName, int iChildCount);
        /// <summary>
        /// Called for each array element to create a specific object per element. The implementing function 
        /// must create or access the array element depending on its type.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="iIndex"> Array index, which is always the index of the element within the array of this
        /// processor delegate</param>
        /// <param name="stTypeName"></param>
        /// <returns>Returns the array item object which is later given to <see cref="InitializeArrayElement"/> as value
        /// and to <see cref="Finished"/> in the array parameter.
        /// </returns>
        /// <remarks>
        /// The returned object is used as first parameter of <see cref="InitializeArrayElement(object, string, object)"/> required
        /// next.
        /// </remarks>
        object CreateArrayElement(object array, int iIndex, string stTypeName);
        /// <summary>
        /// Called for each array element to initialize the generated object for the specific element. In fact the object
        /// initialized must not physically be the one returned within <see cref="CreateArrayElement"/> but must be logical 
		/// connected with it. It
        /// is called by a <see cref="IComplexElementCallInitialized"/> object.
        /// </summary>
        /// <param name="arrayElement">Item object returned by the generated dynamic array element.</param>
        /// <param name="stKey">Member of the array element to be initialized (can be deeper connected, i.e. MyStruct.MyArray[23].MyElem1.MyElem2)</param>
        /// <param name="value">Value to be assigned to this item</param>
        void InitializeArrayElement(object arrayElement, string stKey, object value);
        /// <summary>
        /// Called when the array is finished to give the implementing code the chance to finish the initialization.
        /// </summary>
        /// <param name="array">Array created (returned) by <see cref="IDynamicArrayProcessorDelegate.CreateArray(string, int)"/>, which
        /// is identical the first parameter of <see cref="CreateArrayElement(object, int, string)"/>
        /// passed.</param>
        void Finished(object array);
	}

	/// <summary>
	/// Interface implemented by IElementCallProcessors for CompiledVisu generated elements when Visualization Engine supports generated dynamic
	/// arrays.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	public interface IDynamicArrayProcessorDelegate2 : IDynamicArrayProcessorDelegate
	{
		/// <summary>
		/// Called for each array element to initialize the generated object for the specific element. In fact the object
		/// initialized must not physically be the one returned within <see cref="CreateArrayElement"/> but must be logical
		/// connected with it. It
		/// is called by a <see cref="IComplexElementCallInitialized"/> object.
		/// </summary>
		/// <param name="arrayElement">Item object returned by the generated dynamic array element.</param>
		/// <param name="stKey">Member of the array element to be initialized (can be deeper connected, i.e. MyStruct.MyArray[23].MyElem1.MyElem2)</param>
		/// <param name="value">Value to be assigned to this item</param>
		/// <param name="webVisualizationXmlGenerator">The current Web visualisation XML generator to get the element info, which contains the name length in the XML tree</param>
		[Obsolete("No longer used. Replaced by IDynamicArrayProcessorDelegate3.InitializeArrayElement(object, ITypeNodePathComponent, IWebVisualizationXmlGenerator2)")]
		void InitializeArrayElement(object arrayElement, string stKey, object value, IWebVisualizationXmlGenerator2 webVisualizationXmlGenerator);
    }

	/// <summary>
	/// Interface implemented by IElementCallProcessors for CompiledVisu generated elements when Visualization Engine supports generated dynamic
	/// arrays.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	public interface IDynamicArrayProcessorDelegate3 : IDynamicArrayProcessorDelegate2
	{
        /// <summary>
        /// Called for each array element to initialize the generated object for the specific element. In fact the object
        /// initialized must not physically be the one returned within <see cref="CreateArrayElement"/> but must be logical 
		/// connected with it. It
        /// is called by a <see cref="IComplexElementCallInitialized"/> object.
        /// </summary>
        /// <param name="arrayElement">Item object returned by the generated dynamic array element.</param>
        /// <param name="typeNodePathComponent">Type node part of array element to be initialized (can be deeper connected, i.e. 
		/// MyStruct.MyArray[23].MyElem1.MyElem2)</param>
		/// <param name="webVisualizationXmlGenerator">The current Web visualisation XML generator to get the element info, which contains the name length in the
        /// XML tree. If it is null - the Windows visualization is running.</param>
		void InitializeArrayElement(object arrayElement, ITypeNodePathComponent typeNodePathComponent,
			IWebVisualizationXmlGenerator2 webVisualizationXmlGenerator);
    }

	/// <summary>
	/// This interface is used to calculate the maximal number of elements within an element
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	/*================================================*/
	public interface IElementCounter
	/*================================================*/
	{
		/// <summary>
		/// Calculates the maximal number of elements within an element
		/// </summary>
		void Initialize(IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2);
        /// <summary>
        /// The project handle and application GUID select where the search runs. Initialize
        /// supplies the search algorithms, which this method has no parameter for.
        /// </summary>
        int CalculateMaximalElementCountInElement(IVisualElem elem, int nSearchingProjectHandle, Guid gdVisuSearchApplication);
    }
}
