/*
 * Writes IEC 61131-3 style implicit variable declarations for a box-tree network into a
 * caller-owned LStringBuilder. The constructor classifies the owner as an action, transition,
 * method, property accessor or function, then visits the tree. The visit methods append hidden
 * declarations: R_TRIG or F_TRIG instances for edge flags, __LAZY variables for EN without ENO,
 * demultiplexer inputs and parallel branches, and BOOL variables for ENO. The "VAR" header is
 * written only before the first declaration. The bFirst flag is passed in and written back, so
 * several networks can share one block. Variable names combine item ids with the action name, and
 * their format depends on the compiler version.
 */
using System;
using System.IO.Compression;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// All output is produced during the constructor; afterwards only AttributeInstanceVarDeclared
	/// is meaningful to read.
	/// </summary>
	public class NWLLanguageImplicitDeclarationProvider : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
	{
		private LStringBuilder _stringbuilder;
		/// <summary>
		/// Stays true until some declaration is appended, and decides whether the "VAR" header must
		/// be written first.
		/// </summary>
		private bool _bFirst;
		private IObject _ownerObject;

		private string _stActionName;
		private bool _bTransition;
		private bool _bPouMethod;
		private bool _bPropertyAccessor;
		/// <summary>
		/// Set when the first token of the owner's text variable declaration scans as the Return
		/// operator.
		/// </summary>
		private bool _bFunction;

		private bool _bInstanceVarAttributeDeclared;
		private bool _bTopLevelElement;
		/// <summary>
		/// Holds the root assignment while its right-hand value is visited, so a box directly below
		/// it can see it.
		/// </summary>
		private IBoxTreeAssign _ibtaTopLevel;

		public NWLLanguageImplicitDeclarationProvider(LStringBuilder stringbuilder, IBoxTree ibt, IObject owner, ref bool bFirst)
		{
			_stringbuilder = stringbuilder;
			_ownerObject = owner;
			_bInstanceVarAttributeDeclared = false;
			_bTopLevelElement = true;
			_ibtaTopLevel = null;

			_stActionName = null;
			if (owner != null)
			{
				Guid projectGuid = owner.MetaObject.ObjectGuid;
				int nProjectHandle = owner.MetaObject.ProjectHandle;

				// The action, transition, method and property-accessor checks are exclusive
				// else-if branches; the function check below is separate and applies to any
				// IPOUObject.
				if (typeof(IActionObject).IsAssignableFrom(owner.GetType()))
				{
					_stActionName = owner.MetaObject.Name;
				}
				else if (typeof(ITransitionObject).IsAssignableFrom(owner.GetType()))
				{
					_bTransition = true;
				}
				else if (typeof(IPOUMethodObject).IsAssignableFrom(owner.GetType()))
				{
					_bPouMethod = true;

				}
				else if (typeof(IPropertyAccessorObject).IsAssignableFrom(owner.GetType()))
				{
					_bPropertyAccessor = true;
				}

				if (typeof(IPOUObject).IsAssignableFrom(owner.GetType()))
				{
					// The owner is read again through ObjectMgr by project handle and guid, and
					// only its first embedded IVarDeclObject is examined, and only if it is
					// text-based.
					IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, projectGuid) as IMetaObject;
					IEmbeddedObject[] aeo = mo.Object.EmbeddedObjects;
					IVarDeclObject vdo = null;
					if (aeo != null)
					{
						foreach (IEmbeddedObject eo in aeo)
						{
							if (eo is IVarDeclObject)
							{
								vdo = eo as IVarDeclObject;
								break;
							}
						}
					}
					if (vdo != null)
					{
						ITextVarDeclObject vtd = vdo as ITextVarDeclObject;
						if (vtd != null)
						{
							ITextDocument txtdoc = vtd.TextDocument;
							string stVarDecl = txtdoc.Text;
							IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stVarDecl, false, false, false, false);
							IToken token;
							// Only the first token of the declaration text is inspected.
							scanner.GetNext(out token);
							Operator op = scanner.GetOperator(token);
							if (op == Operator.Return)
							{
								_bFunction = true;
							}
						}
					}
				}
			}

			// The caller's flag is copied in and written back after the visit, so a following
			// provider can continue the same VAR block.
			_bFirst = bFirst;
			ibt.Visit(this);
			bFirst = _bFirst;
		}

		private void DeclareTrigger(IBoxTree ibt)
		{
			// Only items flagged for a rising or falling edge get a trigger instance.
			if (ibt.Flags.Rtrig || ibt.Flags.Ftrig)
			{
				if (_bFirst)
				{
					_stringbuilder.Append("VAR\r\n\t{implicit on}\r\n");
				}
				string stAttr = "{attribute 'hide'} ";
				if (_ownerObject != null)
				{
					// Methods get 'instancevar' from V3_4_2_0. Property accessors and transitions
					// get it from V3_5_3_30, and only when the owner was not detected as a
					// function.
					if (_bPouMethod )
					{
						if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_2_0)
						{
							stAttr += "{attribute 'instancevar'} ";
							_bInstanceVarAttributeDeclared = true;
						}
					}
					else
					{
						if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_30
							&& !_bFunction)
						{
							if (_bPouMethod || _bPropertyAccessor || _bTransition)
							{
								stAttr += "{attribute 'instancevar'} ";
								_bInstanceVarAttributeDeclared = true;
							}
						}
					}
				}
				string stVarNameBase = ( ibt.Flags.Rtrig ? "_RT" : "_FT" );
				string stFuncName = ( ibt.Flags.Rtrig ? "R_TRIG" : "F_TRIG" );

				// For id 7 with a rising edge, from V3_5_1_0 the name is "__RT7", or "__A__RT7"
				// inside action A. Before that it is "_RT7_A", or "__RT7_A" from V3_4_4_0.
				if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
				{
					if (String.IsNullOrEmpty(_stActionName))
					{
						_stringbuilder.Append("\t" + stAttr + "_" + stVarNameBase + ibt.Id.ToString() + " : " + stFuncName + ";\r\n");
					}
					else
					{
						_stringbuilder.Append("\t" + stAttr + "__" + _stActionName + "_" + stVarNameBase + ibt.Id.ToString() + " : " + stFuncName + ";\r\n");
					}
				}
				else
				{

					string postfix = String.IsNullOrEmpty(_stActionName) ? String.Empty : "_" + _stActionName;
					if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_4_0)
					{
						stVarNameBase = "_" + stVarNameBase;
					}
					_stringbuilder.Append("\t" + stAttr + stVarNameBase + ibt.Id.ToString() + postfix + " : " + stFuncName + ";\r\n");
				}
				_bFirst = false;
			}
		}

		/// <summary>
		/// Declares one trigger per flagged input pin, with the pin index in the name, such as
		/// "__FT7_2" for a falling edge on pin 2 of box 7. Indexes past InputFlags are ignored.
		/// Unlike the item overload, this one adds 'instancevar' for methods regardless of version.
		/// </summary>
		private void DeclareTrigger(IBoxTreeBox6 ibtb, int nInputPinIndex)
		{
			if (ibtb == null)
			{
				throw new ArgumentNullException("ibtb");
			}
			if (nInputPinIndex < ibtb.InputFlags.Length)
			{
				IFlags2 flags = ibtb.InputFlags[nInputPinIndex];
				if (flags.Rtrig || flags.Ftrig)
				{
					if (_bFirst)
					{
						_stringbuilder.Append("VAR\r\n\t{implicit on}\r\n");
					}
					string stAttr = "{attribute 'hide'} ";
					if (_ownerObject != null)
					{
						if (_bPouMethod )
						{
							stAttr += "{attribute 'instancevar'} ";
							_bInstanceVarAttributeDeclared = true;
						}
						else
						{
							if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_30
							&& !_bFunction)
							{
								if (_bPouMethod || _bPropertyAccessor || _bTransition)
								{
									stAttr += "{attribute 'instancevar'} ";
									_bInstanceVarAttributeDeclared = true;
								}
							}
						}
					}
					string stVarNameBase = ( flags.Rtrig ? "_RT" : "_FT" );
					string stFuncName = ( flags.Rtrig ? "R_TRIG" : "F_TRIG" );

					if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
					{
						if (String.IsNullOrEmpty(_stActionName))
						{
							_stringbuilder.Append("\t" + stAttr + "_" + stVarNameBase + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString() + " : " + stFuncName + ";\r\n");
						}
						else
						{
							_stringbuilder.Append("\t" + stAttr + "__" + _stActionName + "_" + stVarNameBase + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString() + " : " + stFuncName + ";\r\n");
						}
					}
					else
					{

						string postfix = String.IsNullOrEmpty(_stActionName) ? String.Empty : "_" + _stActionName;
						if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_4_0)
						{
							stVarNameBase = "_" + stVarNameBase;
						}

						_stringbuilder.Append("\t" + stAttr + stVarNameBase + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString() + postfix + " : " + stFuncName + ";\r\n");
					}
					_bFirst = false;
				}
			}
		}

		public void VisitOperand(IBoxTreeOperand ibto)
		{
			// Operands only contribute their own edge-trigger declarations.
			DeclareTrigger(ibto);
		}

		public void VisitBox(IBoxTreeBox ibtb)
		{
			IBoxTree[] aInputs = ibtb.InputItemList;
			bool bSavTopLevel = _bTopLevelElement;

			IBoxTreeAssign ibtaSavTopLevel = _ibtaTopLevel;
			_ibtaTopLevel = null;

			DeclareTrigger(ibtb);

			bool bEnInput = Common.GetEnByPropertyOrParam(ibtb);
			bool bEnOutput = Common.GetEnoByPropertyOrParam(ibtb);

			// In version range B, a box that is the root or sits directly under the root
			// assignment and has EN without ENO gets a __LAZY variable, for example "__A__EN5" for
			// box 5 in action A.
			if (Common.InVersionsRangeB(Common.CompilerVersionManager.CompilerVersionToUse()) 
				&& (ibtaSavTopLevel != null || bSavTopLevel))
			{
				if (bEnInput && !bEnOutput)
				{
					if (!Common.IsComparisonOperator(ibtb))
					{
						// EN without ENO, we need a variable
						if (_bFirst)
						{
							// if so and first declaration in var-block generate start of var-block
							_stringbuilder.Append("VAR\r\n\t{implicit on}\r\n");
						}
						_stringbuilder.Append("\t{attribute 'hide'} ");

					    if (_stActionName != null)
   					        _stringbuilder.Append("__" + _stActionName);

					    _stringbuilder.Append("__EN");
					    _stringbuilder.Append(ibtb.Id.ToString());
					    _stringbuilder.Append(" : __LAZY;\r\n");

						_bFirst = false;

					}
				}
			}

			// The ENO variable name is Common.EnEno plus the box id. The action name is a "__"
			// prefix from V3_5_1_0 and a "_" suffix before that.
			if (bEnOutput)
			{
				if (_bFirst)
				{
					// if so and first declaration in var-block generate start of var-block
					_stringbuilder.Append("VAR\r\n\t{implicit on}\r\n");
				}
				if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
				{
					if (_stActionName != null)
					{
						_stringbuilder.Append("\t{attribute 'hide'} __" + _stActionName + Common.EnEno + ibtb.Id.ToString() + " : BOOL;\r\n");
					}
					else
					{
						_stringbuilder.Append("\t{attribute 'hide'} " + Common.EnEno + ibtb.Id.ToString() + " : BOOL;\r\n");
					}
				}
				else
				{
					if (_stActionName != null)
					{
						_stringbuilder.Append("\t{attribute 'hide'} " + Common.EnEno + ibtb.Id.ToString() + "_" + _stActionName + " : BOOL;\r\n");
					}
					else
					{
						_stringbuilder.Append("\t{attribute 'hide'} " + Common.EnEno + ibtb.Id.ToString() + " : BOOL;\r\n");
					}
				}
				_bFirst = false;
			}

			_bTopLevelElement = false;

			// Per-pin triggers are declared from V3_5_2_0, and also from V3_4_5_40 up to but not
			// including V3_5_0_0.
			if ((Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
				|| ((Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_5_40)
					&& (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_5_0_0)))
			{
				// The cast assumes every visited box also implements IBoxTreeBox6.
				IBoxTreeBox6 b6 = (ibtb as IBoxTreeBox6);
				for (int i = 0; i < b6.InputFlags.Length; ++i)
				{
					IFlags2 flags = b6.InputFlags[i];
					if (flags.Rtrig || flags.Ftrig)
					{
						DeclareTrigger(b6, i);
					}
				}
			}

			// Every input is visited, including EN and empty operands.
			for (int i = 0; i < aInputs.Length; ++i)
			{
				aInputs[i].Visit(this);
			}
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			// Only the root assignment is top-level, and it still declares its own trigger before
			// its right-hand value is visited.
			bool bIsTopLevel = _bTopLevelElement;
			if (_bTopLevelElement)
			{
				_bTopLevelElement = false;
			}
			DeclareTrigger(ibta);
			if (bIsTopLevel)
			{
				_ibtaTopLevel = ibta;
			}
			else
			{
				_ibtaTopLevel = null;
			}
			ibta.RValue.Visit(this);
		}

		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			_ibtaTopLevel = null;
			// A demultiplexer declares a __LAZY variable named from its VarId only when it has an
			// input, and then visits that input.
			if(ibtdm.Input != null)
			{
				if (_bFirst)
				{
					// if so and first declaration in var-block generate start of var-block
					_stringbuilder.Append("VAR\r\n\t{implicit on}\r\n");
				}
				if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
				{
					if (String.IsNullOrEmpty(_stActionName))
					{
						_stringbuilder.Append("\t{attribute 'hide'} __B" + ibtdm.VarId.ToString() + " : __LAZY;\r\n");
					}
					else
					{
						_stringbuilder.Append("\t{attribute 'hide'} __" + _stActionName + "__B" + ibtdm.VarId.ToString() + " : __LAZY;\r\n");
					}
				}
				else
				{
					if (String.IsNullOrEmpty(_stActionName))
					{
						_stringbuilder.Append("\t{attribute 'hide'} __B" + ibtdm.VarId.ToString() + " : __LAZY;\r\n");
					}
					else
					{
						_stringbuilder.Append("\t{attribute 'hide'} __B" + ibtdm.VarId.ToString() + "_" + _stActionName + " : __LAZY;\r\n");
					}
				}
				_bFirst = false;
				ibtdm.Input.Visit(this);
			}
		}

		public void VisitMux( IBoxTreeMux ibtm )
		{
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
		}

		public void Visit(IBoxTreeParallel ibtp)
		{
			_ibtaTopLevel = null;
			_bTopLevelElement = false;

			// The input is visited before this element's own declarations, so any variables it
			// needs appear earlier in the text.
			if(ibtp.Input != null)
			{
				ibtp.Input.Visit(this);
			}

			bool bFlagNeeded = false;
			// A throwaway analyzer checks each branch; the first branch holding a callable box is
			// enough to need the __P_IN and __P_OUT pair.
			foreach (IBoxTree tree in ibtp.Trees)
			{
				NWLItemBoxedAnalyzer analyzer = new NWLItemBoxedAnalyzer();
				tree.Visit(new NWLItemVisitor(analyzer));
				if (analyzer.HasCallableBox)
				{
					bFlagNeeded = true;
					break;
				}
			}

			if (bFlagNeeded)
			{
				if (_bFirst)
				{
					// if so and first declaration in var-block generate start of var-block
					_stringbuilder.Append("VAR\r\n\t{implicit on}\r\n");
				}
				if (String.IsNullOrEmpty(_stActionName))
				{
					_stringbuilder.Append("\t{attribute 'hide'} __P_IN" + ibtp.Id.ToString() + " : __LAZY;\r\n");
					_stringbuilder.Append("\t{attribute 'hide'} __P_OUT" + ibtp.Id.ToString() + " : __LAZY;\r\n");
				}
				else
				{
					_stringbuilder.Append("\t{attribute 'hide'} __" + _stActionName + "__P_IN" + ibtp.Id.ToString() + " : __LAZY;\r\n");
					_stringbuilder.Append("\t{attribute 'hide'} __" + _stActionName + "__P_OUT" + ibtp.Id.ToString() + " : __LAZY;\r\n");
				}
				_bFirst = false;
			}

			// The branches are visited only after the pair is written, so their declarations
			// follow it.
			foreach (IBoxTree tree in ibtp.Trees)
			{
				tree.Visit(this);
			}

		}

		#region BugIL: #2-571 support for attribut instancevar
		/// <remarks>
		/// local: Gets if the attribute 'instancevar' has declared.
		/// global: Gets if the attribute 'instancevar' has declared.
		/// </remarks>
		public bool AttributeInstanceVarDeclared
		{
			// True once any trigger declaration has included the 'instancevar' attribute.
			get { return _bInstanceVarAttributeDeclared;  }
		}

		#endregion


	}
}
