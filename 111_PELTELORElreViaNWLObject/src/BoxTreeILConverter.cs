/*
 * Converts a box tree into IL statement lines appended to an INetworkWithIL, as a visitor whose
 * parent nodes set the operator and prefix for the next operand line. Program, instance and method
 * calls go straight into the main network as stores plus a CAL with := and => parameter lines;
 * when nested, their result is then loaded into the enclosing expression. Operator and function
 * boxes are built in a fresh buffer network and copied into their caller's target once complete,
 * so CAL lines of nested calls land ahead of the expression that reads their output. Negations
 * become N-suffixed operators where possible, otherwise NOT lines.
 */
using System;
using _CoSys = PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
	public class BoxTreeILConverter: IBoxTreeVisitor4
	{
		#region members
		/// <summary>
		/// Main target network; CAL lines, their parameter lines and the stores feeding them are
		/// written here.
		/// </summary>
		private INetworkWithIL _inwil;

		/// <summary>
		/// Current target for loads; points at a temporary buffer while an operator box is being
		/// built, and is restored afterwards.
		/// </summary>
		private INetworkWithIL _inwilLocal;

		/// <summary>
		/// True only until the first box, operand or assignment is visited, which lets a root call
		/// box skip loading its output.
		/// </summary>
		private bool _bTopLevel;

		/// <summary>
		/// Operator and prefix used for the next operand line; a parent sets them before visiting a
		/// child, e.g. "AND" with "(" or a parameter name with ":=".
		/// </summary>
		private string _stOperator="LD";

		private string _stPrefix="";

        /// <summary>
        /// One-shot flag set for a negated operand input of an operator box, and consumed by the
        /// next VisitOperand that has an empty prefix.
        /// </summary>
        private bool _bInputOfTheBoxIsNegated;

        // IDs der IL-Statements, die dynamisch für simulationsfunktionen erzeugt werden, werden auf die ID des Funktionsaufrufs gesetzt
        // Der Wert -1 bedeutet, dass die ID nicht geändert wird.
        private long _lIDFunction = -1;
        #endregion

        #region constructors
		public BoxTreeILConverter(INetworkWithIL inwil)
		{
			_inwil=inwil;
			_inwilLocal=inwil;
			_bTopLevel=true;
		}
		#endregion

		#region IBoxTreeVisitor Members

        public void VisitBox(IBoxTreeBox ibtb)
		{
			IBoxTree[] inputItems=ibtb.InputItemList;
			IOperand[] outputs=ibtb.Outputs.List;
			string[] arrInputParamNames=ibtb.InputParams.Names;
			string[] arrOutputParamNames=ibtb.OutputParams.Names;
			bool bTopLevelLocal=_bTopLevel;
			_bTopLevel=false;
			// Decides whether parameters are addressed through the instance expression or through
			// the box type name.
			bool bInstancePointer=ibtb.Instance.OperandExpr!=null && ibtb.Instance.OperandExpr!="";

            bool bNegationProcessed = false;
            if (ibtb.CallType == Operator.MethodCall || ibtb.CallType == Operator.InstanceCall || ibtb.CallType == Operator.ProgramCall)
			{
				string stOperatorPreFix = _stOperator;
				string stPrefix = _stPrefix;
				// Marks inputs that must be evaluated and stored before the CAL; unnegated plain
				// operands are passed inline as param := value instead.
				bool [] arrVarinin=new bool[inputItems.Length];
				for (int i=0;i<inputItems.Length;++i)
				{
                    bool bNegatedInput = ibtb is IBoxTreeBox6 && ((ibtb as IBoxTreeBox6).InputFlags[i] as IFlags2).Negation2;
                    bool bNegatedOperand = inputItems[i].IsOperand() ? (inputItems[i].Flags as IFlags2).Negation2 : false;
                    if (inputItems[i].IsOperand() && !bNegatedInput && !bNegatedOperand)
					{
						arrVarinin[i]=false;
					}
					else
					{
						arrVarinin[i]=true;
						_stOperator="LD";
						_stPrefix="";
						// The input is routed to the main network so its load and the store that
						// follows precede the CAL line.
						INetworkWithIL inwilTemp=_inwilLocal;
						_inwilLocal=_inwil;
						inputItems[i].Visit(this);
						_inwilLocal=inwilTemp;
						IILStatement ils=new ILStatement();

                        ils.Id = -1;
                        if (bNegatedInput)
                        {
                            ils.Operator = "STN";
                        }
                        else
                            ils.Operator = "ST";

						ils.PreFix="";
						ils.Operand=new Operand();
						ils.PostFix="";
						if (bInstancePointer)
							ils.Operand.OperandExpr=ibtb.Instance.OperandExpr+"."+arrInputParamNames[i];
						else
							ils.Operand.OperandExpr=ibtb.BoxType+"."+arrInputParamNames[i];
						_inwil.AppendILLine(ils);
					}
				}
				IILStatement il=new ILStatement();
				il.Id=-1;
				il.Operator="CAL";
				il.PreFix="";
                if (bInstancePointer)
                {
                    il.Operand = (IOperand)((GenericObject2)ibtb.Instance).Clone();
                    if (ibtb.CallType == Operator.MethodCall)
                    {
                        // For a method call, the text from the box type's last dot onward is
                        // appended to the instance, e.g. instance fb1 and type X.M give fb1.M.
                        il.Operand.OperandExpr += ibtb.BoxType.Substring(ibtb.BoxType.LastIndexOf('.')); ;
                    }
                }
				else
				{
					il.Operand=new Operand();
					il.Operand.OperandExpr=ibtb.BoxType;
					il.Operand.Id=ibtb.Id;
				}

				il.PostFix="(";
				_inwil.AppendILLine(il);
				for (int i=0;i<inputItems.Length;++i)
				{
					if (!arrVarinin[i])
					{
						INetworkWithIL inwilTemp=_inwilLocal;
						_stOperator=arrInputParamNames[i];
						_stPrefix=":=";
						_inwilLocal=_inwil;
						inputItems[i].Visit(this);
						_inwilLocal=inwilTemp;
						// The line just written is the := line, so it gets a comma; the last
						// parameter line is closed below.
						il=_inwil.GetILLine(_inwil.ILLineCount-1);
						il.PostFix=",";
					}
				}
				// Keeps the index of the last null output slot; a nested call loads that output
				// into its parent.
				int iFreeOutput=-1;
				for (int i=0;i<outputs.Length;++i)
				{
					if (outputs[i]!=null)
					{
						if (!(outputs[i].Flags as IFlags2).Negation2 && !(outputs[i].Flags as IFlags2).Set2 && outputs[i].OperandExpr.Trim().Length!=0)
						{
							il=new ILStatement();
							il.Id=-1;
							il.Operator=arrOutputParamNames[i];
							il.PreFix="=>";
							il.PostFix=",";
							il.Operand=(IOperand)((GenericObject2)outputs[i]).Clone();
							_inwil.AppendILLine(il);
						}
					}
					else
					{
						iFreeOutput=i;
					}
				}
				// Closes the call: a trailing comma becomes ")", and a CAL with no parameter lines
				// gets "()".
				if (_inwil.ILLineCount>0)
				{
					il=_inwil.GetILLine(_inwil.ILLineCount-1);
					if (il.PostFix==",")
					{
						il.PostFix=")";
					}
					else if (il.PostFix=="(")
					{
						il.PostFix="()";
					}
				}
				// When nested, the call's result is loaded into the parent's current target with
				// the operator and prefix saved from the parent; with no free output, the constant
				// TRUE is loaded.
				if (!bTopLevelLocal)
				{
					il=new ILStatement();
					il.Id=-1;
					il.Operator=stOperatorPreFix;
					il.PreFix=stPrefix;

                    // With an empty prefix, the box's negation is folded into LDN, ANDN, ORN or
                    // XORN; otherwise it is left to the NOT appended at the end of this method.
                    if ((stPrefix == "") && (ibtb.Flags as IFlags2).Negation2)
                    {
                        if (stOperatorPreFix == "LD")
                        {
                            il.Operator = "LDN";
                            bNegationProcessed = true;
                        }
                        else if (stOperatorPreFix == "AND")
                        {
                            il.Operator = "ANDN";
                            bNegationProcessed = true;
                        }
                        else if (stOperatorPreFix == "OR")
                        {
                            il.Operator = "ORN";
                            bNegationProcessed = true;
                        }
                        else if (stOperatorPreFix == "XOR")
                        {
                            il.Operator = "XORN";
                            bNegationProcessed = true;

                        }
                    }
					il.Operand=new Operand();
					il.PostFix="";
					if (iFreeOutput==-1)
						il.Operand.OperandExpr="TRUE";
					else if (bInstancePointer)
						il.Operand.OperandExpr=ibtb.Instance.OperandExpr+"."+arrOutputParamNames[iFreeOutput];
					else
						il.Operand.OperandExpr=ibtb.BoxType+"."+arrOutputParamNames[iFreeOutput];
					
					_inwilLocal.AppendILLine(il);
				}
				else
				{
					// At top level no load follows, so the defaults are reset for whatever is
					// visited next.
					_stOperator="LD";
					_stPrefix="";
				}
			}
			else
			{
				string stOperator="";
				INetworkWithIL inwilLocal=_inwilLocal;
				// This box's lines collect in a fresh buffer and are copied to the saved target
				// only after all inputs, so CAL lines of nested calls, written to the main
				// network, come first.
				_inwilLocal=new Network();
				// Only AND and OR repeat their operator for inputs beyond the second; other boxes
				// leave stOperator empty, so those inputs are written as bare operands.
				if (ibtb.BoxType.ToUpperInvariant().Trim()=="AND" || ibtb.BoxType.ToUpperInvariant().Trim()=="OR")
				{
					stOperator=ibtb.BoxType;
				}
				for (int i=0;i<inputItems.Length;++i)
				{
                    bool bNegatedInput = ibtb is IBoxTreeBox6 && ((ibtb as IBoxTreeBox6).InputFlags[i] as IFlags2).Negation2;
					bool bAppendBrackets=false;
					// Input 0 is loaded with whatever operator and prefix the parent set, e.g. LD
					// at top level; input 1 carries the box's own operator.
					if (i != 0)
					{
						if (i == 1)
						{
							if (bInstancePointer)
							{
								_stOperator=ibtb.Instance.OperandExpr+ibtb.BoxType.Substring(ibtb.BoxType.IndexOf('.'));
							}
							else
							{
								_stOperator=ibtb.BoxType;
								// The function call's ID is given to the line of its second input,
								// which is the line carrying the function name.
								if (ibtb.CallType == Operator.FunctionCall && inputItems[i].IsOperand())
								{
									_lIDFunction = ibtb.Id;
								}
							}
						}
						else
						{
							_stOperator=stOperator;
						}
						// A non-operand input past the first is bracketed, e.g. AND( ... ), except
						// a program, instance or method call, which loads its own result with the
						// operator set here.
						if (!inputItems[i].IsOperand())
						{
							IBoxTreeBox ibtbTemp=inputItems[i] as IBoxTreeBox;
							if (ibtbTemp==null || (ibtbTemp.CallType!=Operator.ProgramCall && ibtbTemp.CallType!=Operator.InstanceCall && ibtbTemp.CallType!=Operator.MethodCall))
							{
								_stPrefix="(";
								bAppendBrackets=true;
							}
							else
							{
								_stPrefix="";
							}
						}
						else
						{
							_stPrefix="";
						}
					}

                    // Negation of an operand input past the first is handed to VisitOperand so it
                    // can become an N-suffixed operator; for input 0, a NOT follows its load
                    // instead.
                    if (bNegatedInput && i>0 && inputItems[i].IsOperand())
                    {
                        _bInputOfTheBoxIsNegated = true;
                    }
                    inputItems[i].Visit(this);
                    _lIDFunction = -1;
					if (bAppendBrackets)
					{
						IILStatement il=new ILStatement();
						il.Id=-1;
						il.Operator="";
						il.PreFix=")";
						il.Operand=new Operand();
						il.Operand.OperandExpr="";
						_inwilLocal.AppendILLine(il);
					}
                    if (bNegatedInput && i == 0)
						Negation();
					// For boxes other than AND and OR, each middle input gets a trailing comma, so
					// a function F over a, b and c gives the lines LD a, then F b with a comma,
					// then c.
					if (i>0 && i<inputItems.Length-1 && stOperator=="")
					{
						if (_inwilLocal.ILLineCount>0)
						{
							IILStatement il=_inwilLocal.GetILLine(_inwilLocal.ILLineCount-1);
							il.PostFix=",";
						}
					}
				}
				// With zero or one input, the box is written as its own operator line without
				// operand, e.g. LD a followed by NOT for a one-input NOT box.
				if (inputItems.Length==0)
				{
					IILStatement il=new ILStatement();
					il.Id=-1;
					il.Operator=ibtb.BoxType;
					il.Operand=new Operand();
					il.Operand.OperandExpr="";
					_inwilLocal.AppendILLine(il);
				}
				else if (inputItems.Length==1)
				{
					IILStatement il=new ILStatement();
					il.Id=-1;
					il.Operator=ibtb.BoxType;
					il.Operand=new Operand();
					il.Operand.OperandExpr="";
					_inwilLocal.AppendILLine(il);
				}
				for (int i=0;i<_inwilLocal.ILLineCount;++i)
				{
					inwilLocal.AppendILLine(_inwilLocal.GetILLine(i));
				}
				_inwilLocal=inwilLocal;
			}
            // A negation not already folded into a load operator is expressed by a NOT after the
            // box's result, in the restored target.
            if ((ibtb.Flags as IFlags2).Negation2 && !bNegationProcessed)
			{
				Negation();
			}
		}

		public void VisitOperand(IBoxTreeOperand ibto)
		{
			IILStatement ils=new ILStatement();
			_bTopLevel=false;

            ils.Id = -1;
            // Inside a function call's second input, the line takes the call's ID instead of -1.
            if (_lIDFunction != -1)
            {
                ils.Id = _lIDFunction;
            }
			ils.Operator=_stOperator;
			ils.PreFix=_stPrefix;
			ils.PostFix="";

			// Effective negation is the exclusive or of the operand's own flag and the pending
			// box-input flag, so a negated operand on a negated AND input loads as plain AND.
			// Operators other than LD, AND, OR and XOR keep their text whatever the negation.
			if (_stPrefix=="")
			{
				bool bNegation = false;	

				if ((ibto.Operand.Flags as IFlags2).Negation2 && _bInputOfTheBoxIsNegated)
				{
					bNegation = false;	
				}
				else if (!(ibto.Operand.Flags as IFlags2).Negation2 && _bInputOfTheBoxIsNegated)
				{
					bNegation = true;	
				}
				else if ((ibto.Operand.Flags as IFlags2).Negation2 && !_bInputOfTheBoxIsNegated)
				{
					bNegation = true;	
				}

                if (_stOperator == "LD" && bNegation != false)
				{
					ils.Operator = "LDN";
				}
				else if (_stOperator == "AND" && bNegation != false)
				{
					ils.Operator = "ANDN";
				}
				else if (_stOperator == "OR" && bNegation != false)
				{
					ils.Operator = "ORN";
				}
				else if (_stOperator == "XOR")
                {
                    if (bNegation)
                    {
                        ils.Operator = "XORN";
                    }
				}

				_bInputOfTheBoxIsNegated = false;
			}

			ils.Operand=(IOperand)((GenericObject2)ibto.Operand).Clone();
			_inwilLocal.AppendILLine(ils);
			// Wenn Operand direkt in einer Klammer negiert vorliegt, Negation an Ende der Klammer anfügen.
            
            if (_stPrefix=="(" && (ibto.Operand.Flags as IFlags2).Negation2)
			{
				Negation();
			}
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
            // The flag is captured before clearing it so the old semantics can tell a top-level
            // assignment from a nested one.
            bool bTopLevelLocal = _bTopLevel;
            _bTopLevel = false;
            // Under the new semantics the NOT precedes the stores. Under the old one, a nested
            // assignment stores the un-negated value and negates only after the stores.
            ibta.RValue.Visit(this);

            // Negierung am Ende bedeutet immer NOT
            if (Common.NewSemantics)
            {
                if ((ibta.Flags as IFlags2).Negation2)
                {
                    Negation();
                }
            }
            else
            {
                if (bTopLevelLocal && (ibta.Flags as IFlags2).Negation2)
                {
                    Negation();
                }
            }

			IOperand[] outputs=ibta.Outputs.List;
			// Each output gets one line. Jump and return flags take precedence over set, reset and
			// negation, and a return line gets an empty operand.
			foreach (IOperand outputItem in outputs)
			{
				IFlags2 flagsoutputItem=outputItem.Flags as IFlags2;
				IILStatement il=new ILStatement();
				il.Id=-1;
				il.Operator="ST";
				il.PreFix="";
				il.PostFix="";
				il.Operand=(IOperand)((GenericObject2)outputItem).Clone();
                if (outputItem.Flags.Jump)
                {
                    if (!flagsoutputItem.Negation2)
                    {
                        il.Operator = "JMPC";
                    }
                    else
                    {
                        il.Operator = "JMPCN";
                    }
                }
                else if (outputItem.Flags.Return)
                {
                    if (!flagsoutputItem.Negation2)
                    {
                        il.Operator = "RETC";
                    }
                    else
                    {
                        il.Operator = "RETCN";
                    }
                    il.Operand.OperandExpr = "";
                }
                else if (flagsoutputItem.Set2)
                {
                    il.Operator = "S";
                }
                else if (flagsoutputItem.Reset)
                {
                    il.Operator = "R";
                }
                else if (flagsoutputItem.Negation2)
                {
                    il.Operator = "STN";
                }
	
				_inwilLocal.AppendILLine(il);
			}
			// Defaults are restored so the next sibling starts with a plain load.
			_stOperator="LD";
			_stPrefix="";

            if (!Common.NewSemantics)
            {
                if (!bTopLevelLocal && (ibta.Flags as IFlags2).Negation2)
                {
                    Negation();
                }
            }
		}

        /// <summary>
        /// Used wherever a negation can't be folded into an N-suffixed operator; it writes to the
        /// current target, which may be an operator box's buffer.
        /// </summary>
        public void Negation()
        {
            IILStatement il = new ILStatement();
            il.Id = -1;
            il.Operator = "NOT";
            il.PreFix = "";
            il.PostFix = "";
            il.Operand = new Operand();
            il.Operand.OperandExpr = "";
            il.Operand.Comment = "__neg";
            _inwilLocal.AppendILLine(il);
        }
        #endregion

        #region IBoxTreeVisitor2 Members

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // Demux nodes abort the whole conversion with an exception.
            throw new Exception("Conversion is not implemented");
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
		}

		#endregion

		#region IBoxTreeVisitor3 Members

		public void Visit(IBoxTreeTerminator ibtt)
		{
			// A terminator without input loads the constant TRUE.
			if (ibtt.Input==null)
			{
				IILStatement il=new ILStatement();
                il.Id = -1;
				il.Operator="LD";
				il.PreFix="";
				il.PostFix="";
				il.Operand=new Operand();
				il.Operand.OperandExpr="TRUE";
				il.Operand.Comment="";
				_inwilLocal.AppendILLine(il);
			}
		}

		public void Visit(IBoxTreeParallel ibtp)
		{
		}
		#endregion
	}
}
