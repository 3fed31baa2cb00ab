using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
	#pragma warning disable 612, 618 // obsolete calls

	/// <summary>
	/// Deprecated adapter class for old INWLLanguageModelBuilder from NWLObject.
	/// </summary>
	/// <remarks>
	/// A line position at which the builder will create the statement is part of
	/// this builder's state. In between, one can change the current line
	/// by means of the <see cref="CurrentItem"/> property.
	/// </remarks>
	class NWLLanguageModelBuilder : INWLLanguageModelBuilder2, INWLLanguageModelBuilder
	{
		/// <summary>
		/// Initializes a new instance of <see cref="NWLLanguageModelBuilder"/> class
		/// using the given <see cref="ILanguageModelBuilder3"/> for creating statements.
		/// </summary>
		/// <param name="builder">Non-null <see cref="ILanguageModelBuilder3"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="builder"/> is null.</exception>
		internal NWLLanguageModelBuilder(ILanguageModelBuilder3 builder)
		{
			// Every member delegates to this builder, so it must never be null.
			if (builder == null)
			{
				throw new ArgumentNullException("builder");
			}
			this._builder = builder;
		}

		#region Private fields

		/// <summary>
		/// Denotes the underlying reference to the <see cref="ILanguageModelBuilder3"/>.
		/// </summary>
		private ILanguageModelBuilder3 _builder;

		/// <summary>
		/// Gets the underlying reference to the current NWL item.
		/// </summary>
		private INWLItem _currentItem;

		/// <summary>
		/// Gets the underlying reference to the current position information.
		/// </summary>
		private IExprementPosition _currentPosition;

		#endregion

		#region Private properties

		/// <summary>
		/// Gets the most recent position information.
		/// </summary>
		private IExprementPosition CurrentPosition
		{
			get
			{
				return _currentPosition;
			}
		}

		#endregion

		#region INWLLanguageModelBuilder2 Members

		/// <summary>
		/// Setting the item also fixes the position that all later statements and expressions
		/// carry. Setting null clears it, and nodes are then created without position information.
		/// </summary>
		public INWLItem CurrentItem
		{
			get
			{
				return _currentItem;
			}
			set
			{
				// The position is rebuilt only when a different item object is set. Reassigning
				// the same item does not restore a position that CreateExprementPosition changed
				// in between.
				if (!object.ReferenceEquals(value, this._currentItem))
				{
					this._currentItem = value;
					this._currentPosition = (this._currentItem != null) ? this._builder.CreateExprementPosition(this._currentItem.Id) : null; 
				} 
			}
		}

		public ISequenceStatement ParseInterfaceSnippet(string snippet)
		{
			return _builder.ParseInterfaceSnippet(snippet, true);
		}

		public ISequenceStatement2 ParseSTSnippet(string snippet)
		{
			return _builder.ParseSTSnippet(snippet, true);
		}
		
		public IOperatorExpression CreateOperatorExpression(Operator op, List<IExpression> expOperands)
		{
			return this._builder.CreateOperatorExpression(this._currentPosition, op, expOperands);
		}

		public IConversionExpression CreateConversionExpression(string stFrom, string stTo, IExpression exp)
		{
			// Yields null when either type name fails to parse, so callers must check the result.
			ICompiledType from = this._builder.ParseType(stFrom);
			ICompiledType to = this._builder.ParseType(stTo);
			if (from != null && to != null)
			{
				return this._builder.CreateConversionExpression(this._currentPosition, from.Class, to.Class, exp);
			}
			return null;
		}

		/// <summary>
		/// Returns null both for null text and for text that fails to parse, so callers cannot tell
		/// the two cases apart.
		/// </summary>
		public IExpression CreateExpression(string text)
		{
			if (text == null)
			{
				return null;
			}
			IExpression parsed = _builder.ParseExpression(this._currentPosition, text, true);
			if (parsed is IErrorExpression)
			{
				return null;
			}
			return parsed;
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateExpression"/> 
		/// </summary>
		/// <param name="stText"></param>
		/// <param name="stAlternativeText"></param>
		/// <returns></returns>
		/// <remarks>
		/// The position information is manually prepended to <paramref name="stText"/> and
		/// <paramref name="stAlternativeText"/>.
		/// </remarks>
		public IExpression CreateExpression(string stText, string stAlternativeText)
		{
			if (stText == null)
			{
				return null;
			}
			IExpression parsed;
			string stPositionInfo = string.Empty;
			// The position goes into the text as "{p N}". For example, a combined position of 42
			// turns "a AND b" into "{p 42}a AND b".
			if (this._currentPosition != null)
			{
				long lPosition = Utilities.PositionHelper.CombinePosition(
					this._currentPosition.Position,
					this._currentPosition.PositionOffset);
				stPositionInfo = string.Format("{{p {0}}}", lPosition);
			}
			parsed = _builder.ParseExpression(this._currentPosition, stPositionInfo + stText, true);
			// Falls back to the alternative text only if the first parse failed and an alternative
			// exists. Unlike the one-argument overload, an error expression can be returned here
			// instead of null.
			if (parsed is IErrorExpression && !string.IsNullOrEmpty(stAlternativeText))
			{
				parsed = _builder.ParseExpression(this._currentPosition, stPositionInfo + stAlternativeText, true);
			}
			return parsed;
		}

		public IExpression CreateVariableExpression(string text)
		{
			if (text == null)
			{
				return null;
			}
			return this._builder.CreateVariableExpression(this.CurrentPosition, text);
		}

		public IExpression CreateCompoAccessExpression(string name, string member)
		{
			if (name == null || member == null)
			{
				return null;
			}
			// The name is parsed without position information. Only the member and the access
			// expression carry the current position.
			IExpression parsedName = this._builder.ParseExpression(name, true);
			IVariableExpression2 vmember = this._builder.CreateVariableExpression(this.CurrentPosition, member);
			return this._builder.CreateCompoAccessExpression(this.CurrentPosition, parsedName, vmember);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateNegatedExpression"/>
		/// </summary>
		/// <param name="expression"></param>
		/// <returns></returns>
		public IOperatorExpression CreateNegatedExpression(IExpression expression)
		{
			if (expression == null)
			{
				return null;
			}
			return this._builder.CreateOperatorExpression(this.CurrentPosition, Operator.Not, expression);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateAssignmentExpression"/>
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <param name="outputAssignment"></param>
		/// <returns></returns>
		public IAssignmentExpression CreateAssignmentExpression(IExpression lhs, IExpression rhs, bool outputAssignment)
		{
			Operator op = (outputAssignment == true) ? Operator.OutputAssignment : Operator.Assignment;
			return this._builder.CreateAssignmentExpression(this.CurrentPosition, lhs, rhs, op);
		}

		public IStatement CreateErrorStatement(string pattern, params object[] args)
		{
			string stText = string.Format(pattern, args);
			stText = stText.Replace("'", "$'");
			string stATOpt = string.Format(@"error '{0}'", stText);
			return _builder.CreatePragmaStatement2(this.CurrentPosition, stATOpt);
		}

		public IStatement CreateWarningStatement(string pattern, params object[] args)
		{
			string stText = string.Format(pattern, args);
			stText = stText.Replace("'", "$'");
			string stATOpt = string.Format(@"warning '{0}'", stText);
			return _builder.CreatePragmaStatement2(this.CurrentPosition, stATOpt);
		}

		public IPragmaStatement CreatePragmaAttributeStatement(string attributeName, string attributeValue)
		{
			return this._builder.CreatePragmaAttributeStatement(this.CurrentPosition, attributeName, attributeValue);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateAssignmentStatement"/>
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <param name="flags"></param>
		/// <param name="noBp"></param>
		/// <returns></returns>
		/// <remarks>
		/// <paramref name="flags"/> introduces the possibilitiy of set/reset assignments via
		/// parameters <see cref="IFlags2.Set2"/> and <see cref="IFlags2.Reset"/>, respectively.
		/// In case where <paramref name="noBp"/> is true, an additional <c>nobp</c> pragma
		/// is created and will be part of the resulting statement. In the current language
		/// model it is required to introduce a corresponding closing pragma <c>bp</c>
		/// to properly close the breakpoint region..
		/// </remarks>
		public IStatement CreateAssignmentStatement(IExpression lhs, IExpression rhs, IFlags2 flags, bool noBp)
		{
			// Reset takes precedence over Set2 when both are set. flags must not be null.
			Operator op;
			if (flags.Reset)
			{
				op = Operator.Reset;
			}
			else if (flags.Set2)
			{
				op = Operator.Set;
			}
			else
			{
				op = Operator.Assignment;
			}
			IExpression expAssignment = this._builder.CreateAssignmentExpression(this.CurrentPosition, lhs, rhs, op);
			IStatement statementAssignment = this._builder.CreateExpressionStatement(expAssignment);
			if (noBp)
			{
				IStatement pragmaBpStart = _builder.CreatePragmaStatement2(this.CurrentPosition, "nobp");
				IStatement pragmaBpEnd = _builder.CreatePragmaStatement2(CurrentPosition, "bp");
				ISequenceStatement sequenceStatemnt = this._builder.CreateSequenceStatement(this.CurrentPosition);
				sequenceStatemnt.AddStatement(pragmaBpStart);
				sequenceStatemnt.AddStatement(statementAssignment);
				sequenceStatemnt.AddStatement(pragmaBpEnd);
				return sequenceStatemnt; 
			}
			return statementAssignment;
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateLabelStatement"/>
		/// </summary>
		/// <param name="label"></param>
		/// <returns></returns>
		public ILabelStatement CreateLabelStatement(string label)
		{
			return this._builder.CreateLabelStatement(this.CurrentPosition, label);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateIfStatement"/>
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="thenBlock"></param>
		/// <returns></returns>
		public IIfStatement CreateIfStatement(IExpression condition, IStatement thenBlock)
		{
			ISequenceStatement2 seqThen = this._builder.CreateSequenceStatement(this.CurrentPosition);
			seqThen.AddStatement(thenBlock);
			return this._builder.CreateIfStatement(this.CurrentPosition, condition, seqThen);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateIfStatement"/>
		/// </summary>
		/// <param name="expCondition"></param>
		/// <param name="thenBlock"></param>
		/// <param name="elseBlock"></param>
		/// <returns></returns>
		public IIfStatement CreateIfStatement(IExpression expCondition, IStatement thenBlock, IStatement elseBlock)
		{
			ISequenceStatement2 seqThen = this._builder.CreateSequenceStatement(this.CurrentPosition);
			seqThen.AddStatement(thenBlock);
			ISequenceStatement2 seqElse = this._builder.CreateSequenceStatement(this.CurrentPosition);
			seqElse.AddStatement(elseBlock);
			return this._builder.CreateIfStatement(this.CurrentPosition, expCondition, seqThen, seqElse);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateIfStatement"/>
		/// </summary>
		/// <param name="expCondition"></param>
		/// <param name="seqThen"></param>
		/// <returns></returns>
		public IIfStatement CreateIfStatement(IExpression expCondition, ISequenceStatement2 seqThen)
		{
			return this._builder.CreateIfStatement(this.CurrentPosition, expCondition, seqThen);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateIfStatement"/>
		/// </summary>
		/// <param name="expCondition"></param>
		/// <param name="seqThen"></param>
		/// <param name="seqElse"></param>
		/// <returns></returns>
		public IIfStatement CreateIfStatement(IExpression expCondition, ISequenceStatement2 seqThen, ISequenceStatement2 seqElse)
		{
			return this._builder.CreateIfStatement(this.CurrentPosition, expCondition, seqThen, seqElse);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateIfStatement"/>
		/// </summary>
		/// <param name="exprConditions"></param>
		/// <param name="seqThens"></param>
		/// <param name="seqElse"></param>
		/// <returns></returns>
		public IIfStatement CreateIfStatement(
			IList<IExpression> exprConditions, IList<ISequenceStatement2> seqThens, ISequenceStatement2 seqElse)
		{
			// The chain is built from the last condition backwards, so each IF holds the rest of
			// the chain in its ELSE. With conditions c0, c1, thens t0, t1 and else e, this gives
			// IF c0 THEN t0 ELSE (IF c1 THEN t1 ELSE e).
			if (exprConditions.Count != seqThens.Count)
			{
				throw new Exception("Unbalanced count of conditions and THEN-blocks");
			}
			IStatement aggregatedElse = seqElse;
			for (int i = exprConditions.Count - 1; i >= 0; --i)
			{
				IExpression iExpCondThis = exprConditions[i];
				ISequenceStatement2 iStatThenThis = seqThens[i];
				// Checks run from the last pair to the first, so a null pair at the front is found
				// only after the IFs for the later pairs have been built.
				if (iExpCondThis == null)
				{
					throw new ArgumentNullException("exprCondition");
				}
				if (iStatThenThis == null)
				{
					throw new ArgumentNullException("seqThens");
				}
				ISequenceStatement2 seqElseThis = this._builder.CreateSequenceStatement(this.CurrentPosition);
				seqElseThis.AddStatement(aggregatedElse);
				aggregatedElse = this._builder.CreateIfStatement(
					this.CurrentPosition, iExpCondThis, iStatThenThis, seqElseThis);
			}
			// With empty lists no IF is built. The result is then seqElse cast to IIfStatement,
			// which is null unless that object also implements it.
			return aggregatedElse as IIfStatement;
		}

		public IVariableDeclarationListStatement CreateImplicitVariableDeclarations(IEnumerable<IImplicitVariable> variables, string action)
		{
			ISequenceStatement statementSeq = this._builder.CreateSequenceStatement(this.CurrentPosition);
			if (!string.IsNullOrEmpty(action))
			{
				IPragmaStatement statementPragmaAction = this._builder.CreatePragmaAttributeStatement(this.CurrentPosition, "action", action);
				statementSeq.AddStatement(statementPragmaAction);
			}
			foreach (IImplicitVariable iImplVariable in variables)
			{
				// Add pragmas to declarations
				if (iImplVariable.Attributes != null)
				{
					foreach (IAttribute atrribute in iImplVariable.Attributes)
					{
						IPragmaStatement statementPragma = this._builder.CreatePragmaAttributeStatement(this.CurrentPosition, atrribute.Name, atrribute.Value);
						statementSeq.AddStatement(statementPragma);
					}
				}

				ICompiledType iCompTypeVar;
				// A variable without a type is declared as "__LAZY", the same default ImplVarList
				// uses.
				if (iImplVariable.Type != null)
				{
					iCompTypeVar = this._builder.ParseType(iImplVariable.Type, false);
				}
				else
				{
					iCompTypeVar = this._builder.ParseType("__LAZY", false);
				}
				IStatement statementVarDecl = this._builder.CreateVariableDeclarationStatement(
					this.CurrentPosition, iImplVariable.Name, 
					iCompTypeVar, null, null);
				statementSeq.AddStatement(statementVarDecl);
			}
			return this._builder.CreateVariableDeclarationListStatement(
				this.CurrentPosition, VarFlag.Temp, statementSeq);
		}
		
		/// <summary>
		/// Creates a sequence statement.
		/// </summary>
		/// <returns></returns>
		public ISequenceStatement CreateSequenceStatement()
		{
			return this._builder.CreateSequenceStatement(this.CurrentPosition);
		}

		public ICallExpression2 CreateCallExpression(IExpression target, bool negate, string callee, List<IAssignmentExpression> inputAssignments, List<IAssignmentExpression> outputAssignments)
		{
			if (inputAssignments == null)
			{
				inputAssignments = new List<IAssignmentExpression>();
			}
			// The outputs are copied into a new list, so the caller's list is not passed to the
			// call expression.
			List<IAssignmentExpression> outputAssignmentsFinal = new List<IAssignmentExpression>();
			if (outputAssignments != null)
			{
				foreach (IAssignmentExpression assignment in outputAssignments)
				{
					outputAssignmentsFinal.Add(assignment);
				}
			}
			// The position information is prepended to the callee text for the parser.
			string stText = (this.CurrentPosition != null ? "{p " + this.CurrentPosition.Position + "}" : string.Empty) + callee;
			IExpression parsed = this._builder.ParseExpression(stText, true);
			return this._builder.CreateCallExpression(
				this.CurrentPosition,
				parsed,
				null,
				target,
				inputAssignments,
				outputAssignmentsFinal);
		}

		public IStatement CreateCallStatement(ICallExpression callExpression)
		{
			
			// The call is wrapped in a sequence rather than returned as a bare expression
			// statement.
			ISequenceStatement wrapped = this._builder.CreateSequenceStatement(this.CurrentPosition);
			IStatement stCall = this._builder.CreateExpressionStatement(callExpression);
			wrapped.AddStatement(stCall);
			return wrapped;		
		}

		/// <summary>
		/// Creates and returns a type assertion statement.
		/// </summary>
		/// <param name="instance">The instance to be tested for type membership.</param>
		/// <param name="name">The name of the type to be tested.</param>
		/// <param name="qualifiedActionName">States whether <paramref name="name"/> is
		/// qualified with the name of an action, which is then cut off.</param>
		/// <returns>The new type assertion statement.</returns>
		public IStatement CreateTypeAssertionStatement(string instance, string name, bool qualifiedActionName)
		{
			string stTypeName;
			int nLastPointIndex;
			if (qualifiedActionName)
			{
				// Only the part after the last dot is removed, so "MyFb.Run" gives "MyFb", and a
				// name without a dot stays unchanged.
				nLastPointIndex = name.LastIndexOf('.');
				if (nLastPointIndex >= 0)
				{
					stTypeName = name.Substring(0, nLastPointIndex);
				}
				else
				{
					stTypeName = name;
				}
			}
			else
			{
				stTypeName = name;
			}
			string stMsg = string.Format(
				Engine.ResourceManager.GetString(typeof(Strings), "NWLErrNotAnInstanceOf"),
				instance,
				stTypeName);
			// Escaped quotes in the formatted message are turned back into plain quotes before the
			// message goes into the assertion.
			stMsg = stMsg.Replace(@"$'", "'");

			IExpression expInstance = _builder.ParseExpression(instance, true);
			ICompiledType ctype = _builder.ParseType(stTypeName, false);
			IVariableReference refI = this._builder.CreateVariableReference(this.CurrentPosition, expInstance);
			IHasTypeExpression hasType = this._builder.CreateHasTypeExpression(
				this.CurrentPosition, refI, ctype);
			return this._builder.CreatePragmaAssertion(this.CurrentPosition, hasType, stMsg);
		}

		public IStatement CreateNotIsEnumTypeAssertionStatement(string instance, string error)
		{
			// For instance "x" and error "bad" this yields assert(NOT isenumtype(x), 'bad').
			string stText = string.Format("assert(NOT isenumtype({0}), '{1}')", instance, (error ?? string.Empty).Replace("'", "$'"));
			return _builder.CreatePragmaStatement2(this.CurrentPosition, stText);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateReturnStatement"/>
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		public IReturnStatement CreateReturnStatement(IExpression condition)
		{
			return this._builder.CreateReturnStatement(this.CurrentPosition, condition);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateJumpStatement"/>
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="label"></param>
		/// <returns></returns>
		public IJumpStatement CreateJumpStatement(IExpression condition, string label)
		{
			return this._builder.CreateJumpStatement(this.CurrentPosition, condition, label);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateExpressionStatement"/>
		/// </summary>
		/// <param name="expInner"></param>
		/// <returns></returns>
		public IExpressionStatement CreateExpressionStatement(IExpression expInner)
		{
			return this._builder.CreateExpressionStatement(expInner);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateSuperExpression"/>
		/// </summary>
		/// <returns></returns>
		public IBaseExpression CreateSuperExpression()
		{
			return this._builder.CreateSuperExpression(this.CurrentPosition);
		}

		/// <summary>
		/// <see cref="INWLLanguageModelBuilder2.CreateThisExpression"/>
		/// </summary>
		/// <returns></returns>
		public IThisExpression CreateThisExpression()
		{
			return this._builder.CreateThisExpression(this.CurrentPosition);
		}

		/// <summary>
		/// Sets the current position to the given one, or clears it for -1.
		/// </summary>
		/// <param name="position"></param>
		public IExprementPosition CreateExprementPosition(long position)
		{
			// Changes only the position, not CurrentItem. The two can therefore disagree until a
			// different item is set.
			if(position == -1)
			{
				_currentPosition = null;
			}
			else
			{
				_currentPosition = _builder.CreateExprementPosition(position);
			}
			return _currentPosition;
		}

		#endregion	
	}

	#pragma warning restore 612, 618
}
