/*
 * Builds the item lists an input assistant shows for structured types, POUs and variables.
 * InputAssistantCategoryBase holds the shared state: scope, current signature, selector flags,
 * cached item arrays and collector callbacks. It passes itself as the selector to
 * Common.CollectSignatures. Each category class builds a base in its constructor, registers its
 * own CollectorCallback methods on it, and forwards IsEmpty and GetItems to it. The base wraps
 * every category callback so that null arguments throw, items failing Common.Check are rejected,
 * and the current signature is passed as the last argument. Results are cached per view until
 * selector flags change, a filter changes or ClearItems is called.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.DeviceObject;
using VariableFlags = PELTELOR.ElreVia.Core.LanguageModel.VarFlag;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// Selector shared by one category instance; it owns the cached item arrays and the wrapped
	/// collector callbacks that Common.CollectSignatures reads through this object.
	/// </summary>
	public class InputAssistantCategoryBase : ISelector
	{
		/// <summary>
		/// The owning category is kept so the flat view can ask it for CategoryFlags.NoSort.
		/// </summary>
		public InputAssistantCategoryBase(IInputAssistantCategory2 category)
		{
			_category = category;
		}

		/// <summary>
		/// The provider's items are only merged when a cache is rebuilt, so arrays already cached
		/// are not refreshed by calling this.
		/// </summary>
		public void SetProvider(IAdditionalInputAssistantItemsProvider provider)
		{
			_provider = provider;
		}

		/// <summary>
		/// If left null, IsEmpty or GetItems creates a scope from their arguments on first call;
		/// after that the same scope is reused even if later calls pass another project handle or
		/// guid.
		/// </summary>
		public InputAssistantScope AssistantScope 
		{
			get 
			{
				return _assistantScope;
			}
			set 
			{
				_assistantScope = value;
			}
		}

		public IInputAssistantCategory2 Category
		{
			get 
			{
				return _category;
			}
		}

		/// <summary>
		/// True only when every bit of sfFlag is set, so a combined mask needs all of its bits.
		/// </summary>
		public bool GetFlag(SelectorFlags sfFlag)
		{
			return (_sfFlags & sfFlag) == sfFlag;
		}

		public ISignature SignCurrent
		{
			get
			{
				return _signCurrent;
			}
		}

		/// <summary>
		/// Any flag change drops both caches, so the next GetItems collects again with the new
		/// flags.
		/// </summary>
		public void SetFlag(SelectorFlags sfFlag, bool bSetTrue)
		{
			if (bSetTrue)
				_sfFlags |= sfFlag;
			else
				_sfFlags &= ~sfFlag;
			_itemsStructured = null;
			_itemsFlat = null;
		}

		/// <summary>
		/// Unlike GetItems, this refetches the current signature on every call. It raises
		/// TestIfEmpty, which also clears both caches through SetFlag, collects unsorted, and
		/// caches nothing.
		/// </summary>
		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			if (_assistantScope == null)
				_assistantScope = new InputAssistantScope(nProjectHandle, objectGuid);
			_signCurrent = _assistantScope.GetSignature(objectGuid);
			SetFlag(SelectorFlags.TestIfEmpty, true);
			IInputAssistantItem[] arrSign = Common.CollectSignatures(this, false, _assistantScope);
			return arrSign.Length == 0;
		}

		/// <summary>
		/// The current signature is fetched only while null, so it stays the one from the first
		/// IsEmpty or GetItems call unless IsEmpty refreshes it.
		/// </summary>
		public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			if (_assistantScope == null)
				_assistantScope = new InputAssistantScope(nProjectHandle, objectGuid);
			if (_signCurrent == null)
				_signCurrent = _assistantScope.GetSignature(objectGuid);
			// The StructuredView bit is changed directly rather than through SetFlag, so switching
			// views keeps both caches.
			if (bStructuredView)
				_sfFlags |= SelectorFlags.StructuredView;
			else
				_sfFlags &= ~SelectorFlags.StructuredView;
			// TestIfEmpty is cleared here so a collection after IsEmpty returns the full list.
			_sfFlags &= ~SelectorFlags.TestIfEmpty;
			if (bStructuredView)
			{
                if (_itemsStructured == null)
                {
                    // The structured view is always collected sorted, whatever the category flags
                    // say.
                    _bSorted = true;
                    _itemsStructured = Common.CollectSignatures(this, _bSorted, _assistantScope);
                    if (_provider != null)
                    {
                        // Provider items come first in the result, followed by the collected items
                        // in their collected order.
                        var add = _provider.GetAdditionalItems();
                        var items = new IInputAssistantItem[_itemsStructured.Length + add.Length];
                        int i = 0;
                        foreach (var item in add)
                        {
                            items[i++] = item;
                        }
                        foreach (var item in _itemsStructured)
                        {
                            items[i++] = item;
                        }
                        _itemsStructured = items;
                    }
                }
					
				return _itemsStructured;
			}
			else
			{
				if (_itemsFlat == null)
				{
					// The flat view is collected sorted unless the owning category has NoSort set.
					_bSorted = !Category.GetFlag(CategoryFlags.NoSort);
					_itemsFlat = Common.CollectSignatures(this, _bSorted, _assistantScope);
                    if (_provider != null)
                    {
                        var add = _provider.GetAdditionalItems();
                        var items = new IInputAssistantItem[_itemsFlat.Length + add.Length];
                        int i = 0;
                        foreach (var item in add)
                        {
                            items[i++] = item;
                        }
                        foreach (var item in _itemsFlat)
                        {
                            items[i++] = item;
                        }
                        _itemsFlat = items;
                    }
				}
				else if (!_bSorted)
				{
					Array.Sort(_itemsFlat, delegate(IInputAssistantItem item1, IInputAssistantItem item2)
					{
						return string.Compare(item1.Name, item2.Name);
					});
					_bSorted = true;
				}
				return _itemsFlat;
			}
		}

		/// <summary>
		/// Drops both caches without touching flags, scope or the current signature.
		/// </summary>
		public void ClearItems()
		{
			_itemsStructured = null;
			_itemsFlat = null;
		}

		/// <summary>
		/// Wrapper handed to the collector. A null parent is allowed. A non-null parent failing
		/// Common.Check rejects the child before the child itself is checked.
		/// </summary>
		private bool SignatureCollectorCallback(IPreCompileContext pcc, ISignature signature, ISignature signParent)
		{
			if (pcc == null)
				throw new ArgumentNullException("pcc");
			if (signature == null)
				throw new ArgumentNullException("signature");
			if (signParent != null && !Common.Check(signParent))
				return false;
			if (!Common.Check(signature))
				return false;
			return _callbackSignature == null || _callbackSignature(pcc, signature, signParent, _signCurrent);
		}

		/// <summary>
		/// Only the variable is passed through Common.Check here; the signature is only tested for
		/// null.
		/// </summary>
		private bool VariableCollectorCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel)
		{
			if (pcc == null)
				throw new ArgumentNullException("pcc");
			if (signature == null)
				throw new ArgumentNullException("signature");
			if (variable == null)
				throw new ArgumentNullException("variable");
			if (!Common.Check(variable))
				return false;
			return _callbackVariable == null || _callbackVariable(pcc, signature, variable, signTopLevel, _signCurrent);
		}

		/// <summary>
		/// Unlike the other wrappers, the current signature is not passed on to the category
		/// callback.
		/// </summary>
		private bool SubSignatureCollectorCallback(IPreCompileContext pcc, ISignature signature, ISignature signSub)
		{
			if (pcc == null)
				throw new ArgumentNullException("pcc");
			if (signature == null)
				throw new ArgumentNullException("signature");
			if (signSub == null)
				throw new ArgumentNullException("signSub");
			if (!Common.Check(signSub))
				return false;
			return _callbackSubSignature == null || _callbackSubSignature(pcc, signature, signSub);
		}

		/// <summary>
		/// The wrapper is created only for a non-null handler. Assigning null later keeps an
		/// existing wrapper, which then decides by Common.Check alone.
		/// </summary>
		public AcceptSignatureEventHandler callbackSignature
		{
			set
			{
				_callbackSignature = value;
				if (_callbackSignature != null)
					_callbackCollectorSignature = new Common.CollectSignaturesCallback(SignatureCollectorCallback);
			}
		}

		public AcceptVariableEventHandler callbackVariable
		{
			set
			{
				_callbackVariable = value;
				if (_callbackVariable != null)
					_callbackCollectorVariable = new Common.CollectVariablesCallback(VariableCollectorCallback);
			}
		}

		public AcceptSubSignatureEventHandler callbackSubSignature
		{
			set
			{
				_callbackSubSignature = value;
				if (_callbackSubSignature != null)
					_callbackCollectorSubSignature = new Common.CollectSubSignaturesCallback(SubSignatureCollectorCallback);
			}
		}

		public PreCompileContextWalker Walker
		{
			get
			{
				return _walker;
			}
			set
			{
				_walker = value;
			}
		}

		/// <summary>
		/// These getters expose the wrappers to the collector; each stays null if no category
		/// handler was ever assigned.
		/// </summary>
		public Common.CollectSignaturesCallback signatureCallback
		{
			get
			{
				return _callbackCollectorSignature;
			}
		}

		public Common.CollectVariablesCallback variableCallback
		{
			get
			{
				return _callbackCollectorVariable;
			}
		}

		public Common.CollectSubSignaturesCallback subSignatureCallback
		{
			get
			{
				return _callbackCollectorSubSignature;
			}
		}

		/// <summary>
		/// Read from the scope, so this is only available once the scope has been set or created by
		/// IsEmpty or GetItems.
		/// </summary>
		public int nProjectHandle
		{
			get
			{
				return _assistantScope.ProjectHandle;
			}
		}

		public Guid objectGuid
		{
			get
			{
				return _assistantScope.ObjectGuid;
			}
		}

		/// <summary>
		/// Stored here for readers of the selector; this class does not use the list itself.
		/// </summary>
		public List<Type> typesToExclude
		{
			get
			{
				return _typesToExclude;
			}
			set
			{
				_typesToExclude = value;
			}
		}

		public TypeClass[] typeClasses
		{
			get
			{
				return _typeClasses;
			}
			set
			{
				_typeClasses = value;
			}
		}

		private List<Type> _typesToExclude = null;
		private TypeClass[] _typeClasses = null;

		/// <summary>
		/// Null means the view must be collected again on the next GetItems.
		/// </summary>
		private IInputAssistantItem[] _itemsStructured = null;
		private IInputAssistantItem[] _itemsFlat = null;

		private AcceptSignatureEventHandler _callbackSignature = null;
		private AcceptVariableEventHandler _callbackVariable = null;
		private AcceptSubSignatureEventHandler _callbackSubSignature = null;

		private Common.CollectSignaturesCallback _callbackCollectorSignature = null;
		private Common.CollectVariablesCallback _callbackCollectorVariable = null;
		private Common.CollectSubSignaturesCallback _callbackCollectorSubSignature = null;

		private SelectorFlags _sfFlags;
		private ISignature _signCurrent = null;

		private PreCompileContextWalker _walker = null;

		private IInputAssistantCategory2 _category;

		/// <summary>
		/// One flag shared by both views; it records the sort state of the list collected or sorted
		/// most recently.
		/// </summary>
		private bool _bSorted = false;
		private InputAssistantScope _assistantScope = null;
        private IAdditionalInputAssistantItemsProvider _provider = null;

	}

	#region StructuredTypesInputAssistantCategory
	/// <summary>
	/// Lists function blocks, interfaces, structures and retain variable blocks by default.
	/// Assigning POUTypes replaces that choice with the given POU types.
	/// </summary>
	[TypeGuid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}")]
	public class StructuredTypesInputAssistantCategory : IStructuredTypesInputAssistantCategory, IInputAssistantCategory2, IInputAssistantCategory, IBuidInInputAssistantCategory
	{
        private string m_stName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StructuredTypesInputAssistantCategory");
		/// <summary>
		/// IncludeRetain is read by CollectorCallback; clearing it hides retain signatures, and
		/// with them all variable blocks.
		/// </summary>
		private CategoryFlags _cfFlags = CategoryFlags.IncludeRetain | CategoryFlags.Itself | CategoryFlags.ExpandTypes | CategoryFlags.Sort;

		/// <summary>
		/// Only top-level signatures are collected unless POUTypes asks for actions, methods or
		/// properties. No variable or sub-signature callback is used, so those wrappers stay null.
		/// </summary>
		public StructuredTypesInputAssistantCategory()
		{
			_siacBase = new InputAssistantCategoryBase(this);
			_siacBase.typesToExclude = Common.TypesToExclude;
			_siacBase.SetFlag(SelectorFlags.TopLevelSignaturesOnly, true);
			_siacBase.callbackSignature = new AcceptSignatureEventHandler(CollectorCallback);
			_siacBase.callbackVariable = null;
			_siacBase.callbackSubSignature = null;
		}

		public InputAssistantScope AssistantScope
		{
			get
			{
				return _siacBase.AssistantScope;
			}
			set
			{
				_siacBase.AssistantScope = value;
			}
		}

		public string Name
		{
			get
			{
				return m_stName;
			}
			set
			{
				m_stName = value;
			}
		}

		public bool EnableStructuredView
		{
			get
			{
				return true;
			}
		}

		public bool Sorted 
		{
			get 
			{
				return true;
			}
		}

		public bool GetFlag(CategoryFlags cfFlag)
		{
			return (_cfFlags & cfFlag) == cfFlag;
		}

		/// <summary>
		/// Only the category flags change here; base caches are not cleared, so cached items keep
		/// the old filtering until they are rebuilt.
		/// </summary>
		public void SetFlag(CategoryFlags cfFlag, bool bSetTrue)
		{
			if (bSetTrue)
				_cfFlags |= cfFlag;
			else
				_cfFlags &= ~cfFlag;
		}

		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			return _siacBase.IsEmpty(nProjectHandle, objectGuid);
		}

		public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			return _siacBase.GetItems(bStructuredView, nProjectHandle, objectGuid);
		}

		/// <summary>
		/// Any Action, Method or Property entry turns TopLevelSignaturesOnly off, which also clears
		/// the caches. A Property entry enables properties. A later assignment without such entries
		/// turns neither back. Example: {FunctionBlock, Method} lists nested signatures but still
		/// hides properties.
		/// </summary>
		public Operator[] POUTypes 
		{
			set 
			{
				_opPOUTypes = value;
				foreach (Operator opPOUType in _opPOUTypes)
				{
					switch (opPOUType)
					{
						case Operator.Action:
						case Operator.Method:
						case Operator.Property:
							_siacBase.SetFlag(SelectorFlags.TopLevelSignaturesOnly, false);
							break;
					}
					if (opPOUType == Operator.Property)
						_bWithProperties = true;
				}
			}
		}

		/// <summary>
		/// Extra filter applied only after the category's own rules accept a signature.
		/// </summary>
		public AcceptSignatureEventHandler CallbackSignature 
		{
			set 
			{
				_callback = value;
			}
		}

		/// <summary>
		/// The last parameter receives the current signature from the base wrapper, but the code
		/// reads _siacBase.SignCurrent directly. The current object is never listed. With POUTypes
		/// set, the retain and default POU-type rules below are skipped.
		/// </summary>
		private bool CollectorCallback(IPreCompileContext pcc, ISignature signature, ISignature signParent, ISignature dummy)
		{
			if (_siacBase.SignCurrent != null)
			{
				if (signature.ObjectGuid == _siacBase.SignCurrent.ObjectGuid)
					return false;
			}
			if (_opPOUTypes != null) 
			{
				if (!_bWithProperties && signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
					return false;
				foreach (Operator opPOUType in _opPOUTypes) 
				{
					if (opPOUType == signature.POUType)
						return _callback == null || _callback(pcc, signature, signParent, _siacBase.SignCurrent);
				}
				return false;
			}
			// Retain signatures are dropped when IncludeRetain is off, which makes the
			// VariableBlock case below reject every block.
			if (!GetFlag(CategoryFlags.IncludeRetain) && signature.GetFlag(SignatureFlag.Retain))
				return false;
			switch (signature.POUType) 
			{
				case Operator.FunctionBlock:
				case Operator.Interface:
				case Operator.Structure:
					return _callback == null || _callback(pcc, signature, signParent, _siacBase.SignCurrent);
				// Variable blocks are listed only when they carry the Retain flag.
				case Operator.VariableBlock:
					return signature.GetFlag(SignatureFlag.Retain) && (_callback == null || _callback(pcc, signature, signParent, _siacBase.SignCurrent));
				default:
					return false;
			}
		}

		private InputAssistantCategoryBase _siacBase;
		private AcceptSignatureEventHandler _callback = null;
		private Operator[] _opPOUTypes = null;
		private bool _bWithProperties = false;
	}
	#endregion StructuredTypesInputAssistantCategory

	#region POUsInputAssistantCategory
	/// <summary>
	/// Lists functions, programs, actions and methods, excluding the current object and its parent.
	/// POUTypes replaces the POU-type rules.
	/// </summary>
	[TypeGuid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}")]
	public class POUsInputAssistantCategory : IPOUsInputAssistantCategory, IInputAssistantCategory2, IInputAssistantCategory, IBuidInInputAssistantCategory
	{
        private string m_stName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "POUsInputAssistantCategory");
		private CategoryFlags _cfFlags = CategoryFlags.ExpandPOU | CategoryFlags.Itself | CategoryFlags.ExpandTypes
			| CategoryFlags.Sort;

		/// <summary>
		/// Unlike the structured-types category, TopLevelSignaturesOnly is not set, so nested
		/// signatures reach the callback.
		/// </summary>
		public POUsInputAssistantCategory()
		{
			_siacBase = new InputAssistantCategoryBase(this);
			_siacBase.typesToExclude = Common.TypesToExclude;
			_siacBase.callbackSignature = new AcceptSignatureEventHandler(CollectorCallback);
			_siacBase.callbackVariable = null;
			_siacBase.callbackSubSignature = null;
		}

		public InputAssistantScope AssistantScope
		{
			get
			{
				return _siacBase.AssistantScope;
			}
			set
			{
				_siacBase.AssistantScope = value;
			}
		}

		public bool GetFlag(CategoryFlags cfFlag)
		{
			return (_cfFlags & cfFlag) == cfFlag;
		}

		public void SetFlag(CategoryFlags cfFlag, bool bSetTrue)
		{
			if (bSetTrue)
				_cfFlags |= cfFlag;
			else
				_cfFlags	&= ~cfFlag;
		}

		/// <summary>
		/// Selector-flag calls on this category do nothing: GetFlag always returns false and
		/// SetFlag ignores its arguments without reaching the base.
		/// </summary>
		public bool GetFlag(SelectorFlags sfFlag)
		{
			return false;
		}

		public void SetFlag(SelectorFlags sfFlag, bool bSetTrue)
		{
		}

		public string Name
		{
			get
			{
				return m_stName;
			}
			set
			{
				m_stName = value;
			}
		}

		public bool EnableStructuredView
		{
			get
			{
				return true;
			}
		}

		public bool Sorted 
		{
			get 
			{
				return true;
			}
		}

		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			return _siacBase.IsEmpty(nProjectHandle, objectGuid);
		}

		public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			return _siacBase.GetItems(bStructuredView, nProjectHandle, objectGuid);
		}

		public AcceptSignatureEventHandler CallbackSignature 
		{
			set 
			{
				_callback = value;
			}
		}

		/// <summary>
		/// Only stored; unlike the structured-types category, this leaves the selector flags
		/// unchanged.
		/// </summary>
		public Operator[] POUTypes 
		{
			set 
			{
				_opPOUTypes = value;
			}
		}

		/// <summary>
		/// The current object and its parent object are never listed. When POUTypes is set, only
		/// membership in it and the extra callback decide.
		/// </summary>
		private bool CollectorCallback(IPreCompileContext pcc, ISignature signature, ISignature signParent, ISignature dummy)
		{
			if (_siacBase.SignCurrent != null)
			{
				if (signature.ObjectGuid == _siacBase.SignCurrent.ObjectGuid)
					return false;
				if (_siacBase.SignCurrent.ParentObjectGuid == signature.ObjectGuid)
					return false;
			}
			if (_opPOUTypes != null) 
			{
				foreach (Operator opPOUType in _opPOUTypes) 
				{
					if (opPOUType == signature.POUType)
						return _callback == null || _callback(pcc, signature, signParent, _siacBase.SignCurrent);
				}
				return false;
			}
			switch (signature.POUType) 
			{
				// Property-attributed actions and methods are skipped. Top-level or callable child
				// ones are rejected only when local and inherited. Any other one is accepted only
				// when its parent is a program.
				case Operator.Action:
				case Operator.Method:
					if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
						return false;
					if (AssistantScope.IsTopLevel(pcc, signature, _siacBase.SignCurrent, true) || Common.IsCallableChildMethod(signature, _siacBase.SignCurrent)) 
					{
						if (signature.GetFlag(SignatureFlag.Local)
							&& AssistantScope.IsInherited(pcc, signature, _siacBase.SignCurrent))
							return false;
					}
					else
					{
						if (signParent == null || signParent.POUType != Operator.Program)
							return false;
					}
					return _callback == null || _callback(pcc, signature, signParent, _siacBase.SignCurrent);
				// Functions and programs pass on to the extra callback without further rules.
				case Operator.Function:
				case Operator.Program:
					return _callback == null || _callback(pcc, signature, signParent, _siacBase.SignCurrent);
				default:
					return false;
			}
		}

		private InputAssistantCategoryBase _siacBase;
		private AcceptSignatureEventHandler _callback = null;
		private Operator[] _opPOUTypes = null;
	}
	#endregion POUsInputAssistantCategory

	#region VariablesInputAssistantCategory
	/// <summary>
	/// Lists variables together with the signatures that contain them. A Filter narrows both
	/// signatures and variables, and a registered provider adds extra items ahead of the collected
	/// ones.
	/// </summary>
	[TypeGuid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}")]
	public class VariablesInputAssistantCategory : IVariablesInputAssistantCategory2, IVariablesInputAssistantCategory, IInputAssistantCategory2, IInputAssistantCategory, IBuidInInputAssistantCategory, IRegisterAdditionalInputAssistantItemsProvider
	{
        private string m_stName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VariablesCategory");
		/// <summary>
		/// Broken and retain items are included by default; clearing either flag makes
		/// CollectorCallbackVariable drop more variables.
		/// </summary>
		private CategoryFlags _cfFlags = CategoryFlags.ExpandGlobalVAR | CategoryFlags.ExpandLocalVAR | CategoryFlags.Itself
			| CategoryFlags.ExpandTypes | CategoryFlags.Sort | CategoryFlags.IncludeBroken | CategoryFlags.IncludeRetain;

		/// <summary>
		/// Both a signature and a variable callback are registered, so the base creates both
		/// wrappers.
		/// </summary>
		public VariablesInputAssistantCategory()
		{
			_siacBase = new InputAssistantCategoryBase(this);
			_siacBase.typesToExclude = Common.TypesToExclude;
			_siacBase.callbackSignature = new AcceptSignatureEventHandler(CollectorCallbackSignature);
			_siacBase.callbackVariable = new AcceptVariableEventHandler(CollectorCallbackVariable);
			_siacBase.callbackSubSignature = null;
		}

		public InputAssistantScope AssistantScope
		{
			get
			{
				return _siacBase.AssistantScope;
			}
			set
			{
				_siacBase.AssistantScope = value;
			}
		}

		public string Name
		{
			get
			{
				return m_stName;
			}
			set
			{
				m_stName = value;
			}
		}

		public bool EnableStructuredView
		{
			get
			{
				return true;
			}
		}

		public bool Sorted 
		{
			get 
			{
				return true;
			}
		}

		public bool GetFlag(CategoryFlags cfFlag)
		{
			return (_cfFlags & cfFlag) == cfFlag;
		}

		/// <summary>
		/// SignaturesSelectable is mirrored into the base selector flags, which clears the caches.
		/// Other category flags change without clearing them.
		/// </summary>
		public void SetFlag(CategoryFlags cfFlag, bool bSetTrue)
		{
			if (cfFlag == CategoryFlags.SignaturesSelectable)
				_siacBase.SetFlag(SelectorFlags.SignaturesSelectable, bSetTrue);
			if (bSetTrue)
				_cfFlags |= cfFlag;
			else
				_cfFlags &= ~cfFlag;
		}

		/// <summary>
		/// Caches are cleared only on a real change, so setting the same filter again keeps cached
		/// items.
		/// </summary>
		public void SetFilter(Filter filter)
		{
			if (_filter != filter)
			{
				_filter = filter;
				_siacBase.ClearItems();
			}
		}

		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			return _siacBase.IsEmpty(nProjectHandle, objectGuid);
		}

		public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			return _siacBase.GetItems(bStructuredView, nProjectHandle, objectGuid);
		}

		/// <summary>
		/// Passed straight to the base selector; this class does not read it.
		/// </summary>
		public TypeClass[] typeClasses 
		{
			set 
			{
				_siacBase.typeClasses = value;
			}
		}

		public AcceptSignatureEventHandler CallbackSignature 
		{
			set 
			{
				_callbackSignature = value;
			}
		}

		public AcceptVariableEventHandler CallbackVariable 
		{
			set 
			{
				_callbackVariable = value;
			}
		}

		/// <summary>
		/// The filter is checked first. Functions, function blocks and structures are listed only
		/// when they are the current object or its parent. Actions and methods must not be brothers
		/// of the current signature and must be top level relative to it. Programs and variable
		/// blocks always pass.
		/// </summary>
		private bool CollectorCallbackSignature(IPreCompileContext pcc, ISignature signature, ISignature signParent, ISignature dummy)
		{
			if (!CheckFilter(pcc, signature))
				return false;
			switch (signature.POUType) 
			{
				case Operator.Function:
				case Operator.FunctionBlock:
				case Operator.Structure:
					if (_siacBase.SignCurrent != null
						&& (signature.ObjectGuid == _siacBase.SignCurrent.ObjectGuid
						|| _siacBase.SignCurrent.ParentObjectGuid == signature.ObjectGuid))
						return _callbackSignature == null || _callbackSignature(pcc, signature, signParent, _siacBase.SignCurrent);
					else
						return false;
				case Operator.Action:
				case Operator.Method:
					if (Common.IsBrother(_siacBase.SignCurrent, signature))
						return false;
					if (_siacBase.SignCurrent != null
						&& AssistantScope.IsTopLevel(pcc, signature, _siacBase.SignCurrent, false))
						return _callbackSignature == null || _callbackSignature(pcc, signature, signParent, _siacBase.SignCurrent);
					else
						return false;
				case Operator.Program:
				case Operator.VariableBlock:
					return _callbackSignature == null || _callbackSignature(pcc, signature, signParent, _siacBase.SignCurrent);
				default:
					return false;
			}
		}

		/// <summary>
		/// The flag checks run in order. With IncludeRetain set but IncludeBroken cleared, a retain
		/// variable is still rejected by the second check. Constants are rejected only by that
		/// second check.
		/// </summary>
		private bool CollectorCallbackVariable(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature dummy)
		{
			if (!CheckFilter(variable))
				return false;
			if (!GetFlag(CategoryFlags.IncludeRetain) && variable.GetFlag(VariableFlags.Retain))
				return false;
			if (!GetFlag(CategoryFlags.IncludeBroken)) 
			{
				if (variable.GetFlag(VariableFlags.Constant) || variable.GetFlag(VariableFlags.Retain))
					return false;
			}
			// Variables of variable blocks or of top-level signatures are decided by the extra
			// callback alone, or accepted without one.
			if (signature.POUType == Operator.VariableBlock 
				|| AssistantScope.IsTopLevel(pcc, signature, _siacBase.SignCurrent, false))
				return _callbackVariable == null || _callbackVariable(pcc, signature, variable, signTopLevel, _siacBase.SignCurrent);
			// For other signatures, an extra callback's answer replaces the access check;
			// Common.CheckAccess decides only when no callback is set.
			if (_callbackVariable != null)
				return _callbackVariable(pcc, signature, variable, signTopLevel, _siacBase.SignCurrent);

			if (!Common.CheckAccess(signature, variable))
				return false;

			return true;
		}

		/// <summary>
		/// The name-based filters compare the whole name exactly and case-sensitively, so a block
		/// with any other spelling is rejected.
		/// </summary>
		private bool CheckFilter(IPreCompileContext pcc, ISignature signature)
		{
			switch (_filter) 
			{
				case Filter.Standard:
					return true;
				case Filter.ExternalInterface:
				case Filter.VariableOutput:
				case Filter.VariableInOut:
					if (AssistantScope.IsTopLevel(pcc, signature, _siacBase.SignCurrent, true))
						return true;
					else
						return false;
				case Filter.FileDevice:
					if (signature.POUType == Operator.VariableBlock)
						return true;
					else
						return false;
				case Filter.BasicMapping:
				{
					if (signature.Name == "IOCONFIG_GLOBALS_MAPPING")
						return true;
					else
						return false;
				}
				case Filter.IoConfig_Globals:
				{
					if (signature.Name == "IOCONFIG_GLOBALS")
						return true;
					else
						return false;
				}
				case Filter.StorageSpecification:
				case Filter.IoMapping:
					return true;
				default:
					return true;
			}
		}

		/// <summary>
		/// Variables are narrowed by their flags. StorageSpecification keeps constant or retain
		/// variables, and IoMapping keeps only variables with an address.
		/// </summary>
		private bool CheckFilter(IVariable variable)
		{
			switch (_filter) 
			{
				case Filter.Standard:
					return true;
				case Filter.FileDevice:
					if (variable.GetFlag(VariableFlags.File))
						return true;
					else
						return false;
				case Filter.ExternalInterface:
					if (variable.GetFlag(VariableFlags.Input))
						return true;
					else
						return false;
				case Filter.VariableOutput:
					if (variable.GetFlag(VariableFlags.Output))
						return true;
					else
						return false;
				case Filter.VariableInOut:
					if (variable.GetFlag(VariableFlags.InOut))
						return true;
					else
						return false;
				case Filter.BasicMapping:
				case Filter.IoConfig_Globals:
					return true;
				case Filter.StorageSpecification:
					if (variable.GetFlag(VariableFlags.Constant) || variable.GetFlag(VariableFlags.Retain))
						return true;
					else
						return false;
				case Filter.IoMapping:
					if (variable.Address != null)
						return true;
					else
						return false;
				default:
					return true;
			}
		}

        /// <summary>
        /// The provider's items are prepended the next time a view is collected, not to arrays
        /// already cached.
        /// </summary>
        public void SetProvider(IAdditionalInputAssistantItemsProvider provider)
        {
            _siacBase.SetProvider(provider);
        }

		private InputAssistantCategoryBase _siacBase;
		private AcceptSignatureEventHandler _callbackSignature = null;
		private AcceptVariableEventHandler _callbackVariable = null;
		private Filter _filter;
    }
	#endregion VariablesInputAssistantCategory

}
