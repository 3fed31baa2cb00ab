using System;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisualElem
{
	#region	class	InputVariable
	/// <summary>
	/// This class represents an input variable
	/// </summary>
	internal sealed class InputVariable : IInputVariable2
	{
		/// <summary>
		/// The name is passed through the preprocessor before it is stored, so Name returns the
		/// preprocessed expression rather than the string given here. A null preprocessor keeps the
		/// name unchanged.
		/// </summary>
		internal InputVariable(string stName, IInputVariableType type, IVariablePreprocessor variablePreprocessor)
		{
			// preprocess variable
			if (variablePreprocessor != null)
				stName = variablePreprocessor.PreprocessVariableExpression(stName);

			_stName = stName;
			_type	= type;
		} 

		/// <summary>
		/// Chains to the three-argument constructor, so preprocessing runs first. Tag and flags are
		/// set only here; otherwise Tag is null and Flags keeps the enum default.
		/// </summary>
		internal InputVariable(string stName, IInputVariableType type, IVariablePreprocessor variablePreprocessor, object tag, InputVariableFlags flags)
			: this(stName, type, variablePreprocessor)
		{
			_tag   = tag;
			_flags = flags;
		} 

		#region IInputVariable Members

		public string Name
		{
			get
			{
				return _stName;
			}
		}
		public IInputVariableType RequiredType
		{
			get
			{
				return _type;
			}
		}
		/// <summary>
		/// Gets or sets the online variable reference
		/// </summary>
		public IOnlineVarRef OnlineVarRef
		{
			get
			{
				return _onlVarRef;
			}
			set
			{
				_onlVarRef = value;
			}
		}
		/// <summary>
		/// Gets or sets the online expression
		/// </summary>
		public IOnlineExpression OnlineExpression
		{
			get
			{
				return _onlExpression;
			}
			set
			{
				_onlExpression = value;
			}
		}
		/// <summary>
		/// Gets or sets user-defined object that can be used to assign the variable to a VisuElement
		/// </summary>
		public object Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}
		/// <summary>
		/// Gets flags of the variable
		/// </summary>
		public InputVariableFlags Flags
		{
			get
			{
				return _flags;
			}
		}
		#endregion


		private string					_stName;
		private IInputVariableType		_type;
		/// <summary>
		/// Neither constructor sets the online reference or the expression. Both stay null until
		/// their setters are called.
		/// </summary>
		private IOnlineVarRef			_onlVarRef;
		private IOnlineExpression		_onlExpression;
		private object					_tag;
		private InputVariableFlags		_flags;
	}
	#endregion
}
