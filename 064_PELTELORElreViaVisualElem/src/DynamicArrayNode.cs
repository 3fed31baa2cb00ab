using System;
using System.Diagnostics;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// TypeNode that represents an dynamic array or 
	/// an Node that can generate some sort of EnumaratorObject/Selectin
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{6C16F79C-DD98-4c29-B3BA-7042E3055542}")]
	public class DynamicArrayNode : TypeNode, IDynamicArrayNode
	{
		#region Fields
		[DefaultSerialization("DynamicArrayNodeCounterNode")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		private IBasicTypeNode m_CounterNode ;

		[StorageVersion("3.3.0.0")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		[DefaultSerialization("DynamicArrayNodeFastAccess")]
		private string m_stFastAccessString ;

		[StorageVersion("3.3.0.0")]
		[DefaultSerializationAttribute("ChildTemplate")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		private TypeNode _tnChildTemplate;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// creates an empty DynamicArrayNode
		/// </summary>
		public DynamicArrayNode () :base()
		{
		}
		/// <summary>
		/// Creates an new DynamicArrayNode
		/// </summary>
		/// <param name="parent">The parent ElementType- should be a VisualElemType</param>
		/// <param name="type">The Type of the node</param>
		/// <param name="stName">The name of the node</param>
		/// <param name="ids">A Hashtable containing name/id pairs for localization</param>
		public DynamicArrayNode(TypeNode parent, ITypeNodeType type, String stName, Hashtable ids, LocalizationInfo localizationInfo): base (parent, type, stName,ids,localizationInfo)
		{
			// The child template is built from this node's own type and parented to it, and it is
			// marked as converted just as generated children are.
			TypeTreeGenerator ttg = new TypeTreeGenerator(null);
			_tnChildTemplate = ttg.CreateTypeNodeByTypeNodeType(this, m_TypeNodeType, localizationInfo != null ? localizationInfo.LibraryId : null);
			_tnChildTemplate._Attributes.AttributeConversionDone = true;
		}
		#endregion Constructors

		#region IDynamicArrayNode Members

		/// <summary>
		/// Gets the template for a child of this node. Can be used to look up the attributes. Creating a clone of the template
		/// is not equivalent to creating an instance by calling AddChild, because the attributes and type structure of a clone
		/// are not handled as for real instances of childs of this node.
		/// </summary>
		/// <returns>node of template which contains all attributes for the children of this node</returns>
		public ITypeNode GetChildTemplate()
		{
			return _tnChildTemplate;
		}

		/// <summary>
		/// Adds the given child node, names it by its index and increments the counter node.
		/// </summary>
		/// <param name="child">the child node to add</param>
		public override void AddChild(TypeNode child)
		{
			base.AddChild(child);
			// The index is taken after adding, so the third child is named "[2]". The counter node
			// must exist and hold a value.
			child.Name = String.Format("[{0}]", ChildCount-1);
			TypeSafeInteger ts_Counter = new TypeSafeInteger(m_CounterNode);
			int iCounter = ts_Counter.AsInt;
			m_CounterNode.Value = ts_Counter + 1;
		}

		/// <summary>
		/// Adds the specified amount of items to this dynamic array node. Use this method, instead of
		/// multiple consecutive calls to <code>AddChild</code> to ensure that dependencies between
		/// the nodes will be correctly resolved.
		/// </summary>
		/// <param name="iCount">the number of children to add</param>
		public void AddChildren(int iCount)
		{
			// A zero or negative count adds nothing. OnBeforeMerge relies on this, so it only ever
			// grows the array.
			for(int i = 0; i < iCount; i++)
			{
				AddChild();
			}
		}

		public override void RemoveAllChilds()
		{
			base.RemoveAllChilds();
			m_CounterNode.Value =0;
		}

		/// <summary>
		/// Adds a new Child node of the type specified by TypeNodeType and increments the Counter node
		/// </summary>
		public void AddChild( )
		{
			// The counter is raised before the child is created, and the child is named with the
			// old value. When the counter equals ChildCount, the name matches the index: counter 3
			// gives "[3]" and leaves the counter at 4. A null counter value is first initialized
			// to its type's default.
			System.Diagnostics.Debug.Assert(!(m_CounterNode == null));
			if(m_CounterNode.Value == null)
				m_CounterNode.CreateValueContent();
			TypeSafeInteger ts_Counter = new TypeSafeInteger(m_CounterNode);
			int iCounter = ts_Counter.AsInt;
			m_CounterNode.Value = ts_Counter + 1;
			
			TypeNode tn;
			if(_tnChildTemplate == null)
			{
				// Without a template, pending visualization projects are loaded first so the type
				// tree can be generated.
				ProjectLoadHelper plh = new ProjectLoadHelper();
				if(plh.HaveToLoadProjects)	//Missing Projects should be installed!
					plh.FinishLoadNeededVisuProjects();

				TypeTreeGenerator ttg = new TypeTreeGenerator(null);
				tn = ttg.CreateTypeNodeByTypeNodeType(this, m_TypeNodeType, this._stLibraryId);
				tn._Attributes.AttributeConversionDone = true;
			}
			else
			{
				tn = (TypeNode)_tnChildTemplate.Clone();
				// The clone would otherwise keep the template's parent.
				tn.Parent = this;
			}
			tn.Name = "[" + iCounter + "]";

			// Recomputed after the name is set.
			tn.UpdateCRCIdNumber();

			base.AddChild(tn);
		}

		/// <summary>
		/// Gets/Sets the node holding the ocunter value for this array
		/// </summary>
		public IBasicTypeNode CounterNode
		{
			get { return m_CounterNode; }
			set { m_CounterNode = value; }
		}

		/// <summary>
		/// Gets/Sets the template for the children of this array
		/// </summary>
		public ITypeNode ChildTemplate
		{
			get { return _tnChildTemplate; }
			set { _tnChildTemplate = (TypeNode)value; }
		}

		/// <summary>
		/// Removes a Child element at the specified position
		/// </summary>
		/// <param name="iNumber">The position of the element that should be removed</param>
		public void RemoveChild(int iNumber)
		{
			//vlaue of count must get decreasedbefore removing the child, so that Value content of count node remains correct
			TypeSafeInteger ts_Counter = new TypeSafeInteger(m_CounterNode);
			m_CounterNode.Value = ts_Counter - 1;
			// Only short counters are clamped at zero.
			if(m_CounterNode.Value is short && (short)m_CounterNode.Value < 0)
				m_CounterNode.Value = 0;
			base.RemoveChild(iNumber);
			
			// Renumbers the remaining children without gaps. Removing "[1]" of three children
			// leaves "[0]" and "[1]".
			for(int i=0; i < ChildCount; i++)
			{
				TypeNode tn = (TypeNode)m_alChildren[i];
				tn.Name = String.Format("[{0}]", i);
				tn.UpdateCRCIdNumber();
			}
			if(ChildCount == 0)
				m_CounterNode.Value = 0;
		}

		
		#endregion

		/// <summary>
		/// Calls the visit method of the visitor with this
		/// </summary>
		/// <param name="vis">The visitor object that has to accept</param>
		public override void Accept(ITypeNodeVisitor vis)
		{
			vis.visit(this);
		}


		#region Defaultroperties
		/// <summary>
		/// If set, this property corresponds to IECObject.ActValue
		/// </summary>
		public string FastAccessString
		{
			get { return m_stFastAccessString; }
			set	{ m_stFastAccessString = value; }
		}
		#endregion
		#region Copying/Clone


		public override ITypeNode FlatCopy
		{
			get 
			{
				DynamicArrayNode dan = new DynamicArrayNode(null, m_TypeNodeType, m_stName, null, this.LocalizationInfo);
				dan._sId = _sId;
				dan.m_Attributes = m_Attributes.DeepCopy;
				// Copies the counter node and its whole parent chain as flat copies, so the copy
				// has a parallel but separate ancestry.
				dan.m_CounterNode = (IBasicTypeNode)m_CounterNode.FlatCopy;
				ITypeNode tnDest = dan.m_CounterNode;

				ITypeNode tnNext = m_CounterNode;
				while((tnNext = tnNext.Parent) != null)
				{
					tnDest.Parent = tnNext.FlatCopy;
					tnDest = tnDest.Parent;
				}

				return dan;
			}
		}

		/// <summary>
		/// as adds the old value to the new type node by copying m_Value or calling MergeValue
		/// given typenode is known to be of the same class as this
		/// </summary>
		/// <param name="tnOld">the typenode to be merged into this</param>
		protected override void MergeNode(TypeNode tnOld)
		{
			Debug.Assert(tnOld is DynamicArrayNode);
			// The counter is merged only when both counters are BasicTypeNodes with the same name.
			// Children were already added in OnBeforeMerge.
			if(m_CounterNode is BasicTypeNode)
			{
				BasicTypeNode btn = m_CounterNode as BasicTypeNode;
				DynamicArrayNode dan = tnOld as DynamicArrayNode;
				if(dan.CounterNode is BasicTypeNode && 
						((BasicTypeNode)dan.CounterNode).Name == ((BasicTypeNode)CounterNode).Name)
				btn.Merge((BasicTypeNode)dan.CounterNode);
			}
		}
		/// <summary>
		/// called before merging, allows to add children (for special typenodes)
		/// </summary>
		/// <param name="tnOld">the typenode to be merged into this</param>
		protected override void OnBeforeMerge(TypeNode tnOld)
		{
			AddChildren(tnOld.ChildCount - this.ChildCount);
		}



		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public override object Clone()
		{
			// The parameterless constructor builds no template, so the template is cloned here and
			// reparented to the clone.
			DynamicArrayNode dan = new DynamicArrayNode();
			CloneIntoTypeNode(dan);
			// is serialized (DefaultSerialization)!
			dan.m_CounterNode = CloneHelper.CloneBasicTypeNode(m_CounterNode);
			dan.m_stFastAccessString = CloneHelper.CloneString(m_stFastAccessString);
			if(_tnChildTemplate != null)
			{
				dan._tnChildTemplate = (TypeNode)_tnChildTemplate.Clone();
				dan._tnChildTemplate.Parent = dan;
			}
			
			dan.AfterClone();
			// The parent is set after AfterClone, so the clone points to the source's parent.
			dan.Parent = this.Parent;
			return dan;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Does Something after deserialization
		/// </summary>
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
			if(_tnChildTemplate != null)
			{
				// The template's parent is not part of the stored data and is reattached here.
				_tnChildTemplate.Parent = this;
			}
		}
		#endregion Serialization

	}
}
