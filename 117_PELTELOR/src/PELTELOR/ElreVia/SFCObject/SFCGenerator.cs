/*
 * Generates Structured Text for transitions from a tree of generator elements. Segments emit their
 * children in order and branches emit their segments. Each transition writes an IF block that
 * deactivates its predecessor steps and activates its successors. Alternative branches chain their
 * transitions as IF ... ELSE blocks and count the IFs left open, so that the outermost alternative
 * can close them all with END_IF.
 */
using System;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.SFCObject
{
	internal abstract class SFCGeneratorElement
	{
		/// <summary>
		/// Returns how many IF blocks were left open by ELSE and still have to be closed by the
		/// caller.
		/// </summary>
		public abstract int Generate(LStringBuilder sb, bool bAlternative);
	}

	internal abstract class SFCGeneratorContainer : SFCGeneratorElement
	{
		protected LList<SFCGeneratorElement> _elements = new LList<SFCGeneratorElement>();

		public virtual void Add(SFCGeneratorElement element)
		{
			_elements.Add(element);
		}
	}

	/// <summary>
	/// Holds the text snippets supplied for one step: its activity test, the statements that
	/// activate it and the statements that deactivate it.
	/// </summary>
	internal class SFCGeneratorStep
	{
		private string _stCondition;
		private string _stActivation;
		private string _stDeactivation;

		public string Condition
		{
			get
			{
				return _stCondition;
			}
			set
			{
				_stCondition = value;
			}
		}

		public string Activation
		{
			get
			{
				return _stActivation;
			}
			set
			{
				_stActivation = value;
			}
		}

		public string Deactivation
		{
			get
			{
				return _stDeactivation;
			}
			set
			{
				_stDeactivation = value;
			}
		}
	}

	internal class SFCGeneratorTrans : SFCGeneratorElement
	{
		private string _stFlags = String.Empty;
		private string _stTransitionCondition;
		private string _stTransVarTmp;
		private LList<SFCGeneratorStep> _predecessors = new LList<SFCGeneratorStep>();
		private LList<SFCGeneratorStep> _successors = new LList<SFCGeneratorStep>();

		public void AddPredecessor(SFCGeneratorStep step)
		{
			_predecessors.Add(step);
		}

		public void AddSuccessor(SFCGeneratorStep step)
		{
			_successors.Add(step);
		}

		public string TransitionCondition
		{
			get
			{
				return _stTransitionCondition;
			}
			set
			{
				_stTransitionCondition = value;
			}
		}

		public string TransVarTmp
		{
			get
			{
				return _stTransVarTmp;
			}
			set
			{
				_stTransVarTmp = value;
			}
		}

		/// <summary>
		/// Joins the predecessor conditions with AND, so conditions a and b give 'a AND b'.
		/// </summary>
		public string StepCondition
		{
			get
			{
				LStringBuilder sb = new LStringBuilder();
				for (int i = 0; i < _predecessors.Count; ++i)
				{
					SFCGeneratorStep step = _predecessors[i];

					if (i > 0)
						sb.Append(" AND ");

					sb.Append(step.Condition);
				}
				return sb.ToString();
			}
		}

		public string Flags
		{
			get
			{
				return _stFlags;
			}
			set
			{
				_stFlags = value;
			}
		}

		public override int Generate(LStringBuilder sb, bool bAlternative)
		{
			int iEndsAlternative = 0;

			LStringBuilder sbSteps = new LStringBuilder();
			LStringBuilder sbActions = new LStringBuilder();

			foreach (SFCGeneratorStep s in _predecessors)
				sbSteps.Append(s.Deactivation);

			foreach (SFCGeneratorStep s in _successors)
				sbActions.Append(s.Activation);

			// When a temporary transition variable is set, it replaces the step test in the guard.
			if (_stTransVarTmp != null)
				sb.AppendFormat("IF ({0}) AND ({1}) THEN\r\n", TransitionCondition, _stTransVarTmp);
			else
				sb.AppendFormat("IF ({0}) AND ({1}) THEN\r\n", TransitionCondition, StepCondition);
			sb.Append(_stFlags);
			sb.Append(sbSteps); // Deactivation of preceeding steps
			sb.Append(sbActions); // Activation steps appearing after that transition
			// In an alternative, the IF is left open with an empty ELSE so the next alternative
			// segment is emitted inside it. The returned count tells the enclosing branch to close
			// that IF.
			if (bAlternative)
			{
				sb.Append("ELSE\r\n\t;\r\n");
				++iEndsAlternative;
			}
			else
			{
				sb.Append("END_IF\r\n");
			}

			return iEndsAlternative;
		}
	}

	internal class SFCGeneratorSegment : SFCGeneratorContainer
	{
		public override int Generate(LStringBuilder sb, bool bAlternative)
		{
			int iEndsAlternative = 0;

			foreach (SFCGeneratorElement element in _elements)
			{
				iEndsAlternative += element.Generate(sb, bAlternative);
				// Only the first element of a segment takes part in the alternative chain; later
				// elements are emitted inside the open ELSE.
				bAlternative = false;
			}
			return iEndsAlternative;
		}
	}

	internal class SFCGeneratorBranch : SFCGeneratorContainer
	{
		private bool _bAlternative;

		public SFCGeneratorBranch(bool bAlternative)
		{
			_bAlternative = bAlternative;
		}

		public override void Add(SFCGeneratorElement element)
		{
			// Generate iterates the children as segments, and this check keeps that cast valid.
			if (!typeof(SFCGeneratorSegment).IsAssignableFrom(element.GetType()))
				throw new InvalidOperationException("Only segments can be added to a branch");
			base.Add(element);
		}

		public override int Generate(LStringBuilder sb, bool bAlternative)
		{
			int iEndsAlternative = 0;

			foreach (SFCGeneratorSegment segment in _elements)
				iEndsAlternative += segment.Generate(sb, _bAlternative);

			// Taken together, these conditions reduce to a version below 3.5.0.0. On such
			// versions, each alternative branch closes its own IFs instead of passing them up to
			// an enclosing alternative.
			if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.5.2.0"))
				if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.4.5.0") ||
						Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.5.0.0"))
					bAlternative = false;
			// For example, two alternative segments that start with transitions leave two IFs
			// open. Unless this branch sits first in an enclosing alternative, two END_IF lines
			// close them here and 0 is passed up.
			if (_bAlternative && !bAlternative)
			{
				// adjust IF after alternatives
				for (int i = 0; i < iEndsAlternative; ++i)
					sb.Append("END_IF\r\n");
				iEndsAlternative = 0;
			}
			return iEndsAlternative;
		}
	}
}
