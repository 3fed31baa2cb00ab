/*
 * Wraps an ILanguageModelBuilder3 in short factory methods that build language-model expressions
 * and statements for generated code. Most methods check their arguments with debug assertions and
 * forward to the builder. Composite helpers call the simpler ones: component access, method calls
 * and assignments all build their identifiers through CreateVarExpr, and literal array access uses
 * LIT. ParseSignature is the exception, because it uses the global language model manager instead
 * of the builder to scan and parse interface text.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	/// <summary>
	/// Helper class for compiling a language model
	/// including some basic methods for easier language model creation.
	/// </summary>
	public class LanguageModelHelper
	{
		ILanguageModelBuilder3 _builder;

		internal LanguageModelHelper(ILanguageModelBuilder3 lmBuilder)
		{
			Debug.Assert(lmBuilder != null, "lmBuilder != null");
			_builder = lmBuilder;
		}

		internal ILanguageModelBuilder3 Builder
		{
			get {
				return _builder;
			}
		} // Builder

		// DUP = Duplicate
		internal T DUP<T>(T expr) where T: IExprement
		{
			Debug.Assert(expr != null, "expr != null");
			// The builder returns the copy untyped, so it is cast back to T, and a copy of another
			// type would raise InvalidCastException.
			return (T) _builder.DuplicateExprement(expr);
		} // DUP<T>(T)

		// LIT = Literal-Expression
		internal ILiteralExpression LIT(int value)
		{
			return _builder.CreateLiteralExpression(null, (long)value);
		} // LIT(int)

		internal ILiteralExpression LIT(uint value)
		{
			// Casting to long keeps the whole uint range positive, so 4294967295 stays 4294967295
			// instead of wrapping to -1 as an int cast would.
			return _builder.CreateLiteralExpression(null, (long)value);
		} // LIT(uint)

		internal ILiteralExpression LIT(string value)
		{
			return _builder.CreateLiteralExpression(null, value);
		} // LIT(string)

		// LITW = Literal-Expression with wide string typing
		internal ILiteralExpression LITW(string value)
		{
			// Same as LIT(string) but with the wide string literal type given explicitly.
			return _builder.CreateLiteralExpression(null, value, TypeClass.LITSPEC_WSTRING);
		} // LITW(string)

		internal ICompiledType	SimpleType(TypeClass tc)
		{
			return _builder.CreateSimpleType(tc);
		} // SimpleType(TypeClass)


		internal ISignature	ParseSignature(string itfText)
		{
			// The scanner reads the given interface text, and the parser must also implement
			// IParser3, because only that interface offers ParseInterface.
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(itfText, true, false, true/*lowerCase=true*/, false);
			IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
			IParser3 parser3 = parser as IParser3;
			Debug.Assert(parser3 != null, "parser3 != null");
			// The assertion runs only in debug builds, so in a release build a parser without
			// IParser3 reaches this call with null and throws NullReferenceException.
			return parser3.ParseInterface();
		} // ParseSignature(string)


		internal ISequenceStatement2 CreateSequenceStatement(params IStatement[] statements)
		{
			Debug.Assert(statements != null, "statements != null");
			// The params array is copied into a new list for the builder, and a call with no
			// statements gives an empty sequence.
			List<IStatement> args = new List<IStatement>(statements);
			return _builder.CreateSequenceStatement(null, args);
		} // CreateSequenceStatement(params IStatement[])


		internal IVariableExpression2	CreateVarExpr(string ident)
		{
			Debug.Assert(ident != null, "ident != null");
			return _builder.CreateVariableExpression(null, ident);
		} // CreateVarExpr(string)


		internal IExpression	CreateCompoAccess(IExpression leftSide, string identRight)
		{
			Debug.Assert(leftSide != null, "leftSide != null");
			Debug.Assert(identRight != null, "identRight != null");
			// The right identifier is wrapped in a new variable expression, giving
			// leftSide.identRight.
			return _builder.CreateCompoAccessExpression(null, leftSide, CreateVarExpr(identRight));
		} // CreateCompoAccess(IExpression, string)


		internal IExpression	CreateCompoAccess(string compo1, string compo2, params string[] furtherComponents)
		{
			Debug.Assert(compo1 != null, "compo1 != null");
			Debug.Assert(compo2 != null, "compo2 != null");
			Debug.Assert(furtherComponents != null, "furtherComponents != null");
			// Builds a left-nested chain, so ("a", "b", "c", "d") gives a.b, then (a.b).c, then
			// ((a.b).c).d; with no further components the result is just a.b.
			IExpression result = 
				_builder.CreateCompoAccessExpression(null, CreateVarExpr(compo1), CreateVarExpr(compo2));
			for(int i = 0; i < furtherComponents.Length; i++)
			{
				result = 
					_builder.CreateCompoAccessExpression(null, result, CreateVarExpr(furtherComponents[i]));
			}
			return result;
		} // CreateCompoAccess(string, string, params string[])


		internal IStatement	CreateAssignToCompo(IExpression leftSide, string identRight, IExpression assignmentValue)
		{
			Debug.Assert(leftSide != null, "leftSide != null");
			Debug.Assert(identRight != null, "identRight != null");
			Debug.Assert(assignmentValue != null, "assignmentValue != null");
			// The target is leftSide.identRight, built by the component access overload above.
			IExpression compoAccess = CreateCompoAccess(leftSide, identRight);
			return _builder.CreateAssignmentStatement(null, compoAccess, assignmentValue);
		} // CreateAssignToCompo(IExpression, string, IExpression)
		

		internal IStatement	CreateMessageStatement(string msg, Severity sev, bool showCompileOnly)
		{
			Debug.Assert(msg != null, "msg != null");

			// An empty statement carries the compiler message, so the message can sit in a
			// statement sequence without generating code.
			IStatement result = _builder.CreateEmptyStatement(null);
			_builder.CreateCompilerMessage(null, result, 
				msg, sev, (showCompileOnly) ? ShowAttribute.INVISIBLE_BUT_COMPILING : ShowAttribute.ALL); 
			return result;
		} // CreateMessageStatement(string, Severity, bool)


		internal IExpression	CreateCompilerDefineDefined(string define)
		{
			Debug.Assert(define != null, "define != null");
			// Wraps a reference to the named define in a defined-expression, giving an expression
			// that tests whether the define is set.
			return 
				_builder.CreateDefinedExpression(
					null, _builder.CreateDefineReference(null, define));
		} // CreateCompilerDefineDefined(string)


		internal IStatement	CreateMethodCallStatement(IExpression objectExpr, string methodName, 
				params IExpression[] arguments)
		{
			Debug.Assert(objectExpr != null, "objectExpr != null");
			Debug.Assert(methodName != null, "methodName != null");
			Debug.Assert(arguments != null, "arguments != null");
			IExpression methodCallExpr = CreateMethodCallExpression(objectExpr, methodName, arguments);
			// Wraps the call expression built below so that it can stand as a statement.
			return _builder.CreateExpressionStatement(methodCallExpr);
		} // CreateMethodCallStatement(IExpression, string, params IExpression[])


		internal IExpression	CreateMethodCallExpression(IExpression objectExpr, string methodName, 
				params IExpression[] arguments)
		{
			Debug.Assert(objectExpr != null, "objectExpr != null");
			Debug.Assert(methodName != null, "methodName != null");
			Debug.Assert(arguments != null, "arguments != null");
			// The method is addressed as a component of the object, objectExpr.methodName, and
			// then called with the arguments given positionally and an empty list of assignment
			// arguments.
			IExpression methodExpr = _builder.CreateCompoAccessExpression(
					null, objectExpr, CreateVarExpr(methodName));
			return 
				_builder.CreateNonFormalCallExpression(
					null, methodExpr, null, null, arguments, new List<IAssignmentExpression>());
		} // CreateMethodCallExpression(IExpression, string, params IExpression[])


		internal IExpression	CreateLiteralArrayAccess(string arrayIdent, int index)
		{
			Debug.Assert(arrayIdent != null, "arrayIdent != null");
			return CreateLiteralArrayAccess(CreateVarExpr(arrayIdent), index);
		} // CreateLiteralArrayAccess(string, int)


		internal IExpression	CreateLiteralArrayAccess(IExpression array, int index)
		{
			Debug.Assert(array != null, "array != null");
			// The index is always an integer literal built with LIT, so this creates only
			// constant-index accesses such as arr[3].
			return 
				_builder.CreateIndexAccessExpression(
					null, array, LIT(index));
		} // CreateLiteralArrayAccess(IExpression, int)


		internal IExpression	CreateAdrExpression(IExpression baseExpr)
		{
			Debug.Assert(baseExpr != null, "baseExpr != null");
			return 
				_builder.CreateOperatorExpression(
					null, Operator.ADR, baseExpr);
		} // CreateAdrExpression(IExpression)


		internal IStatement	CreateAssignmentOfAdr(IExpression lvalue, IExpression rvalue)
		{
			Debug.Assert(lvalue != null, "lvalue != null");
			Debug.Assert(rvalue != null, "rvalue != null");
			// Assigns ADR(rvalue) to lvalue, so lvalue receives the address of rvalue rather than
			// its value.
			return 
				_builder.CreateAssignmentStatement(
					null, lvalue, 
					CreateAdrExpression(rvalue));
		} // CreateAssignmentOfAdr(IExpression, IExpression)


		internal IStatement	ImplicitOn
		{
			get {
				return _builder.CreatePragmaStatement2(null, "implicit on");
			}
		} // ImplicitOn


		internal IStatement	ImplicitOff
		{
			get {
				return _builder.CreatePragmaStatement2(null, "implicit off");
			}
		} // ImplicitOff

		public IExpression	Value_TRUE_Literal
		{
			get {
				return _builder.CreateLiteralExpression(null, true);
			}
		} // Value_TRUE_Literal

		public IExpression	Value_FALSE_Literal
		{
			get {
				return _builder.CreateLiteralExpression(null, false);
			}
		} // Value_FALSE_Literal
	} // class LanguageModelHelper
}// namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
