/*
 * Turns the graphical objects of one PLCopenXML ladder diagram body into box trees for a network.
 * Each supported object becomes an operand, box or assign tree, registered in the shared results
 * map under its local id. Its input connections are followed recursively: the connected object is
 * asked to build its own part through this same factory. When a connected source has already been
 * built, the two are linked with demux items that share a VarId. Objects that are not supported
 * are dropped, some with a warning. Finish must run once the network is complete, to apply
 * deferred flags and record which network holds each created tree.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.PLCopenXML.Properties;

#endregion

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>
	/// One instance serves the build of a single network: _currentNetwork is fixed at construction,
	/// and Finish maps every id created by this instance to the one network it is given.
	/// </summary>
	internal class LDImplementationPartFactory : IImplementationPartFactory<LDImplementationPart>
	{
		/// <summary>
		/// Component class ids passed to ComponentManager.Singleton.CreateInstance; the objects
		/// created from them are cast to IBoxTreeBox, IBoxTreeOperand, IBoxTreeAssign,
		/// IBoxTreeDemux and IOperand, in that order.
		/// </summary>
		private static readonly Guid GUID_BOXTREEBOX = new Guid("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}");
		private static readonly Guid GUID_BOXTREEOPERAND = new Guid("{9DE7F100-1B87-424c-A62E-45B0CFC85ED2}");
		private static readonly Guid GUID_BOXTREEASSIGN = new Guid("{9873C309-1F09-4ebf-9078-42D8057EF11B}");
		private static readonly Guid GUID_BOXTREEDEMUX = new Guid("{B1D55618-017C-4bC5-990A-55C2F27D9D3A}");
		private static readonly Guid GUID_OPERAND = new Guid("{C9B2F165-48A2-4a45-8326-3952D8A3D708}");

		private LD _ld;
		/// <summary>
		/// Local ids not yet turned into parts; the overloads below remove their own id, so the
		/// caller can see what is left over.
		/// </summary>
		private List<ulong> _pending;
		/// <summary>
		/// Local id to the box tree built for it, shared with the caller; a hit here means a source
		/// was already built and must be linked rather than built again.
		/// </summary>
		private Dictionary<ulong, IBoxTree> _results;
		/// <summary>
		/// Local id to the network that holds its tree; Finish fills it, so trees of earlier
		/// networks can be found when linking across networks.
		/// </summary>
		private Dictionary<ulong, INetwork> _networks;
		private INetwork _currentNetwork;
		/// <summary>
		/// Local id whose registered box tree is appended to a source's network when a link crosses
		/// from another network.
		/// </summary>
		private ulong _nTerminalLocalId;
		/// <summary>
		/// Flag settings that can only be applied after upgrade; Finish consumes them.
		/// </summary>
		private readonly List<FlagsDeferral> _flagsDeferrals = new List<FlagsDeferral>();
		/// <summary>
		/// Ids registered by this instance, so Finish can map each of them to the finished network.
		/// </summary>
		private readonly List<ulong> _created = new List<ulong>();
		private IPLCopenXMLImportReporter _reporter;


		/// <summary>
		/// The collections are stored by reference, so every removal from pending and every
		/// addition to results made here is seen by the caller; nTerminalLocalId is not checked.
		/// </summary>
		internal LDImplementationPartFactory(LD                            ld,
		                                     List<ulong>                   pending,
		                                     Dictionary<ulong, IBoxTree>   results,
		                                     Dictionary<ulong, INetwork>   networks,
		                                     INetwork                      currentNetwork,
		                                     ulong                         nTerminalLocalId,
		                                     IPLCopenXMLImportReporter     reporter)
		{
			if (ld == null)
				throw new ArgumentNullException("ld");
			if (pending == null)
				throw new ArgumentNullException("pending");
			if (results == null)
				throw new ArgumentNullException("results");
			if (networks == null)
				throw new ArgumentNullException("networks");
			if (currentNetwork == null)
				throw new ArgumentNullException("currentNetwork");
			if (reporter == null)
				throw new ArgumentNullException("reporter");

			_ld = ld;
			_pending = pending;
			_results = results;
			_networks = networks;
			_currentNetwork = currentNetwork;
			_nTerminalLocalId = nTerminalLocalId;
			_reporter = reporter;
		}

		private void ReadAddData(AddData addData, INWLItem item, IPLCopenXMLImportReporter reporter)
		{
			// Read add-data if there is any.
			if (addData == null)
				return;

			// An empty array is treated like no add-data, so readers are only called with at least
			// one item.
			IData[] datas = addData.GetAll();
			if (datas == null || datas.Length == 0)
				return;

			// Each registered reader receives the whole array and the same item, in registration
			// order.
			foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
				reader.ReadAddDataObjectLDBody(datas, item, reporter);
		}

		/// <summary>
		/// Registration happens before any connection is followed, because
		/// GetOrCreateBoxTreeForConnectionPointIn reads _results[nLocalId] for the tree under
		/// construction and would fail without it; an earlier entry for the same id is overwritten.
		/// </summary>
		private IBoxTree CreateBoxTreeAndRegister(ulong nLocalId, Guid typeGuid)
		{
			IBoxTree boxTree = (IBoxTree)ComponentManager.Singleton.CreateInstance(typeGuid);
			_results[nLocalId] = boxTree;
			_created.Add(nLocalId);
			return boxTree;
		}

		#region IImplementationPartFactory<LDImplementationPart> Members

		#region Not used objects

		public LDImplementationPart CreateImplementationPart(Comment comment)
		{
			// Debug.Fail only stops debug builds; in a release build the id is still removed from
			// pending and null is returned.
			Debug.Fail("Comments should have been processed outside of the network generation.");
			_pending.Remove(comment.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Error error)
		{
			// Error objects produce no tree; the warning is reported once for each such object.
			_reporter.ReportWarning(Resources.ImportWarning_FBD_ErrorIgnored);
			
			_pending.Remove(error.LocalId);
			return null;
		}

		/// <summary>
		/// Connectors and continuations are dropped silently; if one is reached through a
		/// connection, the null result makes the caller substitute an empty operand.
		/// </summary>
		public LDImplementationPart CreateImplementationPart(Connector connector)
		{
			_pending.Remove(connector.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Continuation continuation)
		{
			_pending.Remove(continuation.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(ActionBlock actionBlock)
		{
			_reporter.ReportWarning(Resources.ImportWarning_FBD_ActionBlockIgnored);
			
			_pending.Remove(actionBlock.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Step step)
		{
			_reporter.ReportWarning(Resources.ImportWarning_LD_StepIgnored);

			_pending.Remove(step.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(MacroStep macroStep)
		{
			_reporter.ReportWarning(Resources.ImportWarning_LD_MacroStepIgnored);

			_pending.Remove(macroStep.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(JumpStep jumpStep)
		{
			_reporter.ReportWarning(Resources.ImportWarning_LD_JumpStepIgnored);

			_pending.Remove(jumpStep.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Transition transition)
		{
			_reporter.ReportWarning(Resources.ImportWarning_LD_TransitionIgnored);

			_pending.Remove(transition.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Divergence divergence)
		{
			_reporter.ReportWarning(Resources.ImportWarning_LD_DivergenceIgnored);

			_pending.Remove(divergence.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Convergence convergence)
		{
			_reporter.ReportWarning(Resources.ImportWarning_LD_ConvergenceIgnored);

			_pending.Remove(convergence.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Action action)
		{
			_reporter.ReportWarning(Resources.ImportWarning_LD_ActionIgnored);

			_pending.Remove(action.LocalId);
			return null;
		}

		#endregion

		#region Used objects

		/// <summary>
		/// No call type is passed, so CreateBoxTreeBox warns about the missing call type and
		/// guesses it from AlternativeText; with no instance name, an identifier gives POUFunction.
		/// </summary>
		public LDImplementationPart CreateImplementationPart(VendorElement vendorElement)
		{
			_pending.Remove(vendorElement.LocalId);
			return CreateBoxTreeBox(vendorElement.LocalId, null, vendorElement.AlternativeText, null,
			                        vendorElement.InputVariables, vendorElement.InOutVariables, vendorElement.OutputVariables, vendorElement.AddData);
		}

		public LDImplementationPart CreateImplementationPart(Block block)
		{
			_pending.Remove(block.LocalId);
			return CreateBoxTreeBox(block.LocalId, block.FBDCallType, block.TypeName, block.InstanceName,
			                        block.InputVariables, block.InOutVariables, block.OutputVariables, block.AddData);
		}

		/// <summary>
		/// An in-variable is a leaf: it has no input connection, so no recursion happens and only
		/// its expression and flags are set.
		/// </summary>
		public LDImplementationPart CreateImplementationPart(InVariable inVariable)
		{
			_pending.Remove(inVariable.LocalId);

			IBoxTreeOperand boxTree = (IBoxTreeOperand)CreateBoxTreeAndRegister(inVariable.LocalId, GUID_BOXTREEOPERAND);
			if (boxTree.Operand != null)
			{
				boxTree.Operand.OperandExpr = inVariable.Expression;
			}

			// Unlike box inputs, the flags go straight onto this operand's own Flags.
			PLCopenXML.Ladder.GOBHelper.SetFlags(boxTree.Flags,
			                                     inVariable.Negated,
			                                     inVariable.Edge,
			                                     inVariable.Storage);

			ReadAddData(inVariable.AddData, boxTree, _reporter);

			return new LDImplementationPart(boxTree, null);
		}

		public LDImplementationPart CreateImplementationPart(OutVariable outVariable)
		{
			_pending.Remove(outVariable.LocalId);

			// Builds an assign whose output operand carries the variable's expression and
			// modifiers, with neither the jump nor the return flag set.
			return CreateBoxTreeAssign(outVariable.LocalId, outVariable.Expression, outVariable.Negated, outVariable.Edge, outVariable.Storage,
			                           outVariable.ConnectionPointIn, false, false, outVariable.AddData);
		}

		public LDImplementationPart CreateImplementationPart(InOutVariable inOutVariable)
		{
			_pending.Remove(inOutVariable.LocalId);
			
			// The id is removed before the warning, so the variable does not stay pending even
			// though nothing is built.
			_reporter.ReportWarning(Resources.ImportWarning_FBD_InOutVariableIgnored);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Label label)
		{
			Debug.Fail("Labels should have been processed outside of the network generation.");
			_pending.Remove(label.LocalId);
			return null;
		}

		public LDImplementationPart CreateImplementationPart(Jump jump)
		{
			_pending.Remove(jump.LocalId);

			// The jump label becomes the output operand's expression and the Jump flag is set;
			// negation and modifiers are always cleared.
			return CreateBoxTreeAssign(jump.LocalId, jump.Label, false, EdgeModifier.None, StorageModifier.None,
			                           jump.ConnectionPointIn, true, false, jump.AddData);
		}

		public LDImplementationPart CreateImplementationPart(Return ret)
		{
			_pending.Remove(ret.LocalId);

			// Passing no expression leaves the output operand's expression untouched; only the
			// Return flag marks it.
			return CreateBoxTreeAssign(ret.LocalId, null, false, EdgeModifier.None, StorageModifier.None,
			                           ret.ConnectionPointIn, false, true, ret.AddData);
		}

		public LDImplementationPart CreateImplementationPart(Coil coil)
		{
			_pending.Remove(coil.LocalId);

			return CreateBoxTreeAssign(coil.LocalId, null, coil.Negated, EdgeModifier.None, coil.Storage,
			                           coil.ConnectionPointIn, false, false, coil.AddData);
		}

		public LDImplementationPart CreateImplementationPart(Contact contact)
		{
			_pending.Remove(contact.LocalId);

			return CreateBoxTreeAssign(contact.LocalId, null, contact.Negated, EdgeModifier.None, contact.Storage,
			                           contact.ConnectionPointIn, false, false, contact.AddData);
		}

		public LDImplementationPart CreateImplementationPart(LeftPowerRail leftPowerRail)
		{
			_pending.Remove(leftPowerRail.LocalId);

			// With no connection point, nothing is followed, so the assign always receives the
			// "???" placeholder as its right-hand value.
			return CreateBoxTreeAssign(leftPowerRail.LocalId, null, false, EdgeModifier.None, StorageModifier.None,
			                           null, false, false, leftPowerRail.AddData);
		}

		public LDImplementationPart CreateImplementationPart(RightPowerRail rightPowerRail)
		{
			// No need to construct anything because it is automatically created by a Coil. 
			return null;
		}

		#endregion

		// bNegated, bInitial/bPrevious, storageModifier are set in the variable properties in ElreVia.
		// bEdge and edgeModifier are set by the F_TRIG or R_TRIG block in ElreVia.

		private LDImplementationPart CreateBoxTreeBox(ulong nLocalId,
		                                              string stCallType, string stTypeName, string stInstanceName,
		                                              IList<BoxInputVariable> inputVariables, IList<BoxInOutVariable> inOutVariables, IList<BoxOutputVariable> outputVariables, AddData addData)
		{
			// Call type is resolved first, then inputs, in-outs and outputs are processed in that
			// order, each recursively building the tree connected to it. The network returned is
			// the ConnectedToExistingNetwork of the last input or in-out that reported one, or
			// null if none did.
			IBoxTreeBox boxTree = (IBoxTreeBox)CreateBoxTreeAndRegister(nLocalId, GUID_BOXTREEBOX);

			// NWLObject determines the type of a BoxTreeBox from its Declaration and Instance name! That may
			// not be sufficient during import because the declaration might not be inserted yet. Therefore
			// we must set the appropriate type according to our XML.
			INetwork network = null;
			if (stCallType != null)
			{
				// The call type from the XML is used directly, since the declaration may not be
				// known yet.
				switch (stCallType)
				{
					case "program":
						boxTree.CallType = Operator.POUProgram;
						break;
					case "functionblock":
						boxTree.CallType = Operator.POUFunctionBlock;
						break;
					case "function":
						boxTree.CallType = Operator.POUFunction;
						break;
					case "action":
						boxTree.CallType = Operator.POUAction;
						break;
					case "method":
						boxTree.CallType = Operator.Method;
						break;
					case "super":
						boxTree.CallType = Operator.Super;
						break;
					case "operator":
						{
							// Only the first token of the type name is examined; if it scans as a
							// binary operator, that operator becomes the call type, otherwise the
							// call type is None.
							IScanner scanner = LanguageModelMgr.CreateScanner(stTypeName, false, false, false, false);
							IToken token;
							if (scanner.GetNext(out token) == TokenType.BinaryOperator)
								boxTree.CallType = scanner.GetOperator(token);
							else
								boxTree.CallType = Operator.None;
						}
						break;
					default:
						// An unknown call type is reported as an error, but the box is still built
						// with call type None.
						_reporter.ReportError(String.Format(Resources.ImportError_CallTypeMalformed, stCallType));
						boxTree.CallType = Operator.None;
						break;
				}
			}
			else
			{
				// Without a call type, an identifier type name gives a function block when an
				// instance name exists and a function otherwise; for example type "TON" with
				// instance "t1" gives POUFunctionBlock, and "MyFunc" without instance gives
				// POUFunction.
				_reporter.ReportWarning(Resources.ImportWarning_CallTypeMissing);
				if (stTypeName != null)
				{
					IScanner scanner = LanguageModelMgr.CreateScanner(stTypeName, false, false, false, false);
					IToken matchToken;
					if (scanner.Match(TokenType.Identifier, false, out matchToken) > 0)
					{
						if (stInstanceName != null)
							boxTree.CallType = Operator.POUFunctionBlock;
						else
							boxTree.CallType = Operator.POUFunction;
					}
					else if (matchToken.Type == TokenType.BinaryOperator)
						boxTree.CallType = scanner.GetOperator(matchToken);
					else
						boxTree.CallType = Operator.None;
				}
				else
					boxTree.CallType = Operator.None;
			}

			if (stTypeName != null)
				boxTree.BoxType = stTypeName;
			// The instance expression is cleared first, so a box without an instance name ends
			// with a null instance expression rather than one left from creation.
			if (boxTree.Instance != null)
				boxTree.Instance.OperandExpr = null;
			if (stInstanceName != null && boxTree.Instance != null)
				boxTree.Instance.OperandExpr = stInstanceName;

			// Add parameters.
			if (inputVariables != null && boxTree.InputParams != null)
			{
				// Only the first input is checked, case-insensitively, so "EN" or "En" in first
				// position switches En on; it is still added as an ordinary parameter by the loop
				// below.
				if (inputVariables.Count > 0 && inputVariables[0].FormalParameter != null &&
				    inputVariables[0].FormalParameter.ToLowerInvariant() == "en" &&
				    boxTree is IBoxTreeBox5)
				{
					(boxTree as IBoxTreeBox5).En = true;
				}

				// The parameter is appended before its source is followed, so parameter i exists
				// when recursion from this box looks up names.
				for (int i = 0; i < inputVariables.Count; i++)
				{
					string stFormalParameter = inputVariables[i].FormalParameter ?? String.Empty;
					
					// Add formal parameter to the list with empty connection (to be completed later).
					boxTree.InputParams.AppendParam(stFormalParameter, String.Empty);
					
					// Follow the connection, create the IBoxTree.
					string stUnusedFormalParameter;
					bool bConnectedToExistingBoxTree;
					LDImplementationPart implPart = GetOrCreateBoxTreeForConnectionPointIn(nLocalId,
					                                                                   inputVariables[i].ConnectionPointIn,
					                                                                   out stUnusedFormalParameter,
					                                                                   out bConnectedToExistingBoxTree);
					// A later input that reports a network replaces an earlier one.
					if (implPart != null)
					{
						if (implPart.ConnectedToExistingNetwork != null)
							network = implPart.ConnectedToExistingNetwork;
						
						// In the linked case ConnectToExistingBoxTree has already appended a demux
						// link to this box, so the child is appended here only when a new tree was
						// built.
						if (!bConnectedToExistingBoxTree && implPart.BoxTree != null)
						{
							// Add to parent box.
							boxTree.AppendInputItem(implPart.BoxTree);
							
							// Important: setting the flags must happen AFTER creating child items and before upgrade, see ST implementation.
							PLCopenXML.Ladder.GOBHelper.SetFlags(implPart.BoxTree.Flags, inputVariables[i].Negated, inputVariables[i].Edge, inputVariables[i].Storage);
						}
					}
				}
			}
			
			// In-outs are appended to the input parameter list after the plain inputs, and EN is
			// not checked for them.
			if (inOutVariables != null && boxTree.InputParams != null)
			{
				for (int i = 0; i < inOutVariables.Count; i++)
				{
					string stFormalParameter = inOutVariables[i].FormalParameter ?? String.Empty;
					
					// Add formal parameter to the list with empty connection (to be completed later).
					boxTree.InputParams.AppendParam(stFormalParameter, String.Empty);
					
					// Follow the connection, create the IBoxTree.
					string stUnusedFormalParameter;
					bool bConnectedToExistingBoxTree;
					LDImplementationPart implPart = GetOrCreateBoxTreeForConnectionPointIn(nLocalId,
					                                                                   inOutVariables[i].ConnectionPointIn,
					                                                                   out stUnusedFormalParameter,
					                                                                   out bConnectedToExistingBoxTree);
					if (implPart != null)
					{
						if (implPart.ConnectedToExistingNetwork != null)
							network = implPart.ConnectedToExistingNetwork;
						
						if (!bConnectedToExistingBoxTree && implPart.BoxTree != null)
						{
							// Add to parent box.
							boxTree.AppendInputItem(implPart.BoxTree);
							
							// Important: setting the flags must happen AFTER creating child items and before upgrade, see ST implementation.
							PLCopenXML.Ladder.GOBHelper.SetFlags(implPart.BoxTree.Flags, inOutVariables[i].Negated, inOutVariables[i].Edge, inOutVariables[i].Storage);
						}
					}
				}
			}

			if (outputVariables != null && boxTree.OutputParams != null)
			{
				// ENO is detected only on the first output, case-insensitively, as with EN.
				if (outputVariables.Count > 0 && outputVariables[0].FormalParameter != null &&
				    outputVariables[0].FormalParameter.ToLowerInvariant() == "eno" &&
				    boxTree is IBoxTreeBox5)
				{
					(boxTree as IBoxTreeBox5).Eno = true;
				}

				foreach (BoxOutputVariable outputVariable in outputVariables)
				{
					// Add formal parameter to the list with empty connection (to be completed later).
					string stFormalParameter = outputVariable.FormalParameter ?? String.Empty;
					boxTree.OutputParams.AppendParam(stFormalParameter, String.Empty);

					// Each output takes one of three forms: an operand with the given expression,
					// a null slot when another object connects to this output, or an operand with
					// an empty expression.
					if (boxTree.Outputs != null)
					{
						if (outputVariable.ConnectionPointOut != null &&
						    outputVariable.ConnectionPointOut.Expression != null)
						{
							IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
							operand.OperandExpr = outputVariable.ConnectionPointOut.Expression;
							PLCopenXML.Ladder.GOBHelper.SetFlags(operand.Flags,
							                  outputVariable.Negated, outputVariable.Edge, outputVariable.Storage);
							boxTree.Outputs.AppendOutputItem(operand);
						}
						else
						{
							GraphicalObjectBase destinationJump;
							int nDestinationJumpInputIndex;
							if (ExistsOutputConnection(nLocalId, outputVariable.FormalParameter,
							                           out destinationJump, out nDestinationJumpInputIndex))
							{
								// The null slot is how ConnectToExistingBoxTree later finds which
								// output a connecting object uses, by taking the first null entry
								// in Outputs.List.
								boxTree.Outputs.AppendOutputItem(null);

								IBoxTree jumpBoxTree;
								// A deferral is recorded only when the destination is already in
								// _results; otherwise the negation and modifiers of this output
								// are not kept.
								_results.TryGetValue(destinationJump.LocalId, out jumpBoxTree);
								if (jumpBoxTree != null)
								{
									_flagsDeferrals.Add(new FlagsDeferral(jumpBoxTree, nDestinationJumpInputIndex,
									                                      outputVariable.Negated, outputVariable.Edge, outputVariable.Storage));
								}
							}
							else
							{
								IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
								operand.OperandExpr = String.Empty;
								PLCopenXML.Ladder.GOBHelper.SetFlags(operand.Flags,
								                  outputVariable.Negated, outputVariable.Edge, outputVariable.Storage);
								boxTree.Outputs.AppendOutputItem(operand);
							}
						}
					}
				}
			}

			// Read add-data if there is any.
			ReadAddData(addData, boxTree, _reporter);

			return new LDImplementationPart(boxTree, network);
		}

		private LDImplementationPart CreateBoxTreeAssign(ulong nLocalId, string stExpression, bool bNegated, EdgeModifier edge, StorageModifier storage,
		                                                 ConnectionPointIn connectionPointIn, bool bJump, bool bReturn, AddData addData)
		{
			// The output operand is created before the input is followed, so a later
			// ConnectToExistingBoxTree call can find and extend it.
			IBoxTreeAssign boxTreeAssign = (IBoxTreeAssign)CreateBoxTreeAndRegister(nLocalId, GUID_BOXTREEASSIGN);
			
			if (boxTreeAssign.Outputs != null)
			{
				IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
				if (stExpression != null)
					operand.OperandExpr = stExpression;
				PLCopenXML.Ladder.GOBHelper.SetFlags(operand.Flags, bNegated, edge, storage);
				
				// Jump and Return are set only when Flags exists; SetFlags is called first either
				// way.
				if (operand.Flags != null)
				{
					operand.Flags.Jump = bJump;
					operand.Flags.Return = bReturn;
				}
				
				boxTreeAssign.Outputs.AppendOutputItem(operand);
			}
			
			string stNotUsed;
			bool bConnectedToExistingBoxTree;
			LDImplementationPart implPart = GetOrCreateBoxTreeForConnectionPointIn(nLocalId, connectionPointIn, out stNotUsed,
			                                                                       out bConnectedToExistingBoxTree);
			// In the linked case ConnectToExistingBoxTree sets RValue to its demux link itself, so
			// RValue is taken from the part only when a new tree was built.
			if (!bConnectedToExistingBoxTree && implPart != null && implPart.BoxTree != null)
				boxTreeAssign.RValue = implPart.BoxTree;

			// The "???" operand keeps the assign complete when nothing is connected, for example
			// on the left power rail or on an empty connection point.
			if (boxTreeAssign.RValue == null)
			{
				// Create a dummy for the operand.
				IBoxTreeOperand newOperand = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEOPERAND);
				newOperand.Operand.OperandExpr = "???";
				boxTreeAssign.RValue = newOperand;
			}

			// Read add-data if there is any.
			ReadAddData(addData, boxTreeAssign, _reporter);

			// The network is passed on so the caller can tell that this part is tied to a tree
			// built in another network.
			return new LDImplementationPart(boxTreeAssign, implPart != null ? implPart.ConnectedToExistingNetwork : null);
		}

		/// <summary>
		/// Helper function that follows a connection from a connection point and try to create or connect 
		/// the referenced object with the boxtree created by this implementation part.
		/// </summary>
		/// <param name="nLocalId"></param>
		/// <param name="connectionPointIn"></param>
		/// <param name="stFormalParameter"></param>
		/// <returns>Null if not possible, else a boxtree that can be used as a child box of the box 
		/// created by this implementation part.</returns>
		private LDImplementationPart GetOrCreateBoxTreeForConnectionPointIn(ulong nLocalId, ConnectionPointIn connectionPointIn, out string stFormalParameter,
		                                                                    out bool bConnectedToExistingBoxTree)
		{
			// Both outs are reset first, so every return path leaves them defined.
			stFormalParameter = null;
			bConnectedToExistingBoxTree = false;
			
			if (connectionPointIn != null && connectionPointIn.ConnectionsOrExpression != null)
			{
				if (connectionPointIn.ConnectionsOrExpression is Connections)
				{
					// Only the first input connection is used; any further ones are ignored.
					if (((Connections)connectionPointIn.ConnectionsOrExpression).GetInputConnections() != null &&
					    ((Connections)connectionPointIn.ConnectionsOrExpression).GetInputConnections().Count > 0)
					{
						// Ideally we should respect multiple connections, now we just take the first one.
						Connection firstConnection = ((Connections)connectionPointIn.ConnectionsOrExpression).GetInputConnections().FirstOrDefault();
						stFormalParameter = firstConnection.FormalParameter;
						
						// Check if the box tree object of the connected object was already constructed.
						IBoxTree existingConnectedBoxTree;
						_results.TryGetValue(firstConnection.RefLocalId, out existingConnectedBoxTree);
						
						// An already-built source is linked rather than rebuilt, so a source with
						// several consumers exists once.
						if (existingConnectedBoxTree != null)
						{
							IBoxTree newBoxTree = ConnectToExistingBoxTree(new KeyValuePair<ulong, IBoxTree>(firstConnection.RefLocalId, existingConnectedBoxTree),
							                                               new KeyValuePair<ulong, IBoxTree>(nLocalId, _results[nLocalId]),
							                                               stFormalParameter);
							if (newBoxTree != null)
							{
								bConnectedToExistingBoxTree = true;
								
								// If this is a jump it is connected and we need to return it.
								INetwork connectedNetwork;
								// Only sources from networks already passed to Finish have an
								// entry, so for a source in the current network this yields null.
								_networks.TryGetValue(firstConnection.RefLocalId, out connectedNetwork);
								return new LDImplementationPart(newBoxTree, connectedNetwork);
							}
						}
						
						// We ignore the other connections and take the first of each ConnectionPointIn.
						GraphicalObjectBase connectedObject = _ld[firstConnection.RefLocalId];
						if (connectedObject == null)
							return null;
						
						// Let that object's part factory generate the LD implementation part
						LDImplementationPart implPart = connectedObject.CreateImplementationPart<LDImplementationPart>(this);
						// A part without a tree is replaced by an empty operand that is not
						// registered in _results, so the parent still gets a child.
						if(implPart == null || implPart.BoxTree == null)
						{
							IBoxTreeOperand emptyOperand = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEOPERAND);
							if (emptyOperand.Operand != null)
							{
								emptyOperand.Operand.OperandExpr = String.Empty;
							}

							implPart = new LDImplementationPart(emptyOperand, null);
						}

						return implPart;
					}
				}
				else
				{
					if (connectionPointIn.ConnectionsOrExpression is Expression)
					{
						// An inline expression becomes an operand tree directly; it is not
						// registered under any local id.
						IBoxTreeOperand operandBoxTree = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEOPERAND);
						if (operandBoxTree.Operand != null)
						{
							operandBoxTree.Operand.OperandExpr = ((Expression)connectionPointIn.ConnectionsOrExpression).ExpressionText;
						}
						return new LDImplementationPart(operandBoxTree, null);
					}
					else
					{
						Debug.Fail("Unknown ConnectionsOrExpression type.");
					}
				}
			}

			// Null is returned for a missing connection point, an empty connection list, or an
			// unknown content type.
			return null;
		}

		private IBoxTree ConnectToExistingBoxTree(KeyValuePair<ulong, IBoxTree> source, // Existing connection
		                                          KeyValuePair<ulong, IBoxTree> destinationUnderConstruction, // Newly created.
		                                          string stFormalParameter)
		{
			// Decides whether the existing source can feed the new destination directly or needs
			// demux links. For a box source, the first null output slot must carry the
			// connection's formal parameter; for example, with output names ["Q","ET"] and List
			// [null, op], the slot is 0 and "Q" matches. Operand sources always pass.
			Debug.Assert(source.Value != null);
			Debug.Assert(destinationUnderConstruction.Value != null);

			// Create a new link between existing destination and newly created object.
			GraphicalObjectBase destinationObject = _ld[destinationUnderConstruction.Key];
			Debug.Assert(destinationObject != null);

			KeyValuePair<IBoxTree, int>? destinationInfo = null;
			if (source.Value is IBoxTreeBox || source.Value is IBoxTreeOperand)
			{
				bool bOutputIndexOK;
				if (source.Value is IBoxTreeBox)
				{
					// Check if formal parameter is the one we are looking for and create a Demux if yes (parent is a box).
					int nOutputIndex = -1;
					IOperand[] outputOperands = ((IBoxTreeBox)source.Value).Outputs != null ? ((IBoxTreeBox)source.Value).Outputs.List : null;
					if (outputOperands != null)
					{
						for (int i = 0; i < outputOperands.Length; i++)
						{
							if (outputOperands[i] == null)
							{
								nOutputIndex = i;
								break;
							}
						}
					}
					
					string stParentFormalParameter = ((IBoxTreeBox)source.Value).OutputParams != null &&
					                                 ((IBoxTreeBox)source.Value).OutputParams.Names != null &&
					                                 nOutputIndex >= 0 && nOutputIndex < ((IBoxTreeBox)source.Value).OutputParams.Names.Length ?
					                                 ((IBoxTreeBox)source.Value).OutputParams.Names[nOutputIndex] : null;

					bOutputIndexOK = (stFormalParameter == stParentFormalParameter);
				}
				else
				{
					bOutputIndexOK = true;
				}
				
				if (bOutputIndexOK)
				{
					GraphicalObjectBase otherDestinationObject;
					int nDestinationInputIndex;
					// Finds the consumer that already uses this source output, along with its
					// input index in that consumer's connection list.
					if (ExistsOutputConnection(source.Key, stFormalParameter,
					                           out otherDestinationObject, out nDestinationInputIndex))
					{
						IBoxTree outputBox;
						_results.TryGetValue(otherDestinationObject.LocalId, out outputBox);
						Debug.Assert(outputBox != null);
						
						// Prefer operand over output (if jump is already available).
						if (outputBox is IBoxTreeAssign)
						{
							// An out-variable, jump or return reading the same output as an
							// existing assign becomes another output operand of that assign, so no
							// demux is needed and the source itself is returned.
							if (destinationObject is OutVariable || destinationObject is Jump || destinationObject is Return)
							{
								// Add these destinations to existing outputs.
								IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
								if (destinationObject is OutVariable)
								{
									operand.OperandExpr = ((OutVariable)destinationObject).Expression;
									operand.Flags.Jump = false;
									operand.Flags.Return = false;
									PLCopenXML.Ladder.GOBHelper.SetFlags(operand.Flags,
									                  ((OutVariable)destinationObject).Negated,
									                  ((OutVariable)destinationObject).Edge,
									                  ((OutVariable)destinationObject).Storage);
								}
								else if (destinationObject is Jump)
								{
									operand.OperandExpr = ((Jump)destinationObject).Label;
									operand.Flags.Jump = true;
									operand.Flags.Return = false;
									PLCopenXML.Ladder.GOBHelper.SetFlags(operand.Flags,
									                  false, EdgeModifier.None, StorageModifier.None);
								}
								else if (destinationObject is Return)
								{
									operand.Flags.Jump = false;
									operand.Flags.Return = true;
									PLCopenXML.Ladder.GOBHelper.SetFlags(operand.Flags,
									                  false, EdgeModifier.None, StorageModifier.None);
								}
								
								if (((IBoxTreeAssign)outputBox).Outputs != null)
									((IBoxTreeAssign)outputBox).Outputs.AppendOutputItem(operand);
							}
							else
							{
								// Other destinations need a demux, identified by the earlier
								// consumer tree and its input index.
								destinationInfo = new KeyValuePair<IBoxTree, int>(outputBox, nDestinationInputIndex);
							}
						}
						else
						{
							destinationInfo = new KeyValuePair<IBoxTree, int>(outputBox, nDestinationInputIndex);
						}
					}
					else
					{
						Debug.Fail("Connection expected.");
					}
				}
			}
			
			if (destinationInfo != null)
			{
				// Get existing destination box (source must already exist).
				INetwork network;
				// A source from an earlier network is linked in that network; otherwise the
				// current one is used.
				if (!_networks.TryGetValue(source.Key, out network))
					network = _currentNetwork;
				Debug.Assert(network != null);
				
				// Search through box trees for a demux with requested operand.
				IBoxTreeDemux demux = null;
				// A demux whose input is already this source is reused, so one source gets one
				// writing demux.
				for (int i = 0; i < network.NetworkItemCount; i++)
				{
					IBoxTree tree = network.GetTree(i);
					if (tree is IBoxTreeDemux && ((IBoxTreeDemux)tree).Input == source.Value)
					{
						demux = (IBoxTreeDemux)tree;
						break;
					}
				}
				
				if(demux == null)
				{
					// Insert a new Demux into network.
					int nNewVarId = Math.Abs(Guid.NewGuid().GetHashCode());
					demux = (IBoxTreeDemux)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEDEMUX);
					demux.SetInputTree(0, source.Value);
					demux.VarId = nNewVarId;
					// The writing demux takes over the source and is placed at the front of the
					// network's tree list.
					network.InsertTree(0, demux);
					
					IBoxTreeDemux newSourceDemux = (IBoxTreeDemux)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEDEMUX);
					newSourceDemux.VarId = nNewVarId;
					
					// Reconnect old destination (but only if it is not from as Demux created here -> more than one output was
					// already used, e.g. existing connection to Operand and now create Jump).
					if (destinationInfo.Value.Key is IBoxTreeAssign)
						((IBoxTreeAssign)destinationInfo.Value.Key).RValue = newSourceDemux;
					else if (destinationInfo.Value.Key is IBoxTreeBox)
					{
						((IBoxTreeBox)destinationInfo.Value.Key).RemoveInputItem(destinationInfo.Value.Value);
						((IBoxTreeBox)destinationInfo.Value.Key).InsertInputItem(destinationInfo.Value.Value, newSourceDemux);
					}
				}

				// Each new destination gets its own reading demux with the shared VarId.
				IBoxTreeDemux newLink = (IBoxTreeDemux)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEDEMUX);
				newLink.VarId = demux.VarId;
				
				if (destinationUnderConstruction.Value is IBoxTreeAssign)
					((IBoxTreeAssign)destinationUnderConstruction.Value).RValue = newLink;
				else if (destinationUnderConstruction.Value is IBoxTreeBox)
					((IBoxTreeBox)destinationUnderConstruction.Value).AppendInputItem(newLink);
				
				// We add this new link in a network AFTER the network of the source object (no matter where this target object is).
				// A source in the network under construction gets it when that network is done.
				if (network != _currentNetwork)
					network.AppendTree(_results[_nTerminalLocalId]);
				
				return newLink;
			}
			else
			{
				// Simple one-to-one connection.
				return source.Value;
			}
		}

		private bool ExistsOutputConnection(ulong nLocalId, string stFormalParameter, out GraphicalObjectBase destinationObject,
		                                    out int nDestinationInputIndex)
		{
			// A linear search over all objects of the diagram; the first input whose reference id
			// and formal parameter both match wins, with a null parameter matching only null.
			foreach(GraphicalObjectBase targetObject in _ld.UniqueIdGenerator.GetAllObjects())
			{
				Connection[] inputs = targetObject.GetInputConnections().ToArray();
				if (inputs != null)
				{
					for (int i = 0; i < inputs.Length; i++)
					{
						if (inputs[i].RefLocalId == nLocalId && inputs[i].FormalParameter == stFormalParameter)
						{
							destinationObject = targetObject;
							// The index is the position in that object's input connection list;
							// for example, with inputs [ref 5 "Q", ref 7 null], searching for (7,
							// null) gives 1.
							nDestinationInputIndex = i;
							return true;
						}
					}
				}
			}

			destinationObject = null;
			nDestinationInputIndex = -1;
			
			return false;
		}


		#endregion

		#region IImplementationPartFactory<LDImplementationPart> Members

		/// <summary>
		/// Used to upgrade variabled on OutputConnections to a jump, respectively a return and its input variable.
		/// </summary>
		/// <param name="network"></param>
		internal void Finish(INetwork network)
		{
			// Flags are upgraded only after the whole network exists, because upgrade would
			// otherwise overwrite them with declaration modifiers.
			foreach (FlagsDeferral d in _flagsDeferrals)
			{
				IFlags flags = null;
				
				if (d.BoxTree is IBoxTreeBox)
				{
					IBoxTreeBox box = (IBoxTreeBox)(d.BoxTree);
					
					// Gets the flags out of this box's input at the input index of the Jump
					if (box.InputItemList != null && d.InputIndex < box.InputItemList.Length)
					{
						flags = box.InputItemList[d.InputIndex].Flags;
					}
				}
				else if (d.BoxTree is IBoxTreeAssign)
				{
					IBoxTreeAssign box = (IBoxTreeAssign)(d.BoxTree);
					if (box.RValue != null)
					{
						flags = box.RValue.Flags;
					}
				}
				else if (d.BoxTree is IBoxTreeDemux)
				{
					IBoxTreeDemux box = (IBoxTreeDemux)(d.BoxTree);
					flags = box.Flags;
				}
				else if (d.BoxTree is IBoxTreeOperand)
				{
					IBoxTreeOperand box = (IBoxTreeOperand)(d.BoxTree);
					flags = box.Flags;
				}
				
				// Set the flags after upgrade (otherwise the values are overwritten by the declaration modifiers).
				PLCopenXML.Ladder.GOBHelper.UpgradeFlags(flags, d.Negated, d.Edge, d.Storage);
			}

			// These entries let later factories find this network for sources built here.
			foreach (ulong nLocalId in _created)
				_networks[nLocalId] = network;
		}

		
		/// <summary>
		/// An immutable record of one output's negation, edge and storage, together with where to
		/// apply them in Finish.
		/// </summary>
		private class FlagsDeferral
		{
			internal readonly IBoxTree BoxTree;
			internal readonly int InputIndex;
			internal readonly bool Negated;
			internal readonly EdgeModifier Edge;
			internal readonly StorageModifier Storage;
			
			internal FlagsDeferral(IBoxTree boxTree, int nInputIndex, bool bNegated, EdgeModifier edge, StorageModifier storage)
			{
				BoxTree = boxTree;
				InputIndex = nInputIndex;
				Negated = bNegated;
				Edge = edge;
				Storage = storage;
			}
		}

		#endregion
	}
}
