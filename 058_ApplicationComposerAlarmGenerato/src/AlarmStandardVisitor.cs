using System;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using ILib = PELTELOR.ElreVia.Core.LanguageModel;


namespace ApplicationComposerAlarmGenerator
{
	/// <summary>
	/// Alarm standard visitor (inherit from it and customize
	/// </summary>
	public abstract class AlarmStandardVisitor : IExprVisitor
	{
		/// <summary>
		/// True if no unsupported expressions where found
		/// </summary>
		public bool m_bOK;
		/// <summary>
		/// If there are unsupported expressions found, this string is not empty
		/// </summary>
		public string m_stError;

		/// <summary>
		/// Variable
		/// </summary>
		/// <param name="variable">variable expression</param>
		public abstract void visit(IVariableExpression variable);
		/// <summary>
		/// Index access
		/// </summary>
		/// <param name="indexaccess">index access</param>
		public abstract void visit(IIndexAccessExpression indexaccess);
		/// <summary>
		/// Compo access
		/// </summary>
		/// <param name="compo">the compo access</param>
		public abstract void visit(ICompoAccessExpression compo);

		/// <summary>
		/// True if no unsupported expressions where found
		/// </summary>
		public bool IsPreparationOK
		{
			// The base class never sets m_bOK to true, so a derived class must start it as true. A
			// bool field defaults to false, which would report failure before anything is visited.
			get { return m_bOK; }
		}
		/// <summary>
		/// If there are unsupported expressions found, this string is not empty
		/// </summary>
		public string ErrorText
		{
			// This stays null unless a derived class sets it. Each failure overwrites it, so it
			// holds only the last message.
			get { return m_stError; }
		}
		/// <summary>
		/// While statement, not supported here
		/// </summary>
		/// <param name="whilst">while statement</param>
		public void visit(ILib.IWhileStatement whilst)
		{
			// Rejecting visits do not descend into their children, so nothing inside a rejected
			// construct is checked or converted.
			SetError();
		}
		/// <summary>
		/// Repeat statement, not supported here
		/// </summary>
		/// <param name="repeat">repeat statement</param>
		public void visit(ILib.IRepeatStatement repeat)
		{
			SetError();
		}
		/// <summary>
		/// For loop statement, not supported here
		/// </summary>
		/// <param name="forloop">for loop statement</param>
		public void visit(ILib.IForStatement forloop)
		{
			SetError();
		}
		/// <summary>
		/// EXIT statement, not supported here
		/// </summary>
		/// <param name="exit">exit statement</param>
		public void visit(ILib.IExitStatement exit)
		{
			SetError();
		}
		/// <summary>
		/// CONTINUE statement, not supported here
		/// </summary>
		/// <param name="cont">continue statement</param>
		public void visit(ILib.IContinueStatement cont)
		{
			SetError();
		}
		/// <summary>
		/// Sequence statement, not supported here
		/// </summary>
		/// <param name="seq">sequence of statements</param>
		public void visit(ILib.ISequenceStatement seq)
		{
			SetError();
		}
		/// <summary>
		/// Assignment expression, not supported here
		/// </summary>
		/// <param name="assign">assignment</param>
		public void visit(ILib.IAssignmentExpression assign)
		{
			// Assignments are rejected wherever the traversal reaches them, including inside the
			// operands of an operator.
			SetError();
		}
		/// <summary>
		/// If, else if , else statement, not supported here
		/// </summary>
		/// <param name="ifst">if, else if else statement</param>
		public void visit(ILib.IIfStatement ifst)
		{
			SetError();
		}
		/// <summary>
		/// Return statment, not supported here
		/// </summary>
		/// <param name="returnst">return statement</param>
		public void visit(ILib.IReturnStatement returnst)
		{
			SetError();
		}
		/// <summary>
		/// GoTo statement, not supported here
		/// </summary>
		/// <param name="gotost">goto statement</param>
		public void visit(ILib.IJumpStatement gotost)
		{
			SetError();
		}
		/// <summary>
		/// Label statement, not supported here
		/// </summary>
		/// <param name="label">label</param>
		public void visit(ILib.ILabelStatement label)
		{
			SetError();
		}
		/// <summary>
		/// THIS expression, not supported here
		/// </summary>
		/// <param name="thisexp">THIS</param>
		public void visit(ILib.IThisExpression thisexp)
		{
			SetError();
		}
		/// <summary>
		/// BASE expression, not supported here
		/// </summary>
		/// <param name="baseexp">BASE</param>
		public void visit(ILib.IBaseExpression baseexp)
		{
			SetError();
		}
		/// <summary>
		/// Case range expression, not supported here
		/// </summary>
		/// <param name="caserange">case range</param>
		public void visit(ILib.ICaseRangeExpression caserange)
		{
			SetError();
		}
		/// <summary>
		/// Case label statement, not supported here
		/// </summary>
		/// <param name="caselabel">case label</param>
		public void visit(ILib.ICaseLabelStatement caselabel)
		{
			SetError();
		}
		/// <summary>
		/// CASE statement, not supported here
		/// </summary>
		/// <param name="casest">CASE statement</param>
		public void visit(ILib.ICaseStatement casest)
		{
			SetError();
		}
		/// <summary>
		/// Breakpoint statement, not supported here
		/// </summary>
		/// <param name="bpstate">BPstatement</param>
		public void visit(ILib.IBreakPointStatement bpstate)
		{
			SetError();
		}
		/// <summary>
		/// reference on a macro, not supported here
		/// </summary>
		/// <param name="defref">Macro, not supported here</param>
		public void visit(ILib.IDefineReference defref)
		{
			// References to macros, variables, types and POUs are rejected. Plain variable
			// accesses go through the abstract visit(IVariableExpression) instead.
			SetError();
		}
		/// <summary>
		/// variable reference, not supported here
		/// </summary>
		/// <param name="varref">variable reference</param>
		public void visit(ILib.IVariableReference varref)
		{
			SetError();
		}
		/// <summary>
		/// Type reference, not supported here
		/// </summary>
		/// <param name="typeref">type reference</param>
		public void visit(ILib.ITypeReference typeref)
		{
			SetError();
		}
		/// <summary>
		/// POU reference, not supported here
		/// </summary>
		/// <param name="pouref">POU reference</param>
		public void visit(ILib.IPouReference pouref)
		{
			SetError();
		}
		/// <summary>
		/// Defined expression, not supported here
		/// </summary>
		/// <param name="defexp">Defined expression</param>
		public void visit(ILib.IDefinedExpression defexp)
		{
			SetError();
		}
		/// <summary>
		/// Pragma operator, not supported here
		/// </summary>
		/// <param name="popexp">pragma operator</param>
		public void visit(ILib.IPragmaOperatorExpression popexp)
		{
			SetError();
		}
		/// <summary>
		/// If pragma, not supported here
		/// </summary>
		/// <param name="pifst">if pragma statement</param>
		public void visit(ILib.IPragmaIfStatement pifst)
		{
			SetError();
		}
		/// <summary>
		/// Define statement, not supported here
		/// </summary>
		/// <param name="defstate">define statement</param>
		public void visit(ILib.IDefineStatement defstate)
		{
			SetError();
		}
		/// <summary>
		/// HasType expression, not supported here
		/// </summary>
		/// <param name="hastype">has type</param>
		public void visit(ILib.IHasTypeExpression hastype)
		{
			SetError();
		}
		/// <summary>
		/// Has attribute expression, not supported here
		/// </summary>
		/// <param name="hasattribute">has attribute</param>
		public void visit(ILib.IHasAttributeExpression hasattribute)
		{
			SetError();
		}
		/// <summary>
		/// hasValue expression, not supported here
		/// </summary>
		/// <param name="hasvalue">has value</param>
		public void visit(ILib.IHasValueExpression hasvalue)
		{
			SetError();
		}
		/// <summary>
		/// Assertion, not supported here
		/// </summary>
		/// <param name="assertion">assertion</param>
		public void visit(ILib.IPragmaAssertion assertion)
		{
			SetError();
		}
		/// <summary>
		/// Not allowed statement
		/// </summary>
		private void SetError()
		{
			// Every rejected construct writes the same generic message, so the text does not say
			// which construct failed. Nothing in this class resets m_bOK to true once it is
			// cleared.
			m_stError = Strings.Err_NotAllowedExpression;
			m_bOK = false;
		}

		/// <summary>
		/// Literal expression (may be allowed)
		/// </summary>
		/// <param name="literal">literal</param>
		public void visit(ILib.ILiteralExpression literal)
		{
			// Nothing to check here, literals are always ok
		}

		/// <summary>
		/// Address expression (may be allowed)
		/// </summary>
		/// <param name="address">Address expression</param>
		public void visit(ILib.IAddressExpression address)
		{
			// Nothing to check here, address expression should be ok
		}
		/// <summary>
		/// Global scope expression - may be allowed
		/// </summary>
		/// <param name="globexp">global scope ::-expression</param>
		public void visit(ILib.IGlobalScopeExpression globexp)
		{
			// Nothing to check here
		}
		/// <summary>
		/// Empty statement (may be allowed)
		/// </summary>
		/// <param name="empty">empty</param>
		public void visit(ILib.IEmptyStatement empty)
		{
			// Nothing to check here
		}
		/// <summary>
		/// Comment (may be allowed)
		/// </summary>
		/// <param name="comment">comment</param>
		public void visit(ILib.ICommentStatement comment)
		{
			// Nothing to check here
		}
		/// <summary>
		/// Pragma (may be allowed)
		/// </summary>
		/// <param name="pragma">pragma</param>
		public void visit(ILib.IPragmaStatement pragma)
		{
			// Nothing to check here
		}

		/// <summary>
		/// Expression statement, usually a call. 
		/// </summary>
		/// <param name="expstat">expression statement</param>
		public void visit(ILib.IExpressionStatement expstat)
		{
			expstat.Expr.AcceptVisitor(this);
		}
		/// <summary>
		/// Call expression, usually a call
		/// </summary>
		/// <param name="call">call statement</param>
		public void visit(ILib.ICallExpression call)
		{
			// Only the input and output assignments are visited. The called function itself is
			// neither checked nor converted.
			foreach (var input in call.InputAssigns)
				input.AcceptVisitor(this);
			foreach (var output in call.OutputAssigns)
				output.AcceptVisitor(this);
		}

		/// <summary>
		/// Operator expression, inspect its components
		/// </summary>
		/// <param name="op">operator</param>
		public void visit(ILib.IOperatorExpression op)
		{
			// Traversal continues after an error, so a later failing operand replaces the message
			// of an earlier one.
			foreach (var operand in op.Operands)
				operand.AcceptVisitor(this);
		}

		/// <summary>
		/// explicit conversion expression. Inspect the embedded expression
		/// </summary>
		/// <param name="conv">conversion expression</param>
		public void visit(ILib.IConversionExpression conv)
		{
			// Only the converted expression is visited, not the target type.
			conv.Exp.AcceptVisitor(this);
		}

		/// <summary>
		/// Dereferencing, inspect the embedded expression
		/// </summary>
		/// <param name="deref">dereferencing</param>
		public void visit(ILib.IDeRefAccessExpression deref)
		{
			// Only the dereferenced base is visited.
			deref.Base.AcceptVisitor(this);
		}
	}
}
