/*
 * Satisfies IOnlineVarRef for a literal value: the value never changes, the state is always OK,
 * the reference is never forced and has no raw data, while monitoring, prepared values and Release
 * do nothing.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using System;
using System.Runtime.CompilerServices;

namespace PELTELOR.ElreVia.VisuGenerated.Online
{
	internal sealed class ConstantOnlineVarRef : IOnlineVarRef
	{
		private object _constantValue;
		private IExpression _expr;

		/// <summary>
		/// Declared for the interface; nothing in this class raises it.
		/// </summary>
		public event OnlineVarRefEventHandler Changed;

		internal ConstantOnlineVarRef(object constantValue, TypeClass tc)
		{
			if (null == constantValue)
			{
				// A null constant gets an untyped expression; otherwise the text is the value's
				// ToString, such as 5, with the scalar type for its type class.
				this._expr = new DummyExpression(null, "NullConstant");
			}
			else
			{
				this._expr = new DummyExpression(TypeUtilities.GetScalarTypeByTypeClass(tc), constantValue.ToString());
			}
			this._constantValue = constantValue;
		}

		public IExpression Expression
		{
			get { return _expr; }
		}

		public DateTime Timestamp
		{
			get { return default(DateTime); }
		}

		public VarRefState State
		{
			get { return VarRefState.VARSTATE_OK; }
		}

		public bool Forced
		{
			get { return false; }
		}

		public object Value
		{
			get { return _constantValue; }
		}

		public byte[] RawValue
		{
			get { return null; }
		}

		public object PreparedValue
		{
			get
			{
				return null;
			}
			set
			{

			}
		}

		public byte[] PreparedRawValue
		{
			get { return null; }
		}


		public void SuspendMonitoring()
		{

		}

		public void ResumeMonitoring()
		{
		}

		public string GetStateMessage()
		{
			return null;
		}

		public void Release()
		{

		}

	}
}
