/*
 * Shared base for the trace configuration controllers. It builds input assistant categories for
 * variables and parameters, and fills the IntelliSense callback from the categories a subclass
 * supplies. It also checks whether a typed expression names a variable that can be traced. The
 * helper services are created lazily through the component manager and kept in static fields, so
 * every instance shares them. The project handle and application guid given to the constructor are
 * passed to each input assistant and IntelliSense lookup, and the application guid is also used to
 * resolve expressions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Common
{
	/// <summary>
	/// Controlling logic which shall be used by all Visual Tracing views (Trace and Properties in ICE).
	/// </summary>
	abstract class AbstractTraceConfigController
	{
		#region Static Accessors

		/// <summary>
		/// Type classes treated as primitive. Unlike the condition list below, this one includes
		/// Bit, reals, time types, Pointer, Reference, Subrange and Enum.
		/// </summary>
		protected static readonly TypeClass[] s_PrimitiveTypeClasses = new TypeClass[]
			{
				TypeClass.Bool, TypeClass.Bit,
				TypeClass.Byte, TypeClass.Word, TypeClass.DWord, TypeClass.LWord,
				TypeClass.SInt, TypeClass.Int, TypeClass.DInt, TypeClass.LInt,
				TypeClass.USInt, TypeClass.UInt, TypeClass.UDInt, TypeClass.ULInt,
				TypeClass.Real, TypeClass.LReal,
				TypeClass.Time,
				TypeClass.Date,
				TypeClass.DateAndTime,
				TypeClass.TimeOfDay,
				TypeClass.Pointer, TypeClass.Reference,
				TypeClass.Subrange, TypeClass.Enum,
				TypeClass.LTime,
			};

		/// <summary>
		/// Only Bool and the integer type classes are allowed as conditions.
		/// </summary>
		protected static readonly TypeClass[] s_AllowedConditionTypeClasses = new TypeClass[]
			{
				TypeClass.Bool,
				TypeClass.Byte, TypeClass.Word, TypeClass.DWord, TypeClass.LWord,
				TypeClass.SInt, TypeClass.Int, TypeClass.DInt, TypeClass.LInt,
				TypeClass.USInt, TypeClass.UInt, TypeClass.UDInt, TypeClass.ULInt
			};

		/// <summary>
		/// Component type guids that Utils.CreateInst or the component manager use to create the
		/// categories and services below.
		/// </summary>
		private static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_CATEGORY_VARIABLES = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");

		public static readonly Guid GUID_CATEGRORY_PARAMETER				= new Guid("{4E3D7936-AB2B-4cfc-ACFB-45F33F350485}");
		private static readonly Guid GUID_INTELLISENSEBUILDER				= new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");
		private static readonly Guid GUID_TRACE_TYPE_HELPER2				= new Guid("{300BD1EC-C424-4866-9450-25E331FF1ADE}");
		private static readonly Guid GUID_PARAM_HELPER						= new Guid("{352C5672-4B3F-4768-A3F9-C114027F5870}");

		#endregion

		protected int _iProjectHandle;
		protected Guid _gdApplication;
		protected Guid _gdVisualization;


		private static ITraceTypeHelper2 s_TraceTypeHelper2;
		private static IParamHelper s_ParamHelper;

		bool _bAllowPointers = false;		// false allows to select only normal variables or parameters

		/// <summary>
		/// Categories each subclass supplies; IntelliSenseItemsCallback hands them to the builder
		/// on every call.
		/// </summary>
		abstract protected IInputAssistantCategory[] IntellisenseCategories
		{
			get;
		}

		internal AbstractTraceConfigController(int iProjectHandle, Guid gdApplication, Guid gdVisualization)
		{
			_iProjectHandle = iProjectHandle;
			_gdApplication = gdApplication;
			_gdVisualization = gdVisualization;
		}

		#region Input Assistant

		/// <summary>
		/// Reports through bAllowPointers whether Pointer occurs in allowedTypeClasses.
		/// FindFirstEqIdx returns -1 when it is absent. The caller can pass the result on through
		/// AllowPointers.
		/// </summary>
		protected IVariablesInputAssistantCategory CreateVarInputCategory(string stCategoryName, TypeClass[] allowedTypeClasses, AcceptVariableEventHandler eventHandler, out bool bAllowPointers)
		{
			bAllowPointers = -1 != PELTELOR.ElreVia.Utilities.Fun.FindFirstEqIdx(TypeClass.Pointer, allowedTypeClasses);
			IVariablesInputAssistantCategory inputCategoryVariables = Utils.CreateInst<IVariablesInputAssistantCategory>(GUID_CATEGORY_VARIABLES);
			inputCategoryVariables.Name = stCategoryName;
			inputCategoryVariables.CallbackVariable = eventHandler;
			inputCategoryVariables.typeClasses = allowedTypeClasses;
			inputCategoryVariables.SetFlag(CategoryFlags.ParameterCategoryExcludeFromAll, false);

			return inputCategoryVariables;
		}

		protected IInputAssistantCategory CreateParamInputCategory()
		{
			IInputAssistantCategory inputCategoryParam = Utils.CreateInst<IInputAssistantCategory>(GUID_CATEGRORY_PARAMETER);
			inputCategoryParam.Name = Strings.TraceParameterCategory;

			return inputCategoryParam;
		}

		protected bool AllowPointers
		{
			set { _bAllowPointers = value; }
		}

		/// <summary>
		/// Filter callback for the variable category. When pointers are allowed it accepts any
		/// variable, otherwise only variables whose type is not a pointer. The signature and
		/// context arguments are ignored.
		/// </summary>
		protected bool OnInputAssistantVariable(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
		{
			return _bAllowPointers || !(variable.Type is IPointerType);
		}

		/// <summary>
		/// Asks a new IntelliSense builder for the items under stAccessPath and keeps those
		/// GetSelectable lets through. It returns three parallel arrays of equal length n, with
		/// index i describing the same item in each.
		/// </summary>
		protected void IntelliSenseItemsCallback(
			string stAccessPath,
			out System.Drawing.Icon[] icons, 
			out string[] texts, 
			out string[] descriptions,
			out bool bIncludeKeywordsIfAppropriate)
		{
			bIncludeKeywordsIfAppropriate = false;

			IIntelliSenseBuilder intelliSenseBuilder = Utils.CreateInst<IIntelliSenseBuilder>(GUID_INTELLISENSEBUILDER);
			intelliSenseBuilder.Categories = IntellisenseCategories;
			IInputAssistantItem[] items = intelliSenseBuilder.GetItems(stAccessPath, _iProjectHandle, _gdApplication);
			IList<IInputAssistantItem>	selectable = GetSelectable(items);
			int n = selectable.Count;

			icons		= new Icon[n];
			texts		= new string[n];
			descriptions= new string[n];

			for (int i = 0; i != n; i++)
			{
				IInputAssistantItem2 item = selectable[i] as IInputAssistantItem2;
				icons[i] = item.Icon;
				texts[i] = item.Name;

				// A null comment becomes an empty string, so descriptions never holds null.
				if(item.Comment == null)
					descriptions[i] = string.Empty;
				else
					descriptions[i] = item.Comment;
			}
		}

		/// <summary>
		/// Opens the input assistant over owner for the given categories and returns whatever
		/// string the service's Invoke hands back.
		/// </summary>
		protected string LauchInputAssistant(IWin32Window owner, IInputAssistantCategory[] inputAssistantCategories)
		{
			IInputAssistantService inputAssistantService = Utils.CreateInst<IInputAssistantService>(GUID_INPUTASSISTANTSERVICE);
			string stInput = inputAssistantService.Invoke(inputAssistantCategories, null, null, null, null, null, _iProjectHandle, _gdApplication, owner);

			return stInput;
		}

		/// <summary>
		/// Keeps an item if it is selectable itself or has at least one child. For example, a
		/// non-selectable item with 2 children stays, while one with none is dropped.
		/// </summary>
		private static IList<IInputAssistantItem> GetSelectable(IEnumerable<IInputAssistantItem> items)
		{
			List<IInputAssistantItem> result = new List<IInputAssistantItem>();
			foreach (IInputAssistantItem item in items)
			{
				if (item.Selectable || item.GetItems().Length > 0)
					result.Add(item);
			}

			return result;
		}
		#endregion Input Assistant

		#region Service properties

		/// <summary>
		/// Created on first use and cached for all instances. If the created component is not an
		/// ITraceTypeHelper2, the as-cast leaves null and creation is attempted again on the next
		/// access.
		/// </summary>
		protected static ITraceTypeHelper2 TraceTypeHelper2
		{
			get 
			{
				if(s_TraceTypeHelper2 == null)
					s_TraceTypeHelper2 = ComponentManager.Singleton.CreateInstance(GUID_TRACE_TYPE_HELPER2) as ITraceTypeHelper2;

				return s_TraceTypeHelper2;
			}
		}


		internal static IParamHelper ParamHelper
		{
			get 
			{
				if(s_ParamHelper == null)
					s_ParamHelper = ComponentManager.Singleton.CreateInstance(GUID_PARAM_HELPER) as IParamHelper;

				return s_ParamHelper;
			}
		}

		#endregion

		/// <summary>
		/// Checks in order: the expression must resolve to a variable that is neither a pointer nor
		/// a reference, and its identifier must not be flagged Unicode, which sets
		/// bUnicodeIdentifier. A property must also carry a monitoring attribute whose value is the
		/// variable or call value. On success t holds the type and stErrorMsg is empty. On failure
		/// t stays null.
		/// </summary>
		protected bool IsTraceVariable(string stVarName, out IType t, out string stErrorMsg, out bool bUnicodeIdentifier)
		{		
			t = null;
			bUnicodeIdentifier = false;

			// The helper is cast to ITraceTypeHelper to reach GetIECExprInfo, which resolves the
			// name against the application guid.
			IIECExprInfo info = ((ITraceTypeHelper)TraceTypeHelper2).GetIECExprInfo(stVarName, _gdApplication);
			if(info == null || info.Var == null || info.Type is IPointerType || info.Type is IReferenceType)
			{
				stErrorMsg = Strings.NotATraceVariable;
				return false;
			}

			if(info.Var.GetFlag(VarFlag.UnicodeIdentifier))
			{
				stErrorMsg = Strings.NotATraceVariableUnicode;
				bUnicodeIdentifier = true;
				return false;
			}

			string sAttMonit	 = CompileAttributes.ATTRIBUTE_MONITORING;
			string sAttValueVar  = CompileAttributes.ATTRIBUTEVALUE_VARIABLE;
			string sAttValueCall = CompileAttributes.ATTRIBUTEVALUE_CALL;
			// Only properties need the monitoring attribute; ordinary variables skip this check.
			if (info.IsProperty)
			{
				if (!info.Var.HasAttribute(sAttMonit) || 
					(info.Var.GetAttributeValue(sAttMonit) != sAttValueVar &&
					 info.Var.GetAttributeValue(sAttMonit) != sAttValueCall))
				{
					stErrorMsg = Strings.MonitoringAttributeMissing;
					return false;
				}
			}

			t = info.Type;
			stErrorMsg = string.Empty;

			return true;
		}

		/// <summary>
		/// Returns Parameter when ParamHelper recognizes the item as a parameter location,
		/// otherwise Variable.
		/// </summary>
		protected ESignal DetermineSignal(string stItem)
		{
			ESignal eSignal = ESignal.Variable;
			if(ParamHelper.IsParamLoc(stItem))
				eSignal = ESignal.Parameter;
			
			return eSignal;
		}
	}
}
