/*
 * Walks an SFC element tree with a visitor and renames text in transition and action-association
 * names. Renames follow the cross-reference rename operations keyed by each name's id. Every Visit
 * method calls its Process hook first and then visits children: segments visit their elements,
 * steps their action associations, branches their segments, and macros their single segment.
 * SFCRefactorRenamer overrides only the two Process hooks for named elements. It sets Modified
 * once any name text is written back.
 */
namespace PELTELOR.ElreVia.SFCObject {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ProjectCompare;
	using PELTELOR.ElreVia.Refactoring;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.LanguageModelUtilities;

	abstract class AbstractSFCRefactorer : ISFCElementVisitor
	{
		/// <summary>
		/// Maps a name id to its cross references. Each node in a collection maps to the operation
		/// applied at that node.
		/// </summary>
		protected IDictionary<long, ICrossRefCollection> _dict;
		protected bool _bModified;

		protected AbstractSFCRefactorer(IDictionary<long, ICrossRefCollection> dict)
		{
			_dict = dict;
		}

		public bool Modified
		{
			get { return _bModified; }
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			Process(sfcsegment);
			for(int i = 0; i < sfcsegment.ElementCount; ++i)
				sfcsegment.GetElement(i).Accept(this);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			Process(sfctrans);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			Process(sfcstep);
			for (int i = 0; i < sfcstep.ActionCount; ++i)
				sfcstep.GetActionAssociation(i).Accept(this);
		}

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			Process(sfcbranch);
			for (int i = 0; i < sfcbranch.SegmentCount; ++i)
				sfcbranch.GetSegment(i).Accept(this);
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			Process(sfcjump);
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			Process(sfcmacro);
			sfcmacro.GetSegment().Accept(this);
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			Process(sfcaa);
		}

		/// <summary>
		/// The empty hooks let a subclass override only the element kinds it changes.
		/// </summary>
		protected virtual void Process(ISFCSegment sfcsegment)
		{
		}

		protected virtual void Process(ISFCTransition sfctrans)
		{
		}

		protected virtual void Process(ISFCStep sfcstep)
		{
		}

		protected virtual void Process(ISFCBranch sfcbranch)
		{
		}

		protected virtual void Process(ISFCJump sfcjump)
		{
		}

		protected virtual void Process(ISFCMacro sfcmacro)
		{
		}

		protected virtual void Process(ISFCActionAssociation sfcaa)
		{
		}
	}

	class SFCRefactorRenamer : AbstractSFCRefactorer
	{
		internal SFCRefactorRenamer(IDictionary<long, ICrossRefCollection> dict) : base(dict)
		{
		}

		/// <summary>
		/// True only when the span lies inside the text and equals the expected text, ignoring
		/// case. Example: "a.Foo" with "foo", offset 2 and length 3 gives true. Length 4 runs past
		/// the end and gives false.
		/// </summary>
		private bool ChangeTextPossible(string stSourceText, string stExpectedText, short nPositionOffset, int nLength)
		{				
			if (stSourceText.Length >= nPositionOffset+nLength)
			{
				string stPart = stSourceText.Substring(nPositionOffset, nLength);
				return string.Equals(stPart, stExpectedText, StringComparison.OrdinalIgnoreCase);
			}
			return false;
		}

		/// <summary>
		/// Applies every rename operation recorded for lId to st and reports through bChanged
		/// whether any span was replaced. Text with no entry in _dict comes back unchanged.
		/// </summary>
		private string Change(long lId, string st, out bool bChanged)
		{
			string stRes = st;
			bChanged = false;
			ICrossRefCollection coll;
			if (_dict.TryGetValue(lId, out coll))
			{
				string stFQName;
				List<ICrossReferenceNode> nodes = new List<ICrossReferenceNode>();
				foreach (ICrossReferenceNode n in coll)
					nodes.Add(n);
				// Sorting by descending offset replaces later spans first, so the offsets of
				// earlier spans stay valid when lengths change. Example: in "X AND X", renaming X
				// to Long at offset 6 first leaves offset 0 correct.
				nodes.Sort((a, b) => b.PositionOffset.CompareTo(a.PositionOffset));
				foreach(ICrossReferenceNode node in nodes)
				{
					IRefactoringRenameOperation oper = coll[node] as IRefactoringRenameOperation;
					if (oper != null)
					{
						string stNew = oper.NewName;
						string stOld = oper.OldName;
						// Declaration references are never rewritten here.
						if (node.AccessInfo.Access != AccessFlag.Declaration)
						{
							if (node.MatchType.HasFlag(CrossReferenceMatchType.Full))
							{
								string szTemp = stRes;
								// check if this part was not already updated!
								if (ChangeTextPossible(szTemp, stOld, node.PositionOffset, node.Length))
								{
									szTemp = szTemp.Remove(node.PositionOffset, node.Length);
									stRes = szTemp.Insert(node.PositionOffset, stNew);
									bChanged = true;
								}
							}
							else if(node.MatchType.HasFlag(CrossReferenceMatchType.NamePart))
							{
								// A name-part match checks that the span already equals the new
								// name, then qualifies it. Example: span "Foo" with OrgName "Lib"
								// becomes "Lib.Foo".
								IIdentifierInfo idInfo = node.IdentifierInfo;
								if (idInfo != null && idInfo.Signature != null)
								{
									stFQName = idInfo.Signature.OrgName + "." + stNew;
									string szTemp = stRes;
									if (ChangeTextPossible(szTemp, stNew, node.PositionOffset, node.Length))
									{
										szTemp = szTemp.Remove(node.PositionOffset, node.Length);
										stRes = szTemp.Insert(node.PositionOffset, stFQName);
										bChanged = true;
									}
								}
							}
							else if (node.MatchType.HasFlag(CrossReferenceMatchType.ShadowConflict))
							{
								// A shadow conflict checks for the old name and replaces it with
								// the new name, qualified by the conflicting identifier's OrgName.
								IIdentifierInfo idInfo = node.ShadowConflictIdentifierInfo;
								if (idInfo != null && idInfo.Signature != null)
								{
									stFQName = idInfo.Signature.OrgName + "." + stNew;
									string szTemp = stRes;
									// check if this part was not already updated!
									if (ChangeTextPossible(szTemp, stOld, node.PositionOffset, node.Length))
									{
										szTemp = szTemp.Remove(node.PositionOffset, node.Length);
										stRes = szTemp.Insert(node.PositionOffset, stFQName);
										bChanged = true;
									}
								}
							}
						}
					}
				}
			}
			return stRes;
		}

		protected override void Process(ISFCTransition sfctrans)
		{
			bool bChanged;
			// The element is written only when a replacement happened, and Modified is then set.
			// Unchanged names leave the element untouched.
			string stNext = Change(sfctrans.Name.Id, sfctrans.Name.Value.Value, out bChanged);
			if (bChanged)
			{
				sfctrans.Name.Value.Value = stNext;
				_bModified = true;
			}
		}

		protected override void Process(ISFCActionAssociation sfcaa)
		{
			bool bChanged;
			string stNext = Change(sfcaa.Name.Id, sfcaa.Name.Value.Value, out bChanged);
			if (bChanged)
			{
				sfcaa.Name.Value.Value = stNext;
				_bModified = true;
			}
		}
	}
}
