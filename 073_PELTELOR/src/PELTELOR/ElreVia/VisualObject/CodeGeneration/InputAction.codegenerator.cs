/*
 * Carries the per-element data that input-action code generation needs, and caches a description
 * of each installed complex input by function block type name. InputActionCodeGenerationData
 * replaces null variable arrays with empty ones and reports the major language model version it
 * was given, with a fixed minor version. ComplexInputsCache looks a type name up
 * case-insensitively and queries the visual element repository only on a miss, then stores
 * whatever it found. ComplexInputFbWrapper indexes the methods an input implements and links each
 * event-driven method to the method it calls.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using static PELTELOR.ElreVia.VisualObject.CodeGeneration.FunctionBlockTemplates;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	public class InputActionCodeGenerationData : InputActionCodeGenerationDataBase,
		IInputCodeGenerationData6 //introduced DeclaredFbVariables
	{
		public InputActionCodeGenerationData(int nProjectHandle, Guid gdOwningObject, long lBasePos, IVisualElem elem, IVariableToDeclare[] vars, IVariableToDeclare[] varsFb, int iLmVersion)
			: base(lBasePos, elem)
		{
			// Replacing null with empty arrays means DeclaredVariables and DeclaredFbVariables
			// never return null.
			if (vars == null)
			{
				vars = new IVariableToDeclare[0];
			}
			if (varsFb == null)
			{
				varsFb = new IVariableToDeclare[0];
			}

			_gdOwningObject = gdOwningObject;
			_nProjectHandle = nProjectHandle;

			_variables = vars;
			_variablesFb = varsFb;
			_iLmVersion = iLmVersion;
		}

		public IVariableToDeclare[] DeclaredVariables
		{
			get { return _variables; }
		}

		public virtual IInputSpecialVariables SpecialVariables
		{
			get { return InputHandlingTemplate.SpecialVars; }
		}

		public bool GenerateSingletonCode => false;

		public int MajorLanguageModelVersion => _iLmVersion;

		/// <summary>
		/// Only the major version varies, taken from the constructor; the minor version is fixed at
		/// 0.
		/// </summary>
		public int MinorLanguageModelVersion => 0;

		public int ProjectHandle => _nProjectHandle;

		public Guid OwningObject => _gdOwningObject;

		#region implemented in version 6

		public IVariableToDeclare[] DeclaredFbVariables => _variablesFb;

		#endregion

		#region members

		private IVariableToDeclare[] _variables;

		private IVariableToDeclare[] _variablesFb;
		private readonly int _iLmVersion;
		private readonly int _nProjectHandle;
		private readonly Guid _gdOwningObject;

		#endregion members
	}

	internal class ComplexInputsCache
	{
		public ComplexInputFbWrapper GetByFbName(string stFb)
		{
			ComplexInputFbWrapper res;
			// On a miss TryGetValue leaves res null, so an uninstalled or non-matching input is
			// cached as null. Later calls for that name, in any letter case, return null without
			// asking the repository again.
			if (_typeName2ComplexInput.TryGetValue(stFb, out res))
			{
				return res;
			}

			var inputInfo = Common.VisualElementRepository.FindInstalledInput(stFb) as IVisualElementInputInformation2;
			if (inputInfo != null)
			{
				res = CreateWrapper(inputInfo);
			}
			//else: no such complex input installed, so there are no specific methods to support
			_typeName2ComplexInput.Add(stFb, res);
			return res;
		}

		/// <summary>
		/// Virtual so a subclass can supply its own wrapper type.
		/// </summary>
		protected virtual ComplexInputFbWrapper CreateWrapper(IVisualElementInputInformation2 inputInfo)
		{
			return new ComplexInputFbWrapper(inputInfo);
		}

		#region members

		private Dictionary<string, ComplexInputFbWrapper> _typeName2ComplexInput = new Dictionary<string, ComplexInputFbWrapper>(StringComparer.OrdinalIgnoreCase);

		#endregion members
	}

	internal class ComplexInputFbWrapper
	{
		public ComplexInputFbWrapper(IVisualElementInputInformation2 cmplxInput)
		{
			if (cmplxInput == null)
			{
				throw new ArgumentNullException("cmplxInput");
			}

			Init(cmplxInput);
			// Only the type name Visu_ToggleInput, compared ignoring case, reports an
			// owning-element parameter on initialize.
			_bCompatibilityHasOwningElementParameter = string.Compare(cmplxInput.TypeName, "Visu_ToggleInput", StringComparison.OrdinalIgnoreCase) == 0;
		}

		private void Init(IVisualElementInputInformation2 cmplxInput)
		{
			string st;
			// Event methods are keyed by the name GetMethodByEvent derives from their event, and
			// other methods by their own name. A null key skips the method. A key repeated in any
			// letter case makes Add throw. For example, an event method mapped to X gives
			// _dictAllMethods[X] and _dictEventMethod2Sink[X] = its MethodName.
			foreach (IVisualElementInputMethod mth in cmplxInput.ImplementedMethods)
			{
				st = mth.MethodName;
				if (mth.EventMethod)
				{
					st = GetMethodByEvent(mth.ToCallInEvent);
				}
				if (st != null)
				{
					_dictAllMethods.Add(st, mth);
					if (mth.EventMethod)
					{
						//store mapping between event method and normal method
						_dictEventMethod2Sink.Add(st, mth.MethodName);
						_dictEventMethod2MethodInfo.Add(st, mth);
					}
				}
			}
		}

		public string[] NeededEventMethods
		{
			get
			{
				// Returns a copy, so callers cannot alter the mapping; the order follows the
				// dictionary's key enumeration.
				var res = new string[_dictEventMethod2Sink.Count];
				_dictEventMethod2Sink.Keys.CopyTo(res, 0);
				return res;
			}
		}

		public IVisualElementInputMethod GetMethodInfoToCallInEventMethod(string stEventMethod)
		{
			// The indexer throws KeyNotFoundException for names that NeededEventMethods does not
			// list.
			return _dictEventMethod2MethodInfo[stEventMethod];
		}

		public string GetMethodToCallInEventMethod(string stInputBaseMethod)
		{
			return _dictEventMethod2Sink[stInputBaseMethod];
		}

		public bool HasMethod(string stMth)
		{
			return _dictAllMethods.ContainsKey(stMth);
		}

		public bool HasOwningElementInitializeParameter()
		{
			return _bCompatibilityHasOwningElementParameter;
		}

		/// <summary>
		/// Virtual so a subclass can change how event names map to method names.
		/// </summary>
		protected virtual string GetMethodByEvent(string eventName)
		{
			return InputHandlingTemplate.MethodByEvent(eventName);
		}

		#region members

		private bool _bCompatibilityHasOwningElementParameter;
		private readonly Dictionary<string, IVisualElementInputMethod> _dictAllMethods = new Dictionary<string, IVisualElementInputMethod>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> _dictEventMethod2Sink = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, IVisualElementInputMethod> _dictEventMethod2MethodInfo = new Dictionary<string, IVisualElementInputMethod>(StringComparer.OrdinalIgnoreCase);

		#endregion members
	}
}
