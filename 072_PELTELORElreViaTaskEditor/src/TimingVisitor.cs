/*
 * Walks a POU's statement tree and inserts a statement that calls __stoptiming in front of each
 * RETURN. Only the sequence visit inspects statements. The IF, CASE and loop visits just pass
 * their bodies on, so RETURNs nested at any depth are handled inside their own sequence. Returns
 * counts every RETURN found, including any for which no stop statement was built.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Visits the statements of a POU instrumented for timing and puts the call that stops the
	/// timing in front of each RETURN, so that the time is taken on every way out of the POU.
	/// </summary>
	public class TimingVisitor : IExprVisitor
	{
		private Guid _appGuid;
		private ICompiledPOU _compiledPOU;
		private int _nReturns;

		public TimingVisitor(Guid applicationGuid, ICompiledPOU compiledPOU)
		{
			_appGuid = applicationGuid;
			_compiledPOU = compiledPOU;
		}

		/// <summary>
		/// The number of RETURN statements found.
		/// </summary>
		public int Returns
		{
			get { return _nReturns; }
		}

		public void visit(ISequenceStatement seq)
		{
			IStatement[] statements = seq.Statements;
			// statements is read once before the loop, so each earlier insertion shifts the target
			// position by one. For example, with RETURNs at 1 and 3, the stop calls go in at 1 and
			// then at 4, each directly in front of its RETURN.
			int nInserted = 0;
			for (int i = 0; i < statements.Length; i++)
			{
				if (statements[i] is IReturnStatement)
				{
					_nReturns++;
					ISequenceStatement stop = CreateStopTimingStatement();
					if (stop != null)
					{
						seq.InsertStatement(i + nInserted, stop);
						nInserted++;
					}
				}
				else if (statements[i] != null)
				{
					// Non-RETURN statements are visited so that RETURNs inside their bodies are
					// found.
					statements[i].AcceptVisitor(this);
				}
			}
		}

		public void visit(IIfStatement ifst)
		{
			if (ifst.IfThen != null)
			{
				ifst.IfThen.AcceptVisitor(this);
			}
			if (ifst.ElseIf != null)
			{
				foreach (IElseIf elseif in ifst.ElseIf)
				{
					elseif.Controlled.AcceptVisitor(this);
				}
			}
			if (ifst.IfElse != null)
			{
				ifst.IfElse.AcceptVisitor(this);
			}
		}

		public void visit(IWhileStatement whilst)
		{
			if (whilst.Controlled != null)
			{
				whilst.Controlled.AcceptVisitor(this);
			}
		}

		public void visit(IRepeatStatement repeat)
		{
			if (repeat.Controlled != null)
			{
				repeat.Controlled.AcceptVisitor(this);
			}
		}

		public void visit(IForStatement forloop)
		{
			if (forloop.Controlled != null)
			{
				forloop.Controlled.AcceptVisitor(this);
			}
		}

		public void visit(ICaseStatement casest)
		{
			foreach (ICase icase in casest.Cases)
			{
				icase.Controlled.AcceptVisitor(this);
			}
			if (casest.Else != null)
			{
				casest.Else.AcceptVisitor(this);
			}
		}

		private ISequenceStatement CreateStopTimingStatement()
		{
			// The doubled braces are escapes for string.Format. For a POU named Main, this
			// produces {implicit on}__PRF_Main.__stoptiming();{implicit off}.
			string code = string.Format("{{implicit on}}__PRF_{0}.__stoptiming();{{implicit off}}", _compiledPOU.Name);
			IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(code, false, false, true, false);
			IParser pa = SystemInstances.LanguageModelMgr.CreateParser(sc);
			// The typifier is made for this application and POU signature, so the names in the
			// parsed call resolve in the POU's scope.
			IExpressionTypifier ty = SystemInstances.LanguageModelMgr.CreateTypifier(_appGuid, _compiledPOU.SignatureId);
			ISequenceStatement ss = pa.ParseStatement();
			// The new statement is typified before it is returned, so it is inserted already
			// typed.
			ty.TypifyStatement(ss);
			return ss;
		}
	}
}
