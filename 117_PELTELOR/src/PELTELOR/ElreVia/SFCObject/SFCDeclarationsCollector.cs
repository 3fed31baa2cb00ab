/*
 * Builds IEC declaration text for an SFC chart by walking it as a visitor. Steps, transitions and
 * action associations are written into separate builders as they are visited, and Declarations
 * then joins the flag variables and these builders into VAR blocks. Parallel branches also get
 * their ordered step labels recorded. Declarations and BranchLabels only reflect the chart after
 * it has been accepted.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// SFCElementVisitor for collecting declarations for flags, steps, transitions and actions
	/// </summary>
	internal class SFCDeclarationsCollector : ISFCElementVisitor
	{
		/// <summary>
		/// Appended to a transition's variable name for the extra temporary declaration written
		/// when only active transitions are calculated, so transition T1 also gets T1__.
		/// </summary>
		public static readonly string TRANSITION_TMPVAR_POSTFIX = "__";


		private ISFCImplementationObject _impl;
		private string _stNamespace;
		private LStringBuilder _sbSteps = new LStringBuilder();
		private LStringBuilder _sbTransitions = new LStringBuilder();
		private LStringBuilder _sbActions = new LStringBuilder();
		/// <summary>
		/// Maps an action name to the first association seen with it; later associations with the
		/// same name add no declaration.
		/// </summary>
		private LDictionaryCI<ISFCActionAssociation> _actions = new LDictionaryCI<ISFCActionAssociation>();
		/// <summary>
		/// Maps the identifier of each parallel branch to its labels from SFCBranchLabelCollector;
		/// the first branch with a given identifier wins.
		/// </summary>
		private LDictionaryCI<IList> _branches = new LDictionaryCI<IList>();
		private SFCProperty _property;

		public SFCDeclarationsCollector(ISFCImplementationObject impl, string stNamespace, SFCProperty property)
		{
			_stNamespace = stNamespace;
			_impl = impl;
			_property = property;
		}

		private void AddDeclaration(ISFCElement element, bool bInit, bool bIgnore, bool bTmp, LStringBuilder sb)
		{
			string stVarType = element.GetVariableType(_stNamespace);
			if (element.VariableName != null && stVarType != null)
			{
				string stVarName = element.VariableName;
				if (stVarName != null)
				{
					if (bTmp)
						stVarName += TRANSITION_TMPVAR_POSTFIX;

					sb.Append("\t{attribute 'hide'}\r\n");

					if (bIgnore)
						sb.Append("\t{attribute 'ignore-duplicate'}\r\n");

					if (!bTmp && Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.4.3.10"))
						sb.Append("\t{attribute 'sfc-variable'}\r\n");

					if (!bTmp)
					{
						// Write attributes with non-default values 'identifier := value'
						foreach (ISFCAttribute attr in ((ISFCAttributeContainer)element).Attributes)
						{
							ISFCAttributeDescription desc = _impl.GetAttributeDescription(attr.AttributeId);
							if (String.Compare(attr.Value.Value, attr.Value.Default, StringComparison.OrdinalIgnoreCase) != 0)
								sb.AppendFormat("\t{{attribute {0} := {1}}}\r\n", Common.BuildIECString(desc.Identifier), Common.BuildIECString(attr.Value.SymbolicValue));
						}
					}

					if (bInit)
						sb.AppendFormat("\t{0} : {1} := (_x := TRUE);\r\n", stVarName, stVarType);
					else
						sb.AppendFormat("\t{0} : {1};\r\n", stVarName, stVarType);
				}
			}
		}

		public string FlagDeclarations
		{
			get
			{
				LStringBuilder sb = new LStringBuilder();
				sb.Append("{implicit on}\r\nVAR\r\n");
				AddFlagVariable(sb, Flags.Error);
				AddFlagVariable(sb, Flags.ActivateInit);
				AddFlagVariable(sb, Flags.ActivateReset);
				AddFlagVariable(sb, Flags.Deactivate);
				AddFlagVariable(sb, Flags.DeactivateInit);
				AddFlagVariable(sb, Flags.DeactivateReset);
				AddFlagVariable(sb, Flags.Compile);
				AddFlagVariable(sb, Flags.Change);
				AddFlagVariable(sb, Flags.Reset);
				AddFlagVariable(sb, Flags.Tips);
				AddFlagVariable(sb, Flags.Timeout);
				AddFlagVariable(sb, Flags.Restart);
				if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.2.0"))
				{
					AddFlagVariable(sb, Flags.StepDeclAnalyze);
					AddFlagVariable(sb, Flags.StepTableDeclAnalyze);
					ISFCPropertyFlagData data = _property.GetFlagData(Flags.StepDeclAnalyze);
					if (data.Use)
						sb.Append("\t__AnalyzeExpression : AnalyzeExpression;\r\n");
					data = _property.GetFlagData(Flags.StepTableDeclAnalyze);
					if (data.Use)
						sb.Append("\t__AnalyzeExpressionTable : AnalyzeExpressionTable;\r\n");
				}
				sb.Append("END_VAR\r\n{implicit off}\r\n");
				return sb.ToString();
			}
		}

		/// <summary>
		/// The flag block comes first, then a second VAR block with tip helpers when tips are used,
		/// followed by actions, steps and transitions. Reading it leaves the builders unchanged, so
		/// repeated reads give the same text.
		/// </summary>
		public string Declarations
		{
			get
			{
				LStringBuilder sb = new LStringBuilder();

				// flags
				sb.Append(FlagDeclarations);

				// steps, transitions
				sb.Append("{implicit on}\r\nVAR\r\n");

				// tips
				if (FlagUsed(Flags.Tips))
				{
					sb.Append("{attribute 'ignore-duplicate'}\r\n");
					sb.Append("__SFCTipSave: BOOL\r\n;");
					sb.Append("{attribute 'ignore-duplicate'}\r\n");
					sb.Append("__SFCTipEdge: BOOL\r\n;");
				}

				// actions
				sb.Append(_sbActions);

				// steps
				sb.Append(_sbSteps);

				// transitions
				sb.Append(_sbTransitions);

				sb.Append("END_VAR\r\n{implicit off}\r\n");

				return sb.ToString();
			}
		}

		public LDictionaryCI<IList> BranchLabels
		{
			get
			{
				return _branches;
			}
		}

		#region ISFCElementVisitor Members

		/// <summary>
		/// A parallel branch is labelled only once per non-empty identifier. All segments of every
		/// branch are then visited so that their elements get declared.
		/// </summary>
		public void VisitBranch(ISFCBranch sfcbranch)
		{
			// steps of parallel branches have to be in ordered list S01, S02, ...
			if (sfcbranch.Parallel)
			{
				string stId = Common.GetIdentifier(((ISFCElement)sfcbranch).Name);
				if (!String.IsNullOrEmpty(stId) && !_branches.ContainsKey(stId))
				{
					SFCBranchLabelCollector visitor = new SFCBranchLabelCollector();
					((ISFCElement)sfcbranch).Accept(visitor);
					_branches.Add(stId, visitor.Labels);
				}
			}

			for (int i = 0; i < sfcbranch.SegmentCount; ++i)
				sfcbranch.GetSegment(i).Accept(this);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			AddDeclaration(sfctrans, false, false, false, _sbTransitions);

			if (CalcActiveTransOnly)
				AddDeclaration(sfctrans, false, false, true, _sbTransitions);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; ++i)
				sfcsegment.GetElement(i).Accept(this);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			// Steps carry ignore-duplicate and start active when they are initial steps. Their
			// action associations are visited afterwards, so actions land in the actions builder.
			AddDeclaration(sfcstep, sfcstep.InitStep, true, false, _sbSteps);

			for (int i = 0; i < sfcstep.ActionCount; ++i)
				sfcstep.GetActionAssociation(i).Accept(this);
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			// Add only one declaration for each action
			if (!_actions.ContainsKey(sfcaa.Name.Value.Value))
			{
				_actions[sfcaa.Name.Value.Value] = sfcaa;
				AddDeclaration(sfcaa, false, true, false, _sbActions);
			}
		}

		public void VisitJump(ISFCJump sfcjump)
		{
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			sfcmacro.GetSegment().Accept(this);
		}

		#endregion

		private void AddFlagVariable(LStringBuilder sb, Flags flag)
		{
			ISFCPropertyFlagData data = _property.GetFlagData(flag);
			if (data.Use && data.Declare)
			{
				sb.Append("\t{attribute 'ignore-duplicate'}\r\n");
				// Both the name table and the type table are indexed by the flag's integer value.
				sb.AppendFormat("\t{0} : {1};\r\n", FlagDefinition.FLAGS_VARIABLE[(int)flag], FlagDefinition.FLAGS_VARIABLE_TYPE[(int)flag]);
			}
		}

		private bool FlagUsed(Flags flag)
		{
			return _property.GetFlagData(flag).Use;
		}

		private bool CalcActiveTransOnly
		{
			get { return _property.CalcActiveTransOnly; }
		}
	}
}
