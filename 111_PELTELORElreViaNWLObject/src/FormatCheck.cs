/*
 * Walks a network list implementation with a visitor that moves or clears modifier flags on
 * box-tree items, and defines the messages through which format-check findings are shown and
 * repaired on request. NWLFormatRepairer descends from the implementation object through each
 * network into its box trees. It carries a top-level marker that is set before each network item's
 * tree and cleared by the first node beneath it that resets it. Items whose flags are marked Fixed
 * are left alone, so a repair the user has accepted is not redone. NWLFormatCheckMessage carries a
 * RepairContext; its details handler opens the editor at the message position, prompts the user,
 * applies the chosen action to the item found by id, removes the object's format-check messages
 * and stores the object back.
 */
using System;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
	#region NWLFormatRepairer
	/// <summary>
	/// NWLFormatRepairer
	/// </summary>
	class NWLFormatRepairer : INWLItemVisitor2, INWLItemVisitor, IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
	{
		#region Construction / Initialization
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="parameters">repair instructions</param>
		/// <param name="nProjectHandle">current project</param>
		/// <param name="objGuid">guid of NWL implementation object</param>
		/// <param name="dm">display mode</param>
		public NWLFormatRepairer(RepairerParams parameters, int nProjectHandle, Guid objGuid, NWLDisplayMode dm)
		{
			// Each flag is read by masking; an option is on only when all bits of its tested value
			// are set.
			_bTransferFromRValueToAssignment = ((parameters & RepairerParams.TransferFromRValueToAssignment) > 0);
			// ClearTopLevelAssignmentModifier is bits 1 and 2 together, so with parameters = 1
			// only the right-value transfer is on, while with parameters = 3 all three options are
			// on.
			_bClearTopLevelAssignmentModifier = (parameters & RepairerParams.ClearTopLevelAssignmentModifier) == RepairerParams.ClearTopLevelAssignmentModifier;
			_bTransferFromInputToBoxInput = ((parameters & RepairerParams.TransferFromInputToBoxInput) > 0);
			_typeProvider = new TypeProvider();
			// Bound to this project and object so VisitBox can ask whether a box is wired and
			// whether an operand is pure ladder.
			_typeProvider.Initialize(nProjectHandle, objGuid);
			_dm = dm;
		}
		#endregion

		#region Implementation of INWLItemVisitor
		public void Visit(INWLImplementationObject impl)
		{
			if (null == impl)
				throw new ArgumentNullException("impl");
			// Networks are visited in index order; casting to INetwork4 routes each one through
			// Accept back into Visit(INetwork).
			for (int i = 0; i < impl.NetworkList.Length; i++)
			{
				INetwork inw = impl.GetNetwork(i);
				(inw as INetwork4).Accept(this);
			}
		}
		public void Visit(INetwork inw)
		{
			if (null == inw)
				throw new ArgumentNullException("inw");
			INetworkWithIL inwil = inw as INetworkWithIL;
			// A network with IL active is skipped as a whole, so none of its trees are repaired.
			if (null != inwil && inwil.ILActive)
				return;
			for (int i = 0; i < inw.NetworkItemCount; i++)
			{
				// top-level element
				_bTopLevelElement = true;
				// The marker is reset for every item so each tree's root sees itself as top level;
				// the root's own visit then clears it for its descendants.
				IBoxTree ibt = inw.GetTree(i);
				if (null != ibt)
					ibt.Visit(this);
			}
		}
		public void Visit(IILStatement iILStatement)
		{
			if (null == iILStatement)
				throw new ArgumentNullException("iILStatement");
			// no repair on IL statements
		}
		#endregion

		#region INWLItemVisitor2 Members

		public void Visit(IOperand iop)
		{
			if (null == iop)
				throw new ArgumentNullException("iop");
			// An operand reached through this interface only ends the top-level state.
			_bTopLevelElement = false;
		}

		#endregion

		#region Implementation of IBoxTreeVisitor
		public void Visit(IBoxTreeParallel ibtp)
		{
			if (null == ibtp)
				throw new ArgumentNullException("ibtp");
			_bTopLevelElement = false;
			// The input is visited before the branch trees, and all of them see the marker
			// cleared.
			if (null != ibtp.Input)
				ibtp.Input.Visit(this);
			IBoxTree[] trees = ibtp.Trees;
			foreach (IBoxTree tree in trees)
				tree.Visit(this);
			return;
		}
		public void Visit(IBoxTreeTerminator ibtt)
		{
			if (null == ibtt)
				throw new ArgumentNullException("ibtt");
			_bTopLevelElement = false;
		}
		#endregion

		#region Implementation of IBoxTreeVisitor3
		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			if (null == ibtdm)
				throw new ArgumentNullException("ibtdm");
			_bTopLevelElement = false;
			if (null != ibtdm.Input)
				ibtdm.Input.Visit(this);
			return;
		}
		/// <summary>
		/// A mux neither clears the top-level marker nor visits any children.
		/// </summary>
		public void VisitMux(IBoxTreeMux ibtm)
		{
			if (null == ibtm)
				throw new ArgumentNullException("ibtm");
			return;
		}
		#endregion

		#region Implementation of IBoxTreeVisitor2
		public void VisitOperand(IBoxTreeOperand ibto)
		{
			if (null == ibto)
				throw new ArgumentNullException("ibto");
			return; // nothing to do
		}
		#endregion

		#region Implementation of IBoxTreeVisitor4
		public void VisitBox(IBoxTreeBox ibtb)
		{
			if (null == ibtb)
				throw new ArgumentNullException("ibtb");
			_bTopLevelElement = false;
			// If the box is wired, none of its inputs count as IL and no flags are moved.
			bool bPureLadder = _typeProvider.Wired(ibtb, _dm, TypeHandlingMode.TypeFromBlockOrIOItm, true, null);
			IBoxTreeBox6 ibtb6 = ibtb as IBoxTreeBox6;
			for (int i = 0; i < ibtb.InputItemList.Length; i++)
			{
				IBoxTree ibt = ibtb.InputItemList[i];
				bool bSomeIL;
				if (bPureLadder)
					bSomeIL = false;
				else
				{
					IBoxTreeOperand ibto = ibt as IBoxTreeOperand;
					// Otherwise an input counts as IL unless it is an operand the provider reports
					// as pure ladder; any non-operand input always counts as IL.
					bSomeIL = (null != ibto && _typeProvider.IsPureLadder(ibto, _dm, TypeHandlingMode.TypeFromBlockOrIOItm, true, null)) ? false : true;
				}
				if (_bTransferFromInputToBoxInput)
				{
					// An input whose Fixed flag is set keeps its flags, because the user has
					// already decided on it.
					if (!(ibt.Flags as Flags).Fixed)
					{
						if (bSomeIL)
						{
							// The input's flags are moved into the box's own slot for input i:
							// copied into a fresh Flags, stored with SetInputFlag, then the
							// input's flags are reset to defaults.
							IFlags2 ib6_flags = new Flags();
							ib6_flags.CopyFrom((ibt.Flags as IFlags2));
							ibtb6.SetInputFlag(i, ib6_flags);
							(ibt.Flags as IFlags2).CopyFrom(new Flags());
						}
					}
				}
				// Recursion happens after the move, so the child is visited with its flags already
				// cleared.
				ibtb.InputItemList[i].Visit(this);
			}
			return;
		}
		public void VisitAssign(IBoxTreeAssign ibta)
		{
			if (null == ibta)
				throw new ArgumentNullException("ibta");
			// The marker is saved before clearing it, so this assignment still knows it is a
			// network root while its right value is visited as non-top-level.
			bool bWaTopLevelElement = _bTopLevelElement;
			_bTopLevelElement = false;
			if (_bClearTopLevelAssignmentModifier)
			{
				// Only a root assignment that is not Fixed has its flags reset to defaults.
				if (bWaTopLevelElement && !(ibta.Flags as Flags).Fixed)
					(ibta.Flags as IFlags2).CopyFrom(new Flags());
			}
			// An operand right value keeps its flags. For any other right value that is not Fixed,
			// its flags overwrite the assignment's and are then reset. Because this runs after the
			// clearing step, with both options on, the assignment ends up holding the right
			// value's flags.
			if (ibta.RValue != null && !(ibta.RValue is IBoxTreeOperand) && _bTransferFromRValueToAssignment)
			{
				if (!(ibta.RValue.Flags as Flags).Fixed)
				{
					(ibta.Flags as IFlags2).CopyFrom((ibta.RValue.Flags as IFlags2));
					(ibta.RValue.Flags as IFlags2).CopyFrom(new Flags());
				}
			}
			if (ibta.RValue != null)
				ibta.RValue.Visit(this);
			return;
		}
		#endregion

		#region Fields
		/// <summary>
		/// True only between the start of a network item and the first node visited that resets it.
		/// </summary>
		private bool _bTopLevelElement;
		private bool _bTransferFromRValueToAssignment;
		private bool _bTransferFromInputToBoxInput;
		private bool _bClearTopLevelAssignmentModifier;
		private TypeProvider _typeProvider;
		private NWLDisplayMode _dm;
		#endregion
	}
	#endregion

	#region NWLFormatCheckMessageCategory
	[TypeGuid("{0986C5DD-CA06-40A7-94E5-BF42DE3DFD91}")]
	public class NWLFormatCheckMessageCategory : IMessageCategory
	{
		#region IMessageCategory Members
		public string Text
		{
			get
			{
				// The category text comes from the resource strings; no icon is supplied.
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLFormatCheckMessageCategory");
			}
		}
		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
	#endregion

	#region NWLFormatCheckMessage
	public class NWLFormatCheckMessage : IMessage3
	{
		#region Construction / Initialization
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="nProjectHandle">project handle</param>
		/// <param name="objectGuid">object guid</param>
		/// <param name="lPosition">position in text</param>
		/// <param name="stText">message text</param>
		/// <param name="severity">severity</param>
		public NWLFormatCheckMessage(int nProjectHandle, Guid objectGuid, long lPosition, string stText, Severity severity, RepairContext repairContext)
		{
			// Stores the location and text of one finding together with the context needed to
			// repair it later.
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_lPosition = lPosition;
			_stText = stText;
			_severity = severity;
			_repairContext = repairContext;
		}
		#endregion

		#region IMessage Members
		public int ProjectHandle { get { return _nProjectHandle; } }
		public Guid ObjectGuid { get { return _objectGuid; } }
		public long Position { get { return _lPosition; } }
		public short PositionOffset { get { return 0; } }
		public short Length { get { return 0; } }
		public string Text { get { return _stText; } }
		public PELTELOR.ElreVia.Core.Messages.Severity Severity { get { return _severity; } }

		#endregion

		#region IMessage3 Members

		/// <summary>
		/// Each read returns a new delegate bound to Authorize, which acts only when its data
		/// argument is a RepairContext, the type returned by DetailsHandlerData.
		/// </summary>
		public Core.Messages.MessageDetailsHandler DetailsHandler { get { return new MessageDetailsHandler(Authorize); } }

		public object DetailsHandlerData { get { return _repairContext; } }

		public System.Drawing.Color FontColor { get { return System.Drawing.Color.Empty; } }

		#endregion

		#region Message details handler, "authorization to modify"
		void Authorize(IMessage msg, object data)
		{
			// Opens the object's default editor view and selects a zero-length range at the
			// message position before prompting, so the user sees the item in question.
			IMetaObjectStub obj = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
			Debug.Assert(null != obj);
			Type t = obj.ObjectType;
			Type[] embTypes = obj.EmbeddedObjectTypes;
			Guid guidEditView = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(t, embTypes);
			PELTELOR.ElreVia.Core.Views.IEditorView ev = SystemInstances.Engine.Frame.OpenEditorView(obj, guidEditView, null);
			if (null != ev)
			{
				long lPos = PositionHelper.CombinePosition(_lPosition, 0);
				ev.Select(lPos, 0);
			}
			int nDocLen = 0;
			if (data is RepairContext)
			{
				RepairContext rc = (RepairContext)data;
				string stCaption = "?";
				PromptResult initialPromptResult = PromptResult.No;
				PromptChoice initialPromptChoice = PromptChoice.YesNoCancel;
				// ClearModifier and LeaveAsIs share the clear-or-leave caption with Yes and No as
				// defaults respectively; TransferRight uses the transfer caption with an OK/Cancel
				// choice. Any other value keeps the "?" caption.
				switch (rc.GuessAction)
				{
					case GuessAction.ClearModifier:
						stCaption = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLClearOrLeave");
						initialPromptResult = PromptResult.Yes;
						break;
					case GuessAction.LeaveAsIs:
						stCaption = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLClearOrLeave");
						initialPromptResult = PromptResult.No;
						break;
					case GuessAction.TransferRight:
						stCaption = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLTransferOrLeave");
						initialPromptResult = PromptResult.Yes;
						initialPromptChoice = PromptChoice.OKCancel;
						break;
				}
				if (!string.IsNullOrEmpty(rc.Hint))
					stCaption = stCaption + "\r\n\r\n" + rc.Hint;
				PromptResult promptres = Common.ShowPrompt(stCaption, initialPromptChoice, initialPromptResult, "NWLAuthorizeModifier");
				// Any answer other than Cancel goes ahead. After No the item is still marked Fixed
				// and its messages are removed, but its flags stay as they are.
				if (PromptResult.Cancel != promptres)
				{
					try
					{
						#region Authorize to apply repair action
						IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
						Debug.Assert(null != metaObject);
						Debug.Assert(SystemInstances.ObjectMgr.IsObjectToModify(metaObject));
						if (metaObject.Object.EmbeddedObjects.Length > 0)
						{
							// The last embedded object is taken as the NWL implementation; if it
							// is not one, nothing is changed or stored.
							INWLImplementationObject2 inwl = metaObject.Object.EmbeddedObjects[metaObject.Object.EmbeddedObjects.Length - 1] as INWLImplementationObject2;
							if (null != inwl)
							{
								// Finds the reported item by its id in a full walk of the
								// implementation.
								NWLItemFinder nwlFinder = new NWLItemFinder(rc.ItemId);
								inwl.Accept(new NWLItemVisitor(nwlFinder));
								if (null != nwlFinder.Item)
								{
									IBoxTree ibt = nwlFinder.Item as IBoxTree;
									if (null != ibt)
									{
										// disable further checks
										(ibt.Flags as Flags).Fixed = true;
										// apply repair action
										if (PromptResult.Yes == promptres || PromptResult.OK == promptres)
										{
											// With Yes, both ClearModifier and LeaveAsIs reset the
											// item's flags to defaults. LeaveAsIs defaults to No,
											// so accepting the default leaves the flags untouched.
											if (rc.GuessAction == GuessAction.ClearModifier || GuessAction.LeaveAsIs == rc.GuessAction)
												(ibt.Flags as IFlags2).CopyFrom(new Flags());
											else if (rc.GuessAction == GuessAction.TransferRight && -1 != rc.ParentItemId)
											{
												// For TransferRight the item must be a IBoxTreeBox6.
												// The parent's flags are moved into the item's input
												// slot IndexInParent, and the parent's flags are
												// reset. A parent id of -1 skips this step.
												NWLItemFinder nwlRightAssignFinder = new NWLItemFinder(rc.ParentItemId);
												inwl.Accept(new NWLItemVisitor(nwlRightAssignFinder));
												if (null != nwlRightAssignFinder.Item)
												{
													IBoxTree ibtRightAssign = nwlRightAssignFinder.Item as IBoxTree;
													if (null != ibtRightAssign)
													{
														IBoxTreeBox6 ibtb6 = ibt as IBoxTreeBox6;
														if (null != ibtb6)
															if (rc.IndexInParent < ibtb6.InputItemList.Length)
															{
																IFlags2 ib6_flags = new Flags();
																ib6_flags.CopyFrom((ibtRightAssign.Flags as IFlags2));
																ibtb6.SetInputFlag(rc.IndexInParent, ib6_flags);
																(ibtRightAssign.Flags as IFlags2).CopyFrom(new Flags());
															}
													}
												}
											}
										}
										// remove other message with the guid
										LList<IMessage> list = new LList<IMessage>(SystemInstances.MessageStorage.GetMessages(NWLImplementationObject.s_formatCheckMessageCategory));
										// remove item
										for (nDocLen = list.Count - 1; nDocLen >= 0; nDocLen--)
											if (list[nDocLen].ObjectGuid == _objectGuid)
												list.RemoveAt(nDocLen);
										// The whole category is cleared and refilled from the
										// filtered copy, so messages for other objects survive.
										// Every message for this object, including this one, is
										// removed.
										SystemInstances.MessageStorage.ClearMessages(NWLImplementationObject.s_formatCheckMessageCategory);
										foreach (IMessage message in list)
											SystemInstances.MessageStorage.AddMessage(NWLImplementationObject.s_formatCheckMessageCategory, message);
									}
								}
								// The object is stored back whenever an NWL implementation was
								// found, even if the item itself was not found.
								SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
							}
						}
						#endregion
					}
					catch
					{
					}
				}
			}
		}
		#endregion

		private string _stText;
		private Severity _severity;
		private int _nProjectHandle;
		private Guid _objectGuid;
		private long _lPosition;
		private RepairContext _repairContext;
	}
	#endregion

	#region NWLAutoFormatCorrectionResultsMessageCategory
	[TypeGuid("{207897CA-D9E6-4537-9118-DF228A267919}")]
	public class NWLAutoFormatCorrectionResultsMessageCategory : IMessageCategory
	{
		#region IMessageCategory Members
		public string Text
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLAutoFormatCorrectionMessageCategory");
			}
		}
		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
	#endregion

	#region NWLAutoFormatCorrectionResultsCheckMessage
	public class NWLAutoFormatCorrectionResultsCheckMessage : IMessage
	{
		#region Construction / Initialization
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="nProjectHandle">project handle</param>
		/// <param name="objectGuid">object guid</param>
		/// <param name="stText">message text</param>
		/// <param name="severity">severity</param>
		public NWLAutoFormatCorrectionResultsCheckMessage(int nProjectHandle, Guid objectGuid, string stText, Severity severity)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_stText = stText;
			_severity = severity;
		}
		#endregion

		#region IMessage Members
		public int ProjectHandle { get { return _nProjectHandle; } }
		public Guid ObjectGuid { get { return _objectGuid; } }
		/// <summary>
		/// Returns -1 because these results have no position in the text.
		/// </summary>
		public long Position { get { return -1; } }
		public short PositionOffset { get { return 0; } }
		public short Length { get { return 0; } }
		public string Text { get { return _stText; } }
		public PELTELOR.ElreVia.Core.Messages.Severity Severity { get { return _severity; } }

		#endregion

		private string _stText;
		private Severity _severity;
		private int _nProjectHandle;
		private Guid _objectGuid;
	}
	#endregion

	#region RepairContext
	public class RepairContext
	{
		/// <summary>
		/// ParentItemId -1 means there is no parent, which makes Authorize skip the transfer.
		/// IndexInParent selects the parent's input slot that receives the flags.
		/// </summary>
		public RepairContext(long lItemId, long IParentItemId, int nIndexInParent, GuessAction guessAction, string stHint = null)
		{
			_lItemId = lItemId;
			_lParentItemId = IParentItemId;
			_nIndexInParent = nIndexInParent;
			_guessAction = guessAction;
			_stHint = stHint;
		}
		public long ItemId { get { return _lItemId; } }
		public long ParentItemId { get { return _lParentItemId; } }
		public int IndexInParent { get { return _nIndexInParent; } }
		public string Hint { get { return _stHint; } }
		public GuessAction GuessAction { get { return _guessAction; } }
		private long _lItemId;
		private long _lParentItemId;
		private int _nIndexInParent;
		private GuessAction _guessAction;
		private string _stHint;
	}
	#endregion

	#region IItemProcessor
	public interface IItemProcessor
	{
		void Process(INWLItem inwlItem);
		bool Finished { get; }
	}
	#endregion

	#region MessageType
	public enum MessageType
	{
		Information,
		Warning,
		Error,
		CriticalError,
		Assertion
	}
	#endregion

	#region RepairerParams
	[FlagsAttribute]
	public enum RepairerParams
	{
		None = 0,
		TransferFromRValueToAssignment = 1,  // left to right
		TransferFromInputToBoxInput = 2,   // upper to lower
		/// <summary>
		/// Has the value 3, so requesting it also sets both transfer bits.
		/// </summary>
		ClearTopLevelAssignmentModifier = TransferFromRValueToAssignment | TransferFromInputToBoxInput,
	}
	#endregion

	#region GuessAction
	public enum GuessAction
	{
		/// <summary>
		/// Selects the prompt caption, the default answer and the repair step in Authorize.
		/// </summary>
		LeaveAsIs = 0,
		ClearModifier = 1,
		TransferRight = 2,
	}
	#endregion
}
