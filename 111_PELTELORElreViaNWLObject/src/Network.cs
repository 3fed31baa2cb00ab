/*
 * Holds one network of a program body in two interchangeable forms and converts between them. The
 * graphical form is an ordered list of box trees and split-point operands. The textual form is a
 * list of IL statements. Editing a tree or split point clears the IL-valid flag, and editing an IL
 * line clears the FBD-valid flag. ActivateIL and ActivateFBD rebuild the other form only when its
 * flag is clear, and set both flags once a conversion succeeds. SetStatement adds trees built from
 * a parsed statement and then calls Normalize, which merges trees that feed each other and drops
 * split points whose value no earlier assignment produces.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// Summary description for Network.
	/// </summary>
	[TypeGuid("{D9A99D73-B633-47db-B876-A752ACB25871}")]
	[StorageVersion("3.3.0.0")]
	internal class Network: AbstractNWLItem,
						  INetworkWithIL,
						  INetwork4,
						  INetwork3,
						  INetwork2,
						  INetwork
	{
		/// <summary>
		/// Every field is set by its initializer, so a new network has empty strings, empty item,
		/// IL-line and connector lists, and all flags false.
		/// </summary>
		public Network ()
		{	
		}
		#region Persistent attributes
		/// <summary>Comment of the network</summary>
		[DefaultSerialization("Comment")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _stComment="";
		/// <summary>Title of the network</summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Title")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _stTitle="";
		/// <summary>Label of the network</summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Label")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string _stLabel="";
		/// <summary>List of Network items</summary>
		/// <remarks>BoxTree or SplitPoint</remarks>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		[DefaultSerialization("NetworkItems")]
		private LList<object> _networkItems=new LList<object>();
		/// <summary>List of ILLines</summary>
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ILLines")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private LList<IILStatement> _ilLines=new LList<IILStatement>();
		/// <summary>OutCommented flag</summary>
		[DefaultSerialization("OutCommented")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bOutCommented;
		/// <summary>ILActive flag</summary>
		[DefaultSerialization("ILActive")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.0.0")]
		private bool _bILActive;
		/// <summary>FBDValid flag</summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("FBDValid")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bFBDValid;
		/// <summary>ILValid flag</summary>
		[DefaultSerialization("ILValid")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bILValid;
		///<summary>List of connectors</summary>
		[DefaultSerialization("Connectors")]
		[StorageVersion("3.4.1.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageSaveAsNonGenericCollection("3.4.1.0-3.5.0.255")]
		private LList<IOperand> _connectors=new LList<IOperand>();
		#endregion
		#region Supplementary attributes
		/// <summary>
		/// Passed unchanged to every snippet provider this class creates, and also handed out
		/// through ImplObj.
		/// </summary>
		private INWLImplementationObject _implObj=null;
		/// <summary>
		/// The ILValid and FBDValid properties read and write these two fields rather than the
		/// persistent flags above; tree and split-point edits clear _bILValid2, and IL-line edits
		/// clear _bFBDValid2.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bFBDValid2;
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bILValid2;
		#endregion

		#region INetwork Members

		public INWLImplementationObject ImplObj
		{
			get
			{
				return _implObj;
			}
			set
			{
				_implObj = value;
			}
		}

		public string Comment
		{
			get
			{
				return _stComment;
			}
			set
			{
				_stComment = value;
			}
		}

		public string Title
		{
			get
			{
				return _stTitle;
			}
			set
			{
				_stTitle = value;
			}
		}

		public string Label
		{
			get
			{
				return _stLabel;
			}
			set
			{
				_stLabel = value;
			}
		}
		public bool OutCommented
		{
			get
			{
				return _bOutCommented;
			}
			set
			{
				_bOutCommented = value;
			}
		}

		/// <summary>
		/// Counts trees and split points together, because both kinds share one list.
		/// </summary>
		public int NetworkItemCount
		{
			get
			{
				return _networkItems.Count;
			}
		}

		/// <summary>
		/// Uses 'as', so a split point at index i yields null; callers rely on this null to tell
		/// the two kinds apart.
		/// </summary>
		public IBoxTree GetTree(int i)
		{
			return _networkItems[i] as IBoxTree;
		}

		/// <summary>
		/// Any change to the graphical items clears the IL-valid flag, so the next ActivateIL
		/// rebuilds the IL lines instead of reusing stale ones.
		/// </summary>
		public void SetTree(int i, IBoxTree ibt)
		{
			_networkItems[i] = ibt;
			_bILValid2=false;
		}

		/// <summary>
		/// Returns null when the item at i is a tree, which is how Normalize, SetStatement and
		/// CanConvertToIL find split points.
		/// </summary>
		public IOperand GetSplitPoint(int i)
		{
			return _networkItems[i] as IOperand;
		}

		public void SetSplitPoint(int i, IOperand iop)
		{
			_networkItems[i] = iop;
			_bILValid2 = false;
		}

		public void AppendTree(IBoxTree ibt)
		{
			_networkItems.Add(ibt);
			_bILValid2 = false;
		}

		public void InsertTree(int i, IBoxTree ibt)
		{
			_networkItems.Insert(i, ibt);
			_bILValid2 = false;
		}

		public void AppendSplitPoint(IOperand iop)
		{
			_networkItems.Add(iop);
			_bILValid2 = false;
		}

		public void InsertSplitPoint(int i, IOperand iop)
		{
			_networkItems.Insert(i, iop);
			_bILValid2 = false;
		}

		public void RemoveNetworkItem(int i)
		{
			_networkItems.RemoveAt(i);
			_bILValid2 = false;
		}

		public int GetCodeOffsetById(long id)
		{
			return 0;

		}

		/// <summary>
		/// Builds the text of the trees one after another into a single builder, beginning with the
		/// label line, so that offsets count from the start of the whole network.
		/// </summary>
		public long[] GetIdSetByCodeOffset(int iOffset)
		{
			LList<long> idList=new LList<long>();
			LStringBuilder code=new LStringBuilder();

			// The label always goes into the text; a colon is added only when the scanner's first
			// token is an identifier and the next token is of type NoIdentifier. A line break
			// follows either way.
			if (Label != null && Label != "")
			{
				IScanner scanner=SystemInstances.LanguageModelMgr.CreateScanner(Label, false, false, false, false);
				code.Append(Label);
				IToken token;
				if (scanner.GetNext(out token) == TokenType.Identifier)
				{
					if (scanner.GetNext(out token) == TokenType.NoIdentifier)
					{
						code.Append(":");
					}
				}
				code.Append("\r\n");
			}
			for (int iNetworkItem=0;iNetworkItem<NetworkItemCount;++iNetworkItem)
			{
				IBoxTree ibt=GetTree(iNetworkItem);
				if (ibt != null)
				{
					// Only the first tree, reached while idList is still empty, gets idList and
					// iOffset; after any id has been collected, later trees get null and -1.
					if (idList.Count>0)
					{
                        NWLLanguageSnippetProvider nlsp = new NWLLanguageSnippetProvider(code, ibt, null, -1, _implObj,
                            true, true, true, true, false, false);	
					}
					else
					{
                        NWLLanguageSnippetProvider nlsp = new NWLLanguageSnippetProvider(code, ibt, idList, iOffset, _implObj,
                            true, true, true, true, false, false);
					}
				}
			}
			return idList.ToArray();
		}

		/// <summary>
		/// Walks the whole network with an NWLItemFinder wrapped in an NWLItemVisitor and returns
		/// whatever item the finder recorded for the id.
		/// </summary>
		public INWLItem GetItemById(long id)
		{
			NWLItemFinder visitor=new NWLItemFinder(id);
			this.Accept(new NWLItemVisitor(visitor));
			return visitor.Item;
		}

		/// <summary>
		/// Returns false and adds nothing when the builder makes no tree from the statement;
		/// Normalize still runs in that case.
		/// </summary>
		public bool SetStatement(IStatement state, Guid guidObject)
		{
			NetworkBuilder nb=new NetworkBuilder(guidObject);
			state.AcceptVisitor(nb);
			if (nb.GetTree() == null)
			{
				Normalize();
				return false;
			}
			// The dependency check decides where the new tree goes. A tree that uses no
			// intermediate results is placed before the first split point. Otherwise, or when
			// there is no split point, it is appended at the end.
			BoxTreeDependencyChecker btdc=new BoxTreeDependencyChecker();
			int iSplitPoint=-1;
			nb.GetTree().Visit(btdc);
			if (!btdc.UseIntermediateResults)
			{
				for (int iNetworkItem=0;iNetworkItem<NetworkItemCount;++iNetworkItem)
				{
					if (GetSplitPoint(iNetworkItem) != null)
					{
						iSplitPoint = iNetworkItem;
						break;
					}
				}
			}
			if (iSplitPoint == -1)
			{
				this.AppendTree(nb.GetTree());
			}
			else
			{
				this.InsertTree(iSplitPoint, nb.GetTree());
			}
			// When the new tree is an assignment whose first target matches underscore, letter,
			// digit (for example "_x1"), a split point with the same expression is placed right
			// after the tree. That is either at the end or at iSplitPoint+1, since the tree itself
			// now sits at iSplitPoint.
			IBoxTreeAssign ibta=nb.GetTree() as IBoxTreeAssign;
			if (ibta != null)
			{
				string  stOut=ibta.Outputs.List[0].OperandExpr;
				// The first three characters are checked directly. Longer names such as "_A12"
				// also match, while "_12" or "A_1" do not.
				if (stOut.Length > 2 && stOut[0] == '_' && ((stOut[1] >='A' && stOut[1] <= 'Z') || 
					(stOut[1] >='a' && stOut[1] <= 'z')) &&
					(stOut[2] >= '0' && stOut[2] <= '9'))
				{
					IOperand iopOut=new Operand();
                    iopOut.OperandExpr = ibta.Outputs.List[0].OperandExpr;
					if (iSplitPoint == -1)
					{
						this.AppendSplitPoint(iopOut);
					}
					else
					{
						this.InsertSplitPoint(iSplitPoint+1, iopOut);
					}
				}
			}
			Normalize();
			return true;
		}

		public bool ILActive
		{
			get
			{
				return _bILActive;
			}
			set
			{
				_bILActive = value;
			}
		}

		public bool ILValid
		{
			get
			{
				return _bILValid2;
			}
			set
			{
				_bILValid2 = value;
			}
		}

		public bool FBDValid
		{
			get
			{
				return _bFBDValid2;
			}
			set
			{
				_bFBDValid2 = value;
			}
		}

		/// <summary>
		/// The IL lines are kept apart from the network items and are only rebuilt from them by
		/// ActivateIL.
		/// </summary>
		public int ILLineCount
		{
			get
			{
				return _ilLines.Count;
			}
		}

		public IILStatement GetILLine(int i)
		{
			return _ilLines[i];
		}

		/// <summary>
		/// Any IL edit clears the FBD-valid flag, so the next ActivateFBD rebuilds the trees from
		/// the lines.
		/// </summary>
		public void SetILLine(int i, IILStatement illine)
		{
			_ilLines[i] = illine;
			_bFBDValid2=false;
		}

		public void AppendILLine(IILStatement illine)
		{
			_ilLines.Add(illine);
			_bFBDValid2=false;
		}

		public void InsertILLine(int i, IILStatement illine)
		{
			_ilLines.Insert(i, illine);
			_bFBDValid2=false;
		}

		public void RemoveILLine(int i)
		{
			_ilLines.RemoveAt(i);
			_bFBDValid2=false;
		}
        public static readonly int MaximalNestingLevel = 300;
		/// <summary>
		/// Conversion is refused when any item is a split point, when the BoxTreeCanConvertIL
		/// visitor clears its Result for a tree, or when generating that tree's snippet reports a
		/// critical error or a broken element.
		/// </summary>
		private bool CanConvertToIL(Guid guidObject)
		{
			// One visitor instance is reused for all trees, and its Result is read after each
			// visit.
			BoxTreeCanConvertIL btci=new BoxTreeCanConvertIL(guidObject);
			for (int i=0;i<NetworkItemCount;++i)
			{
				if (GetSplitPoint(i)!=null)
				{
					return false;
				}
				GetTree(i).Visit(btci);
				if (!btci.Result)
				{
					return false;
				}
				LStringBuilder code=new LStringBuilder();
                NWLLanguageSnippetProvider nlsp = new NWLLanguageSnippetProvider(code, GetTree(i), null, -1, ImplObj,
                    false, true, true, true, false, false);	
				if (nlsp.CriticalError || nlsp.BrokenElement)
				{
					return false;
				}

			}
			return true;
		}

		/// <summary>
		/// If the IL lines are still valid, the mode is simply switched. Otherwise the lines are
		/// regenerated only when IL is not already active and every tree can be converted; if not,
		/// nothing changes.
		/// </summary>
		public void ActivateIL(Guid guidObject)
		{
			if (_bILValid2)
			{
				_bILActive = true;
				return;
			}
			if (!_bILActive && CanConvertToIL(guidObject))
			{
				// The old lines are discarded first, and then each tree is converted in item order
				// with a fresh converter bound to this network.
				_ilLines.Clear();
				for (int iNetworkItem=0;iNetworkItem<NetworkItemCount;++iNetworkItem)
				{
					BoxTreeILConverter ilc=new BoxTreeILConverter(this);
					if (GetTree(iNetworkItem) != null)
					{
						GetTree(iNetworkItem).Visit(ilc);
					}
				}
				// Both flags are set only after all trees are converted, so the graphical and IL
				// forms are marked as matching each other.
				_bILValid2 = true;
				_bFBDValid2 = true;
				_bILActive = true;
			}
		}

		/// <summary>
		/// Turns an IL operand into a subtree. If the operand names an output of a box tree at or
		/// after iStartIndex, that box is taken out of the item list and returned, so it is nested
		/// instead of left standalone. Otherwise a new operand leaf is returned.
		/// </summary>
		private IBoxTree GetOperand(IOperand iop, int iStartIndex)
		{
			if (iop != null && iop.OperandExpr != null)
			{
				for (int iNetworkItem=iStartIndex;iNetworkItem<NetworkItemCount;++iNetworkItem)
				{
					IBoxTreeBox ibtb=GetTree(iNetworkItem) as IBoxTreeBox;
					if (ibtb != null)
					{
						string[] stNames=ibtb.OutputParams.Names;
						string stName;
						// Outputs of an instance call are addressed as "INSTANCE.OUTPUT". For a
						// New call the box type is used as the prefix instead. The comparison
						// ignores case.
						if (ibtb.CallType == Operator.New)
						{
							stName = ibtb.BoxType.ToUpperInvariant() + ".";
						}
						else
						{
							stName = ibtb.Instance.OperandExpr.ToUpperInvariant() + ".";
						}

						for (int i=0;i<stNames.Length;++i)
						{
							// Example: box instance "Timer1" with outputs Q and ET, operand
							// "timer1.et". The prefix is "TIMER1.", the match is at i=1, output
							// slot 1 is replaced by null, and the box is removed from the list and
							// returned.
							if (iop.OperandExpr.ToUpperInvariant() == stName + stNames[i].ToUpperInvariant())
							{
								// Inserting null at i and then removing i+1 replaces slot i with
								// null, which marks that output as feeding the parent tree rather
								// than a variable.
								ibtb.Outputs.InsertOutputItem(i, null);
								ibtb.Outputs.RemoveOutputItem(i+1);
								RemoveNetworkItem(iNetworkItem);
								return ibtb;
							}
						}
						// When the operand starts with the box prefix but names no known output,
						// the remainder becomes a new first output parameter, typed like the
						// operand, with a null slot.
						if (iop.OperandExpr.ToUpperInvariant().IndexOf(stName) == 0)
						{
							ibtb.OutputParams.InsertParam(0, iop.OperandExpr.Substring(stName.Length), iop.Type);
							ibtb.Outputs.InsertOutputItem(0, null);
							RemoveNetworkItem(iNetworkItem);
							return ibtb;
						}
					}
				}
				IBoxTreeOperand ibto = new BoxTreeOperand();
				ibto.Operand.OperandExpr = iop.OperandExpr;
				ibto.Operand.Comment = iop.Comment;
				return ibto;
			}
			// A null operand or null expression gives a "???" placeholder leaf.
			IBoxTreeOperand ibtoUnknown=new BoxTreeOperand();
			ibtoUnknown.Operand.OperandExpr = "???";
			return ibtoUnknown;
		}

		/// <summary>
		/// If the trees are still valid, the mode is simply switched. Otherwise the IL lines are
		/// parsed into new trees that are appended after the existing items. On success the old
		/// items are dropped; on any error the new ones are dropped, and IL stays active.
		/// </summary>
		public void ActivateFBD(Guid guidObject)
		{
			if (_bFBDValid2)
			{
				_bILActive = false;
				return;
			}
			if (_bILActive)
			{
				// ibtActTree is the tree being built for the current IL accumulator. parStack
				// holds boxes whose operand list opened a parenthesis.
				IBoxTree ibtActTree=null;
				LList<IBoxTreeBox> parStack=new LList<IBoxTreeBox>();
				// Every item from iBegin onward was created in this pass. GetOperand and the
				// postfix merge search only that range, so the old trees are never consumed.
				int iBegin=_networkItems.Count;
				bool bError=false;
				for (int iLine=0;iLine<this.ILLineCount;++iLine)
				{
					IILStatement ill=this.GetILLine(iLine);
					if (Common.IsEmptyStatement(ill))
					{
						continue;
					}
					string stOperator=ill.Operator.Trim().ToUpperInvariant();
					// A load ends the previous expression: the pending tree, if any, becomes an
					// item of its own, and a new tree is started from the operand.
					if (stOperator == "LD" || stOperator == "LDN")
					{
						if (ibtActTree != null)
						{
							this.AppendTree(ibtActTree);
						}
						ibtActTree = GetOperand(ill.Operand, iBegin);
						if (stOperator == "LDN")
						{
							(ibtActTree.Flags as IFlags2).Negation2 = true;
						}
					}
					else
					{
						// Store, set/reset, jump and return operators all become targets of one
						// assignment tree, so several stores after one load share a single
						// assignment with several outputs.
						if (stOperator == "ST" || stOperator == "S"  || 
							stOperator == "R" || stOperator == "STN" ||
							stOperator == "JMP" || stOperator == "JMPC" ||
							stOperator == "JMPCN"	|| stOperator == "RET" ||
							stOperator == "RETC" || stOperator == "RETCN")
							
						{
							// Unconditional JMP and RET flush the pending tree and assign from a
							// constant TRUE of type BOOL instead.
							if (stOperator == "JMP" || stOperator == "RET")
							{
								if (ibtActTree != null)
								{
									this.AppendTree(ibtActTree);
								}
								IBoxTreeOperand ibtoTruFalse=new BoxTreeOperand();
								ibtoTruFalse.Operand.OperandExpr = "TRUE";
								ibtoTruFalse.Operand.Type = "BOOL";
								ibtActTree = ibtoTruFalse;
							}
							// A store with nothing loaded still gets a BOOL "???" source, so that
							// an assignment can be built.
							if (ibtActTree == null)
							{
								IBoxTreeOperand ibtoUnknown=new BoxTreeOperand();
								ibtoUnknown.Operand.OperandExpr = "???";
								ibtoUnknown.Operand.Type = "BOOL";
								ibtActTree = ibtoUnknown;

							}
							IBoxTreeAssign ibta = ibtActTree as IBoxTreeAssign;
							if (ibta== null)
							{
								ibta = new BoxTreeAssign();
								ibta.RValue = ibtActTree;
								ibtActTree = ibta;
							}
							
							// The target is cloned so that flag changes do not touch the IL line's
							// operand. Trigger, reset, jump and return flags are cleared before
							// the operator sets its own.
							IOperand iopOut = (IOperand)((GenericObject2)ill.Operand).Clone();
                            IFlags2 f2=iopOut.Flags as IFlags2;
                            f2.Ftrig = false;
                            f2.Rtrig = false;
                            f2.Reset = false;
                            f2.Jump = false;
                            f2.Return = false;
							if (stOperator == "S")
							{
                                f2.Set2 = true;
							}
							else if (stOperator == "R")
							{
                                f2.Reset = true;
							}
							else if (stOperator == "STN")
							{
                                f2.Negation2 = true;
							}
							else if (stOperator == "JMP" || stOperator=="JMPC" || stOperator=="JMPCN")
							{
                                // For example, "JMPCN lbl" sets Jump and Negation2, while "JMPC
                                // lbl" sets Jump and clears Negation2.
                                f2.Jump = true;
                                f2.Negation2 = (stOperator == "JMPCN");
							}
							else if (stOperator == "RET" || stOperator=="RETC" || stOperator=="RETCN")
							{
                                f2.Return = true;
                                f2.Negation2 = (stOperator == "RETCN");
							}
							ibta.Outputs.AppendOutputItem(iopOut);
						}
							
						else if (stOperator == "CAL")
						{
							// CAL flushes the pending tree and starts a box for the call.
							if (ibtActTree != null)
							{
								this.AppendTree(ibtActTree);
							}
							IBoxTreeBox ibtbCAL = new BoxTreeBox();
							ibtbCAL.BoxType = ill.Operand.Type;
							// boxType is the upper-cased operand text before its last dot. It is
							// used to decide the call kind and to look the identifier up.
							string boxType = ill.Operand.OperandExpr.ToUpperInvariant();
							int dotIndex = boxType.LastIndexOf('.');
							if (dotIndex != -1)
								boxType = boxType.Substring(0, dotIndex);
							// Three kinds of call. An empty operand type gives a Call named by the
							// operand. A type equal to boxType gives a New call. Any other type
							// gives an instance call, with the operand as the instance.
							if (ill.Operand.Type.Length == 0)
							{
								ibtbCAL.Instance.OperandExpr = null;
								ibtbCAL.BoxType = ill.Operand.OperandExpr;
								ibtbCAL.CallType = Operator.Call;
                                ((INWLItem)ibtbCAL).Id = ((INWLItem)ill.Operand).Id;
							}
								// New
							else if (ill.Operand.Type == boxType)
							{
								ibtbCAL.Instance.OperandExpr = null;
								ibtbCAL.BoxType = ill.Operand.OperandExpr;
								ibtbCAL.CallType = Operator.New;
							    ((INWLItem)ibtbCAL).Id = ((INWLItem)ill.Operand).Id;
							}
							else
							{
								ibtbCAL.Instance.OperandExpr = ill.Operand.OperandExpr;
								ibtbCAL.Instance.Comment = ill.Operand.Comment;
								ibtbCAL.CallType = Operator.Name;
							    ((INWLItem)ibtbCAL.Instance).Id = ((INWLItem)ill.Operand).Id;



							}
							// add parameters:
							ISignature sig;
							IPreCompileContext ctxt;
							// Parameters are filled in only when a precompile context exists and
							// the identifier resolves to a function block type with a global
							// signature. Otherwise the box has no parameters yet.
							SystemInstances.LanguageModelMgr.FindSignature(guidObject, out ctxt);
							if (ctxt != null)
							{
								IPrecompileScope psc=ctxt.CreatePrecompileScope(Guid.Empty);
								IIdentifierInfo[] identifierInfo = ctxt.GetIdentifierInfo(guidObject, boxType);
								if (identifierInfo != null && identifierInfo.Length > 0 && identifierInfo[0].Type != null && 
									identifierInfo[0].Type.Class == TypeClass.FB)
								{
									sig=psc.FindSignatureGlobal(identifierInfo[0].Type.ToString().ToUpperInvariant());
									if (sig != null)
									{
										// For a dotted instance call whose signature is of POU
										// type Name, the text after the last dot moves from the
										// instance to the box type. For example, "fb1.M" gives
										// instance "fb1", box type plus ".M", and call type Call.
										if (ibtbCAL.CallType == Operator.Name && sig.POUType == Operator.Name && dotIndex != -1)
										{
										// move the last part of the name to BoxType
											ibtbCAL.Instance.OperandExpr = ill.Operand.OperandExpr.Substring(0, dotIndex);
											ibtbCAL.BoxType += ill.Operand.OperandExpr.Substring(dotIndex); 
							
											ibtbCAL.CallType = Operator.Call;
										}
										// Each input and output of the signature gets a parameter
										// and an empty placeholder, so later ":=" and "=>" lines
										// can fill slots by name.
										IVariable[] inputs=sig.AllInputs;
										IVariable[] outputs=sig.Outputs;
										for (int inputIndex=0;inputIndex<inputs.Length;++inputIndex)
										{
											IVariable var=inputs[inputIndex];
											ibtbCAL.InputParams.AppendParam(var.OrgName, var.Type.ToString());
											IBoxTreeOperand ibto=new BoxTreeOperand();
											ibto.Operand.OperandExpr = "";
											ibtbCAL.AppendInputItem(ibto);
										}
										for (int outputIndex=0;outputIndex<outputs.Length;++outputIndex)
										{
											IVariable var=outputs[outputIndex];				
											ibtbCAL.OutputParams.AppendParam(var.OrgName, var.Type.ToString());

											IOperand iop=new Operand();
											iop.OperandExpr = "";
											ibtbCAL.Outputs.AppendOutputItem(iop);
										}

									}
								}
							}
							ibtActTree = ibtbCAL;
						}
						else if (ill.PreFix == ":=")
						{
							// An assignment to an input requires a box as the current tree.
							// Without one, parsing stops with an error.
							IBoxTreeBox ibtb=ibtActTree as IBoxTreeBox;
							if (ibtb != null)
							{
								IBoxTreeOperand ibto=new BoxTreeOperand();
								ibto.Operand.OperandExpr = ill.Operand.OperandExpr;
								ibto.Operand.Comment = ill.Operand.Comment;
								string[] stInputNames=ibtb.InputParams.Names;
								string stOpName=stOperator;
								bool   bInserted=false;
								// The upper-cased operator is matched against the input names in
								// upper case, and the first match has its subtree replaced.
								for (int i=0;i<stInputNames.Length;++i)
								{
									if (stInputNames[i].ToUpperInvariant() == stOpName)
									{
										ibtb.SetInputTree(i, ibto);
										bInserted = true;
										break;
									}
								}
								if (!bInserted)
								{
									// An unknown input is added as a BOOL parameter. EN goes in
									// front of the inputs, and every other name goes at the end.
									if (stOperator == "EN")
									{
										ibtb.InputParams.InsertParam(0, "EN", "BOOL");
										ibtb.InsertInputItem(0, ibto);
									}
									else
									{
										ibtb.InputParams.AppendParam(stOpName, "BOOL");
										ibtb.AppendInputItem(ibto);
									}
								}
							}
							else
							{
								bError = true;
								break;
							}
						}
						else if (ill.PreFix == "=>")
						{
							IBoxTreeBox ibtb=ibtActTree as IBoxTreeBox;
							if (ibtb != null)
							{
								IOperand iop=new Operand();
								iop.OperandExpr = ill.Operand.OperandExpr;
								iop.Comment = ill.Operand.Comment;
								// An output binding replaces the slot of the named output. An
								// unknown name adds a BOOL output at the end.
								string[] stOutputNames=ibtb.OutputParams.Names;
								string stOpName=stOperator;
								bool   bInserted=false;
								for (int i=0;i<stOutputNames.Length;++i)
								{
									if (stOutputNames[i].ToUpperInvariant() == stOpName)
									{
										ibtb.Outputs.InsertOutputItem(i, iop);
										ibtb.Outputs.RemoveOutputItem(i+1);
										bInserted = true;
										break;
									}
								}
								if (!bInserted)
								{
									ibtb.OutputParams.AppendParam(stOpName, "BOOL");
									ibtb.Outputs.AppendOutputItem(iop);
								}
							}
							else
							{
								bError = true;
								break;
							}
						}
						else if (ill.PreFix == ")")
						{
							// A closing parenthesis pops the box that opened it. The tree built
							// inside becomes that box's next input, and the box becomes current
							// again. An empty stack is an error.
							int iParCount=parStack.Count;
							if (iParCount > 0)
							{
								IBoxTreeBox ibtb=parStack[iParCount-1] as IBoxTreeBox;
								if (ibtb != null)
								{
									ibtb.AppendInputItem(ibtActTree);
									ibtActTree = ibtb;
								}
								else
								{
									ibtActTree = null;
									bError = true;
									break;
								}
								parStack.RemoveAt(iParCount-1);
							}
							else
							{
								bError = true;
								break;
							}
						}
						else if (stOperator == string.Empty)
						{
							// A line with an operand but no operator adds that operand as the next
							// input of the current box.
							IBoxTreeBox ibt=ibtActTree as IBoxTreeBox;
							if (ibt != null)
							{
								IBoxTree ibtParam=GetOperand(ill.Operand, iBegin);

								ibt.AppendInputItem(ibtParam);
							}
							else
							{
								bError = true;
								break;
							}
						}
						else if (stOperator != null && stOperator.Length >0)
						{
							// Any other operator opens a new box, with the current tree as its
							// first input.
							IBoxTreeBox ibt=new BoxTreeBox();
							bool bNegation=false;
							bool bActBoxTreeEmpty=false;
							if (ibtActTree==null)
								bActBoxTreeEmpty=true;
							ibt.BoxType = stOperator;
							// ANDN, ORN and XORN become AND, OR and XOR boxes. The negation is
							// placed on the operand added below.
							string stOperatorName=stOperator.ToUpperInvariant().Trim();
							if (stOperatorName=="ANDN")
							{
								bNegation = true;
								ibt.BoxType = "AND";
							}
							if (stOperatorName=="ORN")
							{
								bNegation = true;
								ibt.BoxType = "OR";
							}
							if (stOperatorName=="XORN")
							{								
								bNegation = true;
								ibt.BoxType = "XOR";
							}
							ibt.Instance.OperandExpr = null;
                            ((INWLItem)ibt).Id = ((INWLItem)ill).Id;
							if (ibtActTree != null)
							{
								ibt.AppendInputItem(ibtActTree);
							}
							ISignature sig;
							IPreCompileContext ctxt;
							// Only a function or function block signature supplies parameters. The
							// context's return value and the created scope are not used further
							// here.
							SystemInstances.LanguageModelMgr.FindSignature(guidObject, out ctxt);
							if (ctxt != null)
							{
								ctxt.CreatePrecompileScope(Guid.Empty);
								IIdentifierInfo[] iis = ctxt.GetIdentifierInfo(guidObject, stOperator);
								

								if (iis != null && iis.Length > 0 && iis[0].Signature != null)
								{
									if (iis[0].Signature.POUType == Operator.Function ||
										iis[0].Signature.POUType == Operator.FunctionBlock)
									{
										sig=iis[0].Signature;
										ibt.CallType = sig.POUType;
										IVariable[] vars =sig.Inputs;
										IVariable[] output = sig.Outputs;
										for (int varIndex=0; varIndex < vars.Length; ++varIndex)
										{
											IVariable var=vars[varIndex];
											ibt.InputParams.AppendParam(var.OrgName, var.Type.ToString());
										}
										for (int outIndex=0;outIndex<output.Length;++outIndex)
										{
											IVariable var=output[outIndex];
											// A first output named like the box type is the
											// function's return value. It gets an empty parameter
											// name.
											if (outIndex == 0 && string.Equals(var.OrgName, ibt.BoxType, StringComparison.OrdinalIgnoreCase))
											{
												// first return value
												ibt.OutputParams.AppendParam("", var.Type.ToString());
											}
											else
											{
												ibt.OutputParams.AppendParam(var.OrgName, var.Type.ToString());
											}
										}
										// With more than one output, slot 0 stays null because the
										// return value flows up the tree, and each further output
										// gets an empty operand. With zero or one output, no slot
										// is added.
										int iOutputCount=ibt.OutputParams.Names.Length;
										if (iOutputCount > 1)
										{
											ibt.Outputs.AppendOutputItem(null);
											for (int iOutput=1;iOutput<iOutputCount;++iOutput)
											{
												IOperand op=new Operand();
												op.OperandExpr = "";
												ibt.Outputs.AppendOutputItem(op);
											}
										}
									}
								}

							}
							if (ill.Operand.OperandExpr != null && ill.Operand.OperandExpr.Trim() != "")
							{
								// "(" after the operator pushes the box, and the operand starts a
								// nested expression. Otherwise the operand becomes the box's next
								// input right away.
								IBoxTree ibtOp=GetOperand(ill.Operand, iBegin);
								(ibtOp.Flags as IFlags2).Negation2 = bNegation;
								if (ill.PreFix == "(")
								{
									// parenthesis begin
									parStack.Add(ibt);
									ibtActTree = ibtOp;
								}
								else
								{
									ibt.AppendInputItem(ibtOp);
									ibtActTree = ibt;
								}
							}
							else
							{
								// With no operand, the box takes over as the current tree, holding
								// only the previous tree if there was one.
								ibtActTree = ibt;
							}
							if (ibt.InputItemList.Length > 0)
							{
								// dont allow an operator with only 1 input
								if (bActBoxTreeEmpty)
								{
									bError = true;
									break;
								}							
							}
						}
					}


					// A closing postfix on an instance box gathers the loose trees of this pass
					// that belong to it. Assignments to its inputs are merged in first, and then
					// boxes whose outputs it reads.
					if (ill.PostFix == ")" || ill.PostFix == "()")
					{
						IBoxTreeBox ibtb=ibtActTree as IBoxTreeBox;
						if (ibtb != null && ibtb.Instance.OperandExpr != null)
						{
							string stPrefix;
							if (ibtb.CallType == Operator.New)
							{
								stPrefix = ibtb.BoxType + ".";
							}
							else
							{
								stPrefix = ibtb.Instance.OperandExpr + ".";
							}
							string[] stPars=ibtb.InputParams.Names;
							// Scanned from the end, so removing an item does not shift the items
							// still to be checked.
							for (int iNetworkItem=NetworkItemCount-1;iNetworkItem>=iBegin;--iNetworkItem)
							{
								bool bFound=false;
								IBoxTreeAssign ibta=GetTree(iNetworkItem) as IBoxTreeAssign;
								if (ibta != null)
								{
									IOperand[] iops=ibta.Outputs.List;
									if (iops.Length == 1)
									{
										string stOut=iops[0].OperandExpr.ToUpperInvariant();
										for (int par=0;par<stPars.Length;++par)
										{
											// Example: prefix "fb1." and input IN. A lone
											// assignment to "FB1.IN" moves its source into input
											// IN, and the assignment is removed.
											if ((stPrefix+stPars[par]).ToUpperInvariant()==stOut)
											{
												ibtb.SetInputTree(par, ibta.RValue);
												RemoveNetworkItem(iNetworkItem);
												bFound = true;
												break;
											}
										}
										if (!bFound)
										{
											// A target that only starts with the prefix becomes a
											// new first input, named by the rest of the target and
											// typed like it.
											if (stOut.IndexOf(stPrefix.ToUpperInvariant()) == 0)
											{
												ibtb.InsertInputItem(0, ibta.RValue);
												RemoveNetworkItem(iNetworkItem);
												ibtb.InputParams.InsertParam(0, stOut.Substring(stPrefix.Length), iops[0].Type);
												break;
											}
										}
									}							
								}

							}
							for (int iNetworkItem=NetworkItemCount-1;iNetworkItem>=iBegin;--iNetworkItem)
							{
								IBoxTreeBox ibtbOut=GetTree(iNetworkItem) as IBoxTreeBox;
								if (ibtbOut != null)
								{
									string[] stOutPars=ibtbOut.OutputParams.Names;
									string stInPrefix;
									if (ibtbOut.CallType == Operator.New)
									{
										stInPrefix = ibtbOut.BoxType + ".";
									}
									else
									{
										stInPrefix = ibtbOut.Instance.OperandExpr + ".";
									}
									// Any operand input that names "INSTANCE.OUTPUT" of another
									// new box is replaced by that box. The box's output slot is
									// set to null, and the box is removed as a separate item.
									IBoxTree[] ibtTreeList=ibtb.InputItemList;
									for (int i=0;i<ibtTreeList.Length;++i)
									{
										IBoxTreeOperand ibto=ibtTreeList[i] as IBoxTreeOperand;
										if (ibto != null && ibto.Operand.OperandExpr != null)
										{
											for (int par=0;par<stOutPars.Length;++par)
											{
												if (ibto.Operand.OperandExpr.ToUpperInvariant() ==
													(stInPrefix+stOutPars[par]).ToUpperInvariant())
												{
													ibtb.SetInputTree(i, ibtbOut);
													ibtbOut.Outputs.InsertOutputItem(par, null);
													ibtbOut.Outputs.RemoveOutputItem(par+1);

													RemoveNetworkItem(iNetworkItem);

													break;
												}

											}
										}		
									}
								}					
							}	
						}
					}


					if (bError)
					{
						break;
					}
				}
				// The whole IL is rendered once more, and any occurrence of "error" in the text
				// makes the conversion fail.
				LStringBuilder stringBuilder=new LStringBuilder();
				GetImplementationSnippetFromIL(stringBuilder, true, true);
				string stringBuilder2 = stringBuilder.ToString();
				if (stringBuilder2.Contains("error"))
				{
					bError = true;
				}

				// The last pending tree is kept only on success. On error it is left out with the
				// rest.
				if (ibtActTree != null && !bError)
				{
					this.AppendTree(ibtActTree);
				}
				if (bError)
				{
					// On error, only the items added in this pass are removed, so the network
					// keeps its old trees and stays in IL mode.
					_networkItems.RemoveRange(iBegin, _networkItems.Count - iBegin);
					return;
				}
				// On success, the old trees before iBegin are dropped. The new trees move to the
				// front, and both forms are marked valid.
				_networkItems.RemoveRange(0, iBegin);
				_bILActive = false;
				_bFBDValid2 = true;
				_bILValid2 = true;
			}
		}

        /// <summary>
        /// Renders the IL with a stop line of -1.
        /// </summary>
        public void GetImplementationSnippetFromIL(LStringBuilder stringBuilder, bool bPositionPragmas, bool bImplicitVars)
        {
            GetImplementationSnippetFromIL(stringBuilder, -1, bPositionPragmas, bImplicitVars);
        }

        public void GetImplementationSnippetFromIL(LStringBuilder stringBuilder, int iLineNum,
            bool bPositionPragmas, bool bImplicitVars)
		{
            // The provider reads the IL lines from this network and writes into the caller's
            // builder. StopLine is set before GenerateSnippet runs.
            ILLanguageSnippetProvider ilnsp = new ILLanguageSnippetProvider(stringBuilder, this, _implObj, 
                bPositionPragmas, bImplicitVars);
            ilnsp.StopLine = iLineNum;
			ilnsp.GenerateSnippet();
		}
		#endregion

		/// <summary>
		/// Simplifies the item list in three passes. A trailing assignment that just copies a box
		/// output is folded into that box. The optimizer is run over each tree. Split points that
		/// no earlier assignment writes are removed.
		/// </summary>
		private void Normalize()
		{
			if (NetworkItemCount == 0)
				return;

			// Example: the last item is "x := fb1.Q", and a box with instance "fb1" has outputs Q
			// and ET. The Q slot gets expression "x", and the trailing assignment is removed. Only
			// the first match is folded, and the method returns right away.
			IBoxTreeAssign ibta1=GetTree(NetworkItemCount-1) as IBoxTreeAssign;
			if (ibta1 != null)
			{
				IBoxTreeOperand rvalue = ibta1.RValue as IBoxTreeOperand;
				if (rvalue != null)
				{
					for (int i=0;i<NetworkItemCount;++i)
					{
						// A box may be the item itself or the right-hand side of an assignment
						// item, and both are searched.
						IBoxTreeBox ibtb=GetTree(i) as IBoxTreeBox;
						if (ibtb == null)
						{
							IBoxTreeAssign ibta=GetTree(i) as IBoxTreeAssign;
							if (ibta != null)
							{
								ibtb = ibta.RValue as IBoxTreeBox;
							}
						}
						if (ibtb != null && ibtb.Instance != null && ibtb.Instance.OperandExpr != null && ibtb.OutputParams.Names.Length > 0)
						{
							string [] outputParams=ibtb.OutputParams.Names;
							for (int outputParam=0;outputParam<outputParams.Length;++outputParam)
							{
								string stOp=ibtb.Instance.OperandExpr+"."+outputParams[outputParam];
								stOp = stOp.ToUpperInvariant();
								if (stOp == rvalue.Operand.OperandExpr.ToUpperInvariant())
								{
									if (ibtb.Outputs.List.Length > outputParam)
									{
										// A null slot means that output already feeds a tree, so
										// it cannot take the variable.
										if (ibtb.Outputs.List[outputParam] != null)
										{
											ibtb.Outputs.List[outputParam].OperandExpr = ibta1.Outputs.List[0].OperandExpr;
											RemoveNetworkItem(NetworkItemCount-1);
											return;
										}
									}
								}
							}
						}
					}
				}
			}
			// operandExprs is built alongside the loop. Entry i holds "INSTANCE.FIRSTOUTPUT" in
			// upper case for an instance box and null otherwise, so the optimizer sees the entries
			// for the items visited so far.
			LList<string> operandExprs=new LList<string>();
			for (int i=0;i<NetworkItemCount;++i)
			{
				IBoxTreeBox ibtb = GetTree(i) as IBoxTreeBox;
				if (ibtb != null && ibtb.Instance != null && ibtb.Instance.OperandExpr != null && ibtb.OutputParams.Names.Length > 0)
				{
					operandExprs.Add((ibtb.Instance.OperandExpr+"."+ibtb.OutputParams.Names[0]).ToUpperInvariant());
				}
				else
				{
					operandExprs.Add(null);
				}
				
				if (GetTree(i) != null)
				{
					int iCount=NetworkItemCount;
					// The optimizer gets this network and can remove items. iCount records the
					// count before the visit, so the loop index can be corrected afterwards.
					BoxTreeOptimizer bto=new BoxTreeOptimizer(operandExprs, this); 

					GetTree(i).Visit(bto);
					// Moves i back by the number of items removed. For example, with 5 items
					// before and 4 after, i=2 becomes 1, and the loop's ++ visits index 2 again,
					// which now holds the next item.
					i = i - (iCount - NetworkItemCount);


				}

			}
			// Runs backwards so removals do not skip items. A split point stays only if an earlier
			// assignment's first target has exactly the same expression; case matters here.
			for (int iNetworkItem=NetworkItemCount-1;iNetworkItem>=0;--iNetworkItem)
			{
				IOperand iop=GetSplitPoint(iNetworkItem);
				if (iop != null)
				{
					bool bIsIntermediateResult=false;
					for (int j=iNetworkItem-1;j>=0;--j)
					{
						IBoxTreeAssign ibta=GetTree(j) as IBoxTreeAssign;
						if (ibta != null)
						{
							IOperand[] iops=ibta.Outputs.List;
							if (iops.Length > 0 && iops[0] != null && iops[0].OperandExpr == iop.OperandExpr)
							{
								bIsIntermediateResult = true;
								break;
							}
						}
					}
					if (!bIsIntermediateResult)
					{
						RemoveNetworkItem(iNetworkItem);
					}
				}
			}
		}

		/// <summary>
		/// Works like the overload without an item when the item is a network. The loop bound comes
		/// from that item's count, while the trees are read from this network.
		/// </summary>
		public long[] GetIdSetByCodeOffset(INWLItem inwlitem, int iOffset)
		{
			LList<long> idList=new LList<long>();
			long[] longvalue;
			LStringBuilder code=new LStringBuilder();

			IOperand networkstuctitem = null;
 
			if (Label != null && Label != "")
			{
				IScanner scanner=SystemInstances.LanguageModelMgr.CreateScanner(Label, false, false, false, false);
				code.Append(Label);
				IToken token;
				if (scanner.GetNext(out token) == TokenType.Identifier)
				{
					if (scanner.GetNext(out token) == TokenType.NoIdentifier)
					{
						code.Append(":");
					}
				}
				code.Append("\r\n");
			}
			if (inwlitem is INetwork)
			{
				for (int iNetworkItem=0;iNetworkItem<((inwlitem as INetwork)).NetworkItemCount;++iNetworkItem)
				{
					IBoxTree ibt=GetTree(iNetworkItem);
					if (ibt != null)
					{
						if (idList.Count>0)
						{
							NWLLanguageSnippetProvider nlsp = new NWLLanguageSnippetProvider(code, ibt, null, -1, _implObj,
								true, true, true, true, false, false);	
						}
						else
						{
							NWLLanguageSnippetProvider nlsp = new NWLLanguageSnippetProvider(code, ibt, idList, iOffset, _implObj,
								true, true, true, true, false, false);
						}
					}
				}
				return idList.ToArray();
			}
			else if (inwlitem is IBoxTreeAssign)
			{
				// For an assignment, the id of its first target is returned. If it has no target,
				// or the first one is null, the assignment's own id is used.
				if (((inwlitem as IBoxTreeAssign)).Outputs.List.Length > 0)
					networkstuctitem = ((inwlitem as IBoxTreeAssign)).Outputs.List[0];

				if (networkstuctitem != null)
				{
					longvalue = new long[] { ((INWLItem)networkstuctitem).Id };
					return longvalue;
				}
			}
			// Any other item, or an assignment without a usable target, gives a one-element array
			// holding the item's own id.
			longvalue = new long[] { inwlitem.Id };
			return longvalue;
		}

		/// <summary>
		/// Hands the visitor this network through its INetwork overload. GetItemById depends on
		/// this to start its search.
		/// </summary>
		public void Accept(INWLItemVisitor visitor)
		{
			visitor.Visit((INetwork)this);
		}
    }
}
