using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Class for representing POUs that are used for the VisuObject Commands. 
	/// </summary>
	internal abstract class BasePOU
	{
		protected abstract void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel);
		internal abstract BasePOU Duplicate(ILanguageModelBuilder3 lmBuilder);

		private string _name;
		/// <summary>
		/// Each instance starts with its own new guid, and the property setter rejects Guid.Empty,
		/// so the value can never be set to empty through the property.
		/// </summary>
		private System.Guid _lmGuid = System.Guid.NewGuid();
		/// <summary>
		/// Starts empty, and unlike LanguageModelGuid the setter accepts any value, including
		/// Guid.Empty.
		/// </summary>
		private System.Guid _messageGuid = System.Guid.Empty;
        private VarInfoList _variables = new VarInfoList();
		private bool _inhibitOnlineChange;
		private readonly List<IStatement> _declarationMessagess = new List<IStatement>();
		protected readonly SortedDictionary<string, string> _attributes = new SortedDictionary<string, string>();

		protected BasePOU(string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new System.ArgumentException("name");
			_name = name;
		}

        /// <summary>
        /// Registers a variable to be declared in the concrete LanguageModel.
        /// </summary>
		internal void DeclareVariable(VarInfo var)
		{
			if (var == null)
				throw new System.ArgumentNullException("var");
            _variables.AddVarInfo(var);
		}

        internal void DeclareVariables(IEnumerable<VarInfo> vars)
        {
            if (vars == null)
                throw new System.ArgumentNullException("vars");
            foreach (VarInfo v in vars)
            {
                _variables.AddVarInfo(v);
            }
        }

		internal void AddDeclarationMessage(IStatement stmt)
		{
			if (stmt == null)
				throw new System.ArgumentNullException("stmt");
			_declarationMessagess.Add(stmt);
		}

		internal IEnumerable<VarInfo> Variables
		{
			get { return _variables; }
		}

		internal void AddAttribute(string name, string value)
		{
			if (name == null)
				throw new System.ArgumentNullException("name");
			if (value == null)
				throw new System.ArgumentNullException("value");
			// The indexer overwrites, so adding the same name twice keeps only the last value.
			_attributes[name] = value;
		}

		internal void AddAttribute(string name)
		{
			if (name == null)
				throw new System.ArgumentNullException("name");
			AddAttribute(name, string.Empty);
		}

		internal void RemoveAttribute(string name)
		{
			if (name == null)
				throw new System.ArgumentNullException("name");
			// Removing a name that is not present does nothing.
			_attributes.Remove(name);
		}

		protected void AddAttributes(ILanguageModelBuilder3 lmBuilder, IEnumerable<KeyValuePair<string, string>> attributes, ISequenceStatement2 seq)
		{
			System.Diagnostics.Debug.Assert(lmBuilder != null);
			System.Diagnostics.Debug.Assert(attributes != null);
			System.Diagnostics.Debug.Assert(seq != null);

			foreach (KeyValuePair<string, string> kv in attributes)
			{
				((ISequenceStatement)seq).AddStatement(lmBuilder.CreatePragmaAttributeStatement
					(null,	kv.Key, kv.Value != string.Empty ? kv.Value : null));
			}
		}

		internal System.Guid LanguageModelGuid
		{
			get
			{
				return this._lmGuid;
			}
			set
			{
				if (value == System.Guid.Empty)
					throw new System.ArgumentException("value");
				this._lmGuid = value;
			}
		}

		internal System.Guid MessageGuid
		{
			get
			{
				return this._messageGuid;
			}
			set
			{
				this._messageGuid = value;
			}
		}

		internal bool InhibitOnlineChange
		{
			get
			{
				return this._inhibitOnlineChange;
			}
			set
			{
				this._inhibitOnlineChange = value;
			}
		}

		internal string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new System.ArgumentException("Name");
				this._name = value;
			}
		}

		internal bool OmitUptodateCheck
		{
			get
			{
				// Only the key's presence counts; its value is ignored.
				return _attributes.ContainsKey("omit_uptodate_check");
			}
			set
			{
				if (value)
				{
					AddAttribute("omit_uptodate_check", string.Empty);
				}
				else
				{
					RemoveAttribute("omit_uptodate_check");
				}
			}
		}

		/// <summary>
		/// Copies only the name and a clone of the variable list. Attributes, declaration messages,
		/// guids and the online-change flag are left at the copy's own values, and callers such as
		/// CreateFBFromTemplate set guids afterwards.
		/// </summary>
		protected virtual void DuplicateBase(ILanguageModelBuilder3 lmBuilder, BasePOU other)
		{
			System.Diagnostics.Debug.Assert(lmBuilder != null);
			System.Diagnostics.Debug.Assert(other != null);

			other._name = this._name;
            other._variables = _variables.Clone();
		}

		/// <summary>
		/// Retrieve the variable declaration in the concrete LanguageModel
		/// </summary>
		protected ISequenceStatement GetVariableDeclaration(ILanguageModelBuilder3 lmBuilder, VarInfo vi, out IExprementPosition pos)
		{
			System.Diagnostics.Debug.Assert(lmBuilder != null);
			System.Diagnostics.Debug.Assert(vi != null);

			// InitValueExpr takes precedence, InitValueString is parsed only when it is non-empty,
			// and with neither the declaration gets a null initializer.
			Core.LanguageModel.IExpression initExpr = null;
			if (vi.InitValueExpr != null)
				initExpr = vi.InitValueExpr;
			else if (!string.IsNullOrEmpty(vi.InitValueString))
				initExpr = lmBuilder.ParseExpression(vi.InitValueString, true);
			// pos stays null when there is no source position, and it is also handed back to the
			// caller through the out parameter.
			pos = null;
			if (vi.sourceposition != null)
				pos = lmBuilder.CreateExprementPosition(vi.sourceposition.Position);
			ISequenceStatement2 seqStmt = lmBuilder.CreateSequenceStatement(pos);
			Core.Messages.IMessage msg;
			Core.LanguageModel.ICompiledType ct = lmBuilder.CreateComplexType(vi.type, out msg);
			// If type creation reports a message, an empty statement carrying that compiler
			// message is added instead of the declaration, and the variable's attributes are
			// skipped, so the problem is shown to the user rather than thrown.
			if (msg == null)
			{
				AddAttributes(lmBuilder, vi.AttributesEnumeration, seqStmt);
				seqStmt.AddStatement(lmBuilder.CreateVariableDeclarationStatement(pos, vi.name, ct, initExpr, vi.address as IExpression));
			}
			else
			{
				IStatement empty = lmBuilder.CreateEmptyStatement(pos);
				lmBuilder.CreateCompilerMessage(pos, empty, msg.Text, msg.Severity, ShowAttribute.VisibleAlways);
				seqStmt.AddStatement(empty);
			}
			return seqStmt;
		}

		protected ISequenceStatement CreateDeclaration(ILanguageModelBuilder3 lmBuilder, IStatement concreteDeclaration)
		{
			System.Diagnostics.Debug.Assert(lmBuilder != null);
			System.Diagnostics.Debug.Assert(concreteDeclaration != null);

			// The order is POU attributes first, then the concrete declaration, then the
			// declaration messages in the order they were added.
			ISequenceStatement2 declaration = lmBuilder.CreateSequenceStatement(null);
			AddAttributes(lmBuilder, _attributes, declaration);
			declaration.AddStatement(concreteDeclaration);
			foreach (IStatement stmt in _declarationMessagess)
			{
				declaration.AddStatement(stmt);
			}
			return declaration;
		}

		internal void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel, bool omitUpToDateCheck) 
		{
			// This overwrites any OmitUptodateCheck value that was set earlier.
			OmitUptodateCheck = omitUpToDateCheck;
			AddToLanguageModel(lmBuilder, languageModel);
		}
	}
}
