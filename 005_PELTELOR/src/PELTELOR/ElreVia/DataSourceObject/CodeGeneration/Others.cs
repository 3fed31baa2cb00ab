using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	[DebuggerDisplay("Attribute: {_name} -> {_value}")]
	class Attribute : IComparable<Attribute> 
	{
		string _name;
		string _value;

		internal Attribute(string name, string value)
		{
			// _value may be empty string
			Debug.Assert(name != null, "name != null");
			Debug.Assert(value != null, "value != null");

			_name = name;
			_value = value;
		}

		internal Attribute(string name)
					: this(name, string.Empty)
		{
		} // Attribute(string)


		internal string Name
		{
			get {
				return _name;
			}
		} // Name
		

		internal string Value
		{
			get {
				return _value;
			}
		} // Value


		/// <summary>
		/// A null other counts as smaller, so any attribute sorts after null.
		/// </summary>
		public int CompareTo(Attribute other)
		{
			if(other == null)	return 1;

			// Only the name is compared, so two attributes with equal names and different values
			// are equal, and a SortedSet keeps only the first one added.
			return _name.CompareTo(other._name);
		}
	} // class Attribute


	[DebuggerDisplay("Variable {_name}: {_type}")]
	public class Variable
	{
		/// <summary>
		/// Ordered by attribute name, and AddAttribute with a name already present leaves the
		/// existing attribute and its value unchanged.
		/// </summary>
		readonly SortedSet<Attribute> _attributes = new SortedSet<Attribute>();
		readonly string _name;
		readonly string _type;
		readonly VarFlag _varType;
		IExpression _optInitial;		


		/// <summary>
		/// Chains to the three-argument constructor first and then stores the initial value, which
		/// may be null.
		/// </summary>
		internal Variable(string name, string type, VarFlag varType, IExpression optInitial)
				: this(name, type, varType)
		{
			Debug.Assert(name != null, "name != null");
			Debug.Assert(type != null, "type != null");

			_optInitial = optInitial;
		} // Variable(string, string, VarFlag, IExpression)


		internal Variable(string name, string type, VarFlag varType, Attribute attribute)
				: this(name, type, varType)
		{
			Debug.Assert(name != null, "name != null");
			Debug.Assert(type != null, "type != null");
			Debug.Assert(attribute != null, "attribute != null");

			_attributes.Add(attribute);
		} // Variable(string, string, VarFlag, Attribute)


		internal Variable(string name, string type, VarFlag varType)
		{
			Debug.Assert(name != null, "name != null");
			Debug.Assert(type != null, "type != null");

			_name = name;
			_type = type;
			_varType = varType;
		} // Variable(string, string, VarFlag)

		internal void	AddAttribute(Attribute attr)
		{
			Debug.Assert(attr != null, "attr != null");
			_attributes.Add(attr);
		} // AddAttribute(Attribute)


		internal string Name
		{
			get {
				return _name;
			}
		} // Name


		internal string Type
		{
			get {
				return _type;
			}
		} // Type


		internal VarFlag VarType
		{
			get {
				return _varType;
			}
		} // VarType


		internal IEnumerable<Attribute>	Attributes
		{
			get {
				return _attributes;
			}
		} // Attributes


		internal IExpression	OptInitialValue
		{
			get {
				return _optInitial;
			}
			set {
				_optInitial = value;
			}
		} // OptInitialValue
	} // class Variable


	abstract class BasePOU
	{
		// declared variables
		protected readonly List<Variable>	_variables = new List<Variable>();
		
		// declaration attributes
		protected readonly SortedSet<Attribute>	_attributes = new SortedSet<Attribute>();




		/// <summary>
		/// Statements appended after the concrete declaration by CreateDeclaration, in the order
		/// they were added.
		/// </summary>
		readonly List<IStatement> _declarationMessagess = new List<IStatement>();
		string _name;
		Guid   _lmGuid;
		Guid _messageGuid = Guid.Empty;
		bool _inhibitOnlineChange;
		SignatureFlag _signatureFlags;

		protected BasePOU(string name, Guid lmGuid)
		{
			// A null or empty name throws ArgumentException, and the Name setter keeps the same
			// rule.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("name");
			}// if

			// lmGuid may be Guid.Empty
			_name = name;
			_lmGuid = lmGuid;
		}// BasePOU(string, Guid)


		internal void	DeclareVariable(Variable var)
		{
			Debug.Assert(var != null, "var != null");
			_variables.Add(var);
		} // DeclareVariable(Variable)


		internal void	AddDeclarationMessage(IStatement stmt)
		{
			if (stmt == null)
			{
				throw new ArgumentNullException("stmt");
			}// if
			_declarationMessagess.Add(stmt);
		}


		internal void	AddAttribute(Attribute attr)
		{
			if (attr == null)
			{
				throw new ArgumentNullException("attr");
			}// if
			_attributes.Add(attr);
		} // AddAttribute(Attribute)


		private static void	AddAttributesToStatement(ILanguageModelBuilder3 lmBuilder, 
												IEnumerable<Attribute> attributes, 
												ISequenceStatement2 seq)
		{
			Debug.Assert(lmBuilder != null, "lmBuilder != null");
			Debug.Assert(attributes != null, "attributes != null");
			Debug.Assert(seq != null, "seq != null");

			foreach(Attribute attr in attributes)
			{
				seq.AddStatement(
					lmBuilder.CreatePragmaAttributeStatement(
						null, attr.Name, (attr.Value != string.Empty) ? attr.Value : null));
			} // foreach attr
		} // AddAttributesToStatement(ILanguageModelBuilder3, IEnumerable<Attribute>, ISequenceStatement2)


		internal Guid LanguageModelGuid
		{
			get {
				return _lmGuid;
			}
		} // LanguageModelGuid

		internal Guid MessageGuid
		{
			get {
				return _messageGuid;
			}
			set {
				_messageGuid = value;
			}
		}

		internal bool InhibitOnlineChange
		{
			get {
				return _inhibitOnlineChange;
			}
			set {
				_inhibitOnlineChange = value;
			}
		} // InhibitOnlineChange


		internal SignatureFlag SignatureFlags
		{
			get {
				return _signatureFlags;
			}
			set {
				_signatureFlags = value;
			}
		} // SignatureFlags

		internal string Name
		{
			get {
				return _name;
			}
			set {
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentException("Name");
				}// if
				_name = value;
			} // set
		} // Name


		// abstract methods here

		internal abstract void	AddToLanguageModel(ILanguageModelBuilder3 builder, ILanguageModel languageModel);


		protected static ISequenceStatement		GetVariableDeclaration(ILanguageModelBuilder3 lmBuilder, 
																		Variable var)
		{
			Debug.Assert(lmBuilder != null, "lmBuilder != null");
			Debug.Assert(var != null, "var != null");

			IExpression initialValue = var.OptInitialValue;
			ISequenceStatement2 result = lmBuilder.CreateSequenceStatement(null);
			IMessage ve;
			// ve receives a message when the type text cannot be resolved, and that case replaces
			// the declaration.
			ICompiledType type = lmBuilder.CreateComplexType(var.Type, out ve);
			if (ve == null)
			{
				AddAttributesToStatement(lmBuilder, var.Attributes, result);
				result.AddStatement(
					lmBuilder.CreateVariableDeclarationStatement(
						null, var.Name, type, initialValue, null));
			}
			else
			{
				// add compiler message if the data type is missing
				IStatement err_stmt = lmBuilder.CreateEmptyStatement(null);
				lmBuilder.CreateCompilerMessage(
					null, err_stmt, ve.Text, ve.Severity, ShowAttribute.ALL);
				// In the failure case the result holds only the message statement, and the
				// variable's attributes and initial value are not emitted.
				result.AddStatement(err_stmt);
			}
			return result;	
		} // GetVariableDeclaration(ILanguageModelBuilder3, Variable)		


		protected ISequenceStatement		CreateDeclaration(ILanguageModelBuilder3 lmBuilder,
																IStatement concreteDeclaration)
		{
			Debug.Assert(lmBuilder != null, "lmBuilder != null");
			Debug.Assert(concreteDeclaration != null, "concreteDeclaration != null");

			ISequenceStatement2 result = lmBuilder.CreateSequenceStatement(null);

			AddAttributesToStatement(lmBuilder,_attributes, result);

			// Flags are emitted only when nonzero, as the decimal text of their numeric value, so
			// flags with value 5 give the attribute value "5".
			if (_signatureFlags != 0)
			{
				// Add the attribute for the explicitely set signature flags
				result.AddStatement(lmBuilder.CreatePragmaAttributeStatement(null,
					CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, ((long)_signatureFlags).ToString()));
			}

			result.AddStatement(concreteDeclaration);

			foreach (IStatement msg in _declarationMessagess)
			{
				result.AddStatement(msg);
			}// foreach

			return result;
		} // CreateDeclaration(ILanguageModelBuilder3, IStatement) 
	}// abstract class BasePOU
}
