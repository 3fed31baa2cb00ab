/*
 * Walks a visual object and its elements to gather SearchableTextBlock entries, each pairing
 * searchable text with a packed VisualSourcePosition. visit(IVisualObject) splits the interface
 * text into lines. Then, for each flattened element that has a description tree, it records the
 * instance name, lets the tree dispatch back into the node visit overloads, and walks the
 * element's input configuration. The field _elemIndexOrID is set per element before its tree and
 * inputs are visited, and the node and input-event helpers read it, so those calls must come after
 * the assignment.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject
{
	class CollectSearchableTextBlocksVisitor : ITypeNodeVisitor
	{
		/// <summary>
		/// The list of found text blocks.
		/// </summary>
		public IList<SearchableTextBlock> Result
		{
			get
			{
				return this._result;
			}
		}

		#region IVisuObjectVisitor Members

		/// <summary>
		/// Visits a visual object.
		/// </summary>
		/// <param name="visualObject">The visual object.</param>
		public void visit(IVisualObject visualObject)
		{
			if (visualObject.Interface.Text != null && visualObject.Interface.Text.Length > 0)
			{
				// Each line's index becomes VisuInputLine, so the first line is 0. An empty line
				// is skipped by the helper but still uses up its index.
				string[] lines = visualObject.Interface.Text.Split('\n');
				for (int i = 0; i < lines.Length; i++)
				{
					this.CreateVisualSourcePosition(lines[i], i, false);
				}
			}

			FlatVisualElementList list = new FlatVisualElementList(visualObject.VisualElemList);
			// all counts every entry, including those without a description tree, so entries with
			// trees at positions 0 and 2 get ElementIndexAll 0 and 2, not 0 and 1.
			int all = 0;
			foreach (FlatVisualElementEntry item in list)
			{
				ITypeNodeTree tree = item.Element.DescriptionTree;
				if (tree != null)
				{
					item.ElementIndexAll = all; //choosed number of element in whole list (inclusive child elements)
                    this._elemIndexOrID = item.ElementIndexOrID;
					//always call both methods - if element is a child, iElemIndexOrID is only temporary
					this.CreateVisualSourcePosition(item.Element.InstanceName, this._elemIndexOrID._iElemIndexOrID, true);
					// Accept dispatches to the visit overloads below, which tag their blocks with
					// the _elemIndexOrID assigned just above.
					tree.Accept(this);
					// The order is name, then tree, then input configuration, and all of them read
					// the same _elemIndexOrID.
					this.CreateVisualSourcePosition(item.Element.InputConfiguration, item.Element, ((IObject)visualObject).MetaObject);
				}
				all++;
			}
		}



		#endregion

		#region ITypeNodeVisitor Members


        private VisualElemIndexOrID _elemIndexOrID;

		public void visit(IBasicTypeNode node)
		{
			if (Utilities.NodeIsVisible(node))
			{
				this.CreateVisualSourcePosition(node);
			}
		}

		public void visit(IPointerTypeNode node)
		{
			if (Utilities.NodeIsVisible(node))
			{
				this.CreateVisualSourcePosition(node);
			}
			// Children are visited whether or not the node itself is visible.
			if (Utilities.NodeHasVisibleChilds(node))
			{
				foreach (ITypeNode child in node)
				{
					child.Accept(this);
				}
			}
		}

		public void visit(IArrayTypeNode node)
		{
			if (Utilities.NodeIsVisible(node))
			{
				this.CreateVisualSourcePosition(node);
			}
			if (Utilities.NodeHasVisibleChilds(node))
			{
				foreach (ITypeNode child in node)
				{
					child.Accept(this);
				}
			}
		}

		public void visit(IStructuredTypeNode node)
		{
			if (Utilities.NodeIsVisible(node))
			{
				this.CreateVisualSourcePosition(node);
			}
			if (Utilities.NodeHasVisibleChilds(node))
			{
				foreach (ITypeNode child in node)
				{
					child.Accept(this);
				}
			}
		}

		/// <summary>
		/// Dynamic array and visualization nodes add no block of their own, and their children are
		/// visited only when the node itself is visible.
		/// </summary>
		public void visit(IDynamicArrayNode node)
		{
			if (Utilities.NodeIsVisible(node))
			{
				foreach (ITypeNode child in node)
				{
					child.Accept(this);
				}
			}
		}

		public void visit(IVisualizationNode node)
		{
			if (Utilities.NodeIsVisible(node))
			{
				foreach (ITypeNode child in node)
				{
					child.Accept(this);
				}
			}
		}

		#endregion

		#region SourcePositions

		private void CreateVisualSourcePosition(ITypeNode node)
		{
			// Only basic nodes carry a value, so other node kinds passed here add nothing.
			IBasicTypeNode n = node as IBasicTypeNode;
			if (n != null)
			{
				if (n.Value != null)
				{
					SearchableTextBlock block = new SearchableTextBlock();
					VisualSourcePosition position = new VisualSourcePosition();
					// The element index is cast to short, so values outside short range wrap.
					position.ElementNumber = (short)(this._elemIndexOrID._iElemIndexOrID);
					position.TypeNodeId = node.IdNumber;

					block.Text = n.Value.ToString();
					// Every block built here stores -1 in the first slot and the packed position
					// in the second, with zero offsets.
					block.PositionIds = new long[] { -1, position.Position };
					block.PositionOffsets = new int[] { 0, 0 };

					// A value whose ToString is empty adds no block.
					if (block.Text.Length > 0) //	skip empty nodes
					{
						this._result.Add(block);
					}
				}
			}
		}

		private void CreateVisualSourcePosition(string st, int iPos, bool bInstanceName)
		{
			if (st != null && st.Length > 0) //	skip empty nodes
			{
				SearchableTextBlock block = new SearchableTextBlock();
				VisualSourcePosition position = new VisualSourcePosition();
				// An instance name marks ElementName with iPos as the element number. Any other
				// text is marked as a compiled input-definition line with iPos as its line number.
				if (bInstanceName)
				{
					position.ElementName = true;
					position.ElementNumber = (short)(iPos);
				}
				else
				{
					position.CompilePosition = true;
					position.VisuInputdefinition = true;
					position.VisuInputLine = iPos;
				}
				block.Text = st;
				block.PositionIds = new long[] { -1, position.Position };
				block.PositionOffsets = new int[] { 0, 0 };

				this._result.Add(block);
			}
		}

		private void CreateVisualSourcePosition(IInputConfiguration inputConfig, IVisualElem elem, IMetaObject mo)
		{
			// A null configuration adds nothing.
			if (inputConfig == null) return;

			IComplexInput[] inputs = inputConfig.ComplexInputs;
			foreach (IComplexInput input in inputs)
			{
				// Complex input trees are visited by this same visitor, so their basic nodes are
				// tagged with the current element's _elemIndexOrID.
				input.DescriptionTree.Accept(this);
			}

			IInputEvent[] events = inputConfig.InputEvents;
			int iEvent = 0;
			foreach (IInputEvent ev in events)
			{
                //do not serach in inputactions that are not compiled
                if (this.CreateVisualSourcePosition(ev, iEvent, elem, mo))
                {
                    // iEvent advances only for events that have actions, so events with 2, 0 and 1
                    // actions get the numbers 0, none and 1.
                    iEvent++;
                }
			}
		}

		private bool CreateVisualSourcePosition(IInputEvent ev, int iEvent, IVisualElem elem, IMetaObject mo)
		{
            //do not serach in inputactions that are not compiled
            if (ev.Actions.Length == 0) return false;


			// This base position is cloned for each action, so setting ConfiguredInputActionNr on
			// one copy leaves evPos unchanged for the next action.
			VisualSourcePosition evPos = VisualSourcePosition.GetCompilePositionForElement(this._elemIndexOrID);
			evPos.ConfiguredInput = true;
			evPos.ConfiguredInputEventNr = iEvent;

			int iAction = 0;
			foreach (IInputAction action in ev.Actions)
			{
				VisualSourcePosition acPos = (VisualSourcePosition)evPos.Clone();
				acPos.ConfiguredInputActionNr = iAction;

				if (action is IFindReplace)
				{
					IFindReplace fr = action as IFindReplace;
					SearchableTextBlock[] blocks = fr.GetSearchableTextBlocks();

					#region special handling for some implementations
					for (int i = 0; i < blocks.Length; i++)
					{ 
						//	special handling for CAAction
						//	concatenate the VisualSourcePosition from the ConfiguredInputActionNr and the SourceForActionNr
						//	The identifying datas (compileposition, ConfiguredInput, ouputtypA etc.)
						//	doesn't change, I found a better solution to split the source position, the actionnr will be still small
						//	with that, the SourcePosition I am searching won't change,
						//	but I can say exact which action calls a searched token
						long acSourcePos = blocks[i].PositionIds[1] & 63;
						// The block's own low six bits (0 to 63) are kept and ORed into the action
						// position. For example, a block position ending in 5 becomes
						// acPos.Position | 5.
						blocks[i].PositionIds[1] = acPos.Position | acSourcePos;
						this._result.Add(blocks[i]);
					}
					#endregion
				}
				else
				{
					SearchableTextBlock block = new SearchableTextBlock();

					// This is the default generation data, which is replaced when the action
					// implements IInputActionHasDeclaration2.
					InputActionCodeGenerationDataBase inputData = new InputActionCodeGenerationDataBase(acPos.Position, elem);
					string declaration = ""; 

					if (ReflectionHelper.CheckImplementsInterface(action, typeof(IInputActionHasDeclaration2).FullName))
					{
						IVariableToDeclare[] declarations = ((IInputActionHasDeclaration2)action).GetVariablesToDeclare(elem);

						foreach (IVariableToDeclare var in declarations)
						{
							List<string> names = new List<string>();
							for (int i = 0; i < var.Count; i++)
							{
								// Each declared variable gets placeholder names, so Count 2 gives
								// __internal_dummy0 and __internal_dummy1, letting code be
								// generated without real names.
								names.Add(string.Format("__internal_dummy{0}", i));
							}
							var.VariableNames = names.ToArray();
						}

						inputData = new InputActionCodeGenerationData(mo.ProjectHandle, mo.ObjectGuid, acPos.Position, elem, declarations, null, 0);
					}
					else
					{
						if (ReflectionHelper.CheckImplementsInterface(action, typeof(IInputActionHasDeclaration).FullName))
						{
							declaration = ((IInputActionHasDeclaration)action).GenerateDeclarationSnippet(elem);
						}
					}


					string code = action.GenerateSTCode(inputData);

					// The declaration snippet is set only on the IInputActionHasDeclaration path
					// and is empty otherwise. It goes in front of the generated code.
					declaration += code;

					block.Text = declaration;
					block.PositionIds = new long[] { -1, acPos.Position };
					block.PositionOffsets = new int[] { 0, 0 };

					if (declaration.Length > 0) //	skip empty nodes
					{
						this._result.Add(block);
					}
				}

				iAction++;
			}

			if (iAction > 0)
			{
				return true;
			}
			return false;
		}

		#endregion


		/// <summary>
		/// Result returns this list itself, so blocks from repeated visit calls accumulate here.
		/// </summary>
		private LList<SearchableTextBlock> _result = new LList<SearchableTextBlock>(); 
	}
}
