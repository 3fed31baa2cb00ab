using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Visitor for setting variable names of implicit transitions
	/// </summary>
	internal class SFCTransitionVars : ISFCElementVisitor
	{

		/// <summary>
		/// Index of the alternative segment being walked: 0 inside any branch, and -1 once a step
		/// or jump has been reached.
		/// </summary>
		private int _iTransBranch = -1;
		private LList<string> _listStepFrom = new LList<string>();
		private LList<ISFCTransition> _listCurrentTrans = new LList<ISFCTransition>();
		/// <summary>
		/// Stack holding the current segment index for each enclosing alternative branch; it
		/// supplies the digits of the prefix.
		/// </summary>
		private LList<int> _listBranches = new LList<int>();
		private LDictionary<ISFCTransition, string> _transitions = new LDictionary<ISFCTransition, string>();
		private LStringBuilder _sbErrors = new LStringBuilder();

		public SFCTransitionVars()
		{
		}

		/// <summary>
		/// Only the sign of iBranch matters, because the digits come from the branch stack. Stack
		/// [0, 1] gives 'Branch0_1__', and an empty stack gives 'Branch_'.
		/// </summary>
		private string GetBranchPrefix(int iBranch)
		{
			LStringBuilder sb = new LStringBuilder();
			if (iBranch >= 0)
			{
				sb.Append("Branch");

				foreach (int iBranchParent in _listBranches)
					sb.AppendFormat("{0:d}_", iBranchParent);

				sb.Append("_");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds the name from the prefix recorded for the transition, then the source, '__to__'
		/// and the target if known. Prefix 'Branch1__' with S1 and S2 gives 'Branch1__S1__to__S2'.
		/// </summary>
		private void SetTransVar(SFCTransition sfctrans, string stStepFrom, string stStepTo)
		{
			LStringBuilder sb = new LStringBuilder();
			string stBranch;
			if( _transitions.TryGetValue(sfctrans, out stBranch))
				sb.Append(stBranch);
			sb.Append(stStepFrom + "__to__");
			if (stStepTo != null)
				sb.Append(stStepTo);

			sfctrans.SetVariableName(sb.ToString());
		}

		public string ErrorSnippet
		{
			get
			{
				return _sbErrors.ToString();
			}
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			bool bParallel = sfcbranch.Parallel;
			LList<string> listParentStepsFrom = new LList<string>();
			LList<ISFCTransition> listParentCurrentTrans = new LList<ISFCTransition>();
			LList<string> listStepsFrom = new LList<string>();
			LList<ISFCTransition> listCurrentTrans = new LList<ISFCTransition>();
			string stStepFrom = null;
			// Position this branch's index takes in the stack when the branch is alternative.
			int iBranch = _listBranches.Count;

			// store objects
			if (!bParallel)
			{
				listParentStepsFrom.AddRange(_listStepFrom);
				listParentCurrentTrans.AddRange(_listCurrentTrans);
				_listBranches.Add(0);
			}
			if (_iTransBranch < 0)
				_iTransBranch = 0;

			for (int i = 0; i < sfcbranch.SegmentCount; ++i)
			{
				// init containers
				if (!bParallel)
				{
					_listStepFrom.Clear();
					_listCurrentTrans.Clear();
					_listStepFrom.AddRange(listParentStepsFrom);
					_listCurrentTrans.AddRange(listParentCurrentTrans);
					_iTransBranch = i;
					_listBranches[iBranch] = i;
				}

				// visit
				sfcbranch.GetSegment(i).Accept(this);

				// store list
				if (!bParallel)
				{
					listStepsFrom.AddRange(_listStepFrom);
					listCurrentTrans.AddRange(_listCurrentTrans);
				}
				else if (stStepFrom == null && _listStepFrom.Count > 0)
				{
					// take the last step of the first parallel segment that has steps
					stStepFrom = _listStepFrom[_listStepFrom.Count - 1];
				}
			}

			// restore objects
			if (!bParallel)
				_listBranches.RemoveAt(iBranch);
			// A parallel branch continues from the last step of the first segment that has steps.
			// An alternative branch merges the lists gathered from its segments. Example: step S1
			// followed by alternative segments holding T_a and T_b leaves both transitions waiting
			// with S1 as source, and the two lists have equal length when the next step arrives.
			if (stStepFrom != null)
			{
				// outcoming parallel transition(s)
				_listStepFrom.Clear();
				_listStepFrom.Add(stStepFrom);
			}
			else
			{
				// alternative transitions
				_listStepFrom.AddRange(listStepsFrom);
			}
			// alternative or parallel transitions
			_listCurrentTrans.AddRange(listCurrentTrans);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			_listCurrentTrans.Add(sfctrans);

			// The prefix is captured now, because _iTransBranch and the stack change before the
			// target step is seen. A provisional name without a target uses the first source step.
			_transitions[sfctrans] = GetBranchPrefix(_iTransBranch);

			if (_listStepFrom.Count > 0)
			{
				string stStepFrom = _listStepFrom[0];
				SetTransVar(sfctrans as SFCTransition, stStepFrom, null);
			}
			else
			{
				_sbErrors.Append(Common.GetErrorPragma("Error.TransitionNeedsStep", sfctrans.Id));
			}
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; ++i)
				sfcsegment.GetElement(i).Accept(this);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			string stStepTo = Common.GetIdentifier(sfcstep.Name);

			// transitions pending
			if (_listCurrentTrans.Count > 0 && _listCurrentTrans.Count == _listStepFrom.Count)
			{
				// Waiting transitions are named only when each one has a matching source step;
				// otherwise they keep their provisional name.
				for (int i = 0; i < _listCurrentTrans.Count; ++i)
				{
					string stStepFrom = _listStepFrom[i];

					SFCTransition sfctrans = _listCurrentTrans[i] as SFCTransition;
					SetTransVar(sfctrans, stStepFrom, stStepTo);
				}
			}

			// init
			_listCurrentTrans.Clear();
			_listStepFrom.Clear();

			// set steps
			_listStepFrom.Add(stStepTo);

			_iTransBranch = -1;
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			string stStepTo = Common.GetIdentifier(sfcjump.Name);

			// transitions pending
			if (_listCurrentTrans.Count > 0 && _listCurrentTrans.Count == _listStepFrom.Count)
			{
				for (int i = 0; i < _listCurrentTrans.Count; ++i)
				{
					string stStepFrom = _listStepFrom[i];

					SFCTransition sfctrans = _listCurrentTrans[i] as SFCTransition;
					SetTransVar(sfctrans, stStepFrom, stStepTo);
				}
			}

			// init
			_listCurrentTrans.Clear();
			_listStepFrom.Clear();

			// A jump clears the source steps, so a transition directly after it reports an error.
			_iTransBranch = -1;
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			sfcmacro.GetSegment().Accept(this);
		}

		#endregion
	}
}
