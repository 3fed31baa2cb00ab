/*
 * Walks the type nodes of one visual element at a time and records in a dynamic instances list
 * every node that needs initialization: non-empty text strings, complex-init providers, the
 * targets of multiple-usage pointers, dynamic arrays with children, visualization nodes, and
 * animation blocks reached through a pointer. The caller must set CurrentElement before visiting
 * each element, so that element index and input configuration match the nodes. The text assignment
 * list and type node tree are optional and are passed in through their setters. Two parallel
 * stacks track the enclosing animation pointer and animation block, and the result is read from
 * UsedDynamicInstances.
 */
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// This visitor search in a visualization element (<see cref="IVisualElem"/>) all typenodes which needs
	/// initialization annotation. The found typenodes is stored in the list "_InstancesInfo".
	/// </summary>
	/// <remarks>
	/// Other markers but the searched must be used through class <see cref="UsedAnimationUtilitiy"/>.
	/// </remarks>
	internal class FindDynamicInstancesVisitor : ITypeNodeVisitor
	{
		/// <summary>
		/// Created once by the context's object factory in the constructor and never reset, so it
		/// collects entries across every element visited.
		/// </summary>
		private DynamicInstancesList_Base _InstancesInfo;
		/// <summary>
		/// Set when a basic node triggers animation while the innermost marker is an animation
		/// block; cleared when that block is left.
		/// </summary>
		private bool _usedAnimation = false;
		private IVisualElem _currentVisualElem;
		private IInputConfiguration _currentInputConfig;
		private VisualElemIndexOrID _visualElemIndexOrID;
		/// <summary>
		/// _FlagStack and _TypeStack are always pushed and popped together through Push and Pop, so
		/// their tops describe the same enclosing node.
		/// </summary>
		private System.Collections.Stack _FlagStack = new System.Collections.Stack();
		private System.Collections.Stack _TypeStack = new System.Collections.Stack();
		private CodeGenContext _cgContext;
		private IInstanceNameHelper _elementInstanceNameHelper;
		private TextAssignmentList _textAssignmentList;
		private ITypeNodeTree _typeNodeTree;

		internal FindDynamicInstancesVisitor(CodeGenContext cgContext, ComplexElementInitialization_Base complexElementInit, IInstanceNameHelper elementInstanceNameHelper)
		{
			if (null == cgContext)
				throw new System.ArgumentNullException("cgContext");
			
			_cgContext = cgContext;
			_elementInstanceNameHelper = elementInstanceNameHelper;
			_InstancesInfo = _cgContext.ObjectFactory.CreateDynamicInstancesList(_cgContext, complexElementInit);
		}

		public DynamicInstancesList_Base UsedDynamicInstances
		{
			get { return _InstancesInfo; }
		}

		internal void SetTextAssignmentList(TextAssignmentList textAssignmentList)
		{
			_textAssignmentList = textAssignmentList;
		}

		internal void SetTypeNodeTree(ITypeNodeTree typeNodeTree)
		{
			_typeNodeTree = typeNodeTree;
		}
		
		public void visit(IBasicTypeNode node)
		{
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.MarkerTextstr, "AllocateText"))
			{
				HandleTextStringNode(node);
			}
            if (Utilities.NodeHasOldAttribute(node, CommonAttributes.MarkerComplexElemInitProvider, "ComplexElementInitProvider"))
			{
				_InstancesInfo.AddComplexInitInstance(_currentVisualElem);
			}
			// Counts only when the innermost marker is ANIMATION; with throwIfUnexpectedType true,
			// an unexpected Value type throws ArgumentException.
			if (_FlagStack.Count > 0
				&& (AnimationType)_FlagStack.Peek() == AnimationType.ANIMATION
				&& UsedAnimationUtilitiy.NodeTriggersAnimation(node, true))
			{
				_usedAnimation = true;
			}
		}

		public void visit(IPointerTypeNode node)
		{
            // Pushed before the children are visited, so that an animation block below sees this
            // pointer on top of the stack after popping its own entry.
            if (node.IsPointerToAnimation)
			{
				Push(AnimationType.POINTER_TO_ANIM, node);
			}
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.MarkerMultipleUsage, "MultipleUsage"))
			{
				HandleMultipleUsagePointerNode(node);
			}
			foreach (ITypeNode child in node)
			{
				child.Accept(this);
			}
            if (node.IsPointerToAnimation)
			{
				Pop();
			}
		}

		public void visit(IArrayTypeNode node)
		{
		    foreach (ITypeNode child in node)
		    {
                child.Accept(this);
		    }
		}

        public void visit(IStructuredTypeNode node)
        {
            if (node.IsAnimationFb)
			{
                Push(AnimationType.ANIMATION, node);
            }
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }

            if (node.IsAnimationFb)
            {
                // Example: pointer P pushes POINTER_TO_ANIM, block B pushes ANIMATION, and a basic
                // child sets _usedAnimation; popping B leaves P on top, so P is added with B's
                // type name.
                Pop();
                // test if the AnimationFB was used and the inner most tn stored on the typestack is a pointer to the AnimationFb
				if (_usedAnimation && PeekAnimationType() == AnimationType.POINTER_TO_ANIM)
				{
                    IPointerTypeNode ptn = PeekTypeNode() as IPointerTypeNode;
					Debug.Assert(ptn != null);
					// this is the correct time to add the instance
                    string stOptionalPrefixedType = Utilities.GetTypeWithOptionalNamespacePrefix(node, _cgContext.OptionalTypesMap);
					this._InstancesInfo.AddDynamicInstance(ptn, stOptionalPrefixedType);
				}
				// Cleared for every animation block, whether or not an instance was added, so the
				// next block starts unflagged.
				_usedAnimation = false;
            }
        }

		public void visit(IDynamicArrayNode node)
		{
			// Arrays without children are not registered.
			if (node.ChildCount > 0)
				_InstancesInfo.AddDynamicInstanceArray(node, _typeNodeTree);
			foreach (ITypeNode child in node)
			{
				child.Accept(this);
			}
		}

		public void visit(IVisualizationNode node)
		{
			// Children of a visualization node are not visited.
			_InstancesInfo.AddVisualizationNodeInstance(node, CurrentElementNumberOrID);
		}
	
		public IVisualElem CurrentElement
		{
			set 
			{
				Debug.Assert(null != value);
				_currentVisualElem = value;
				// When the element is not in the flat element list, the index or ID is null, and
				// entries added for this element carry null.
				FlatVisualElementEntry entry = _cgContext.AllElementsFlat.FindElementEntry(_currentVisualElem);
				_visualElemIndexOrID = (entry != null) ? entry.ElementIndexOrID : null;
				_currentInputConfig = Utilities.GetInputConfiguration(_currentVisualElem, _cgContext.DescriptionTrees);
			}
			get { return _currentVisualElem; }
		}
		
		#region private helperfuctions

		private void Push(AnimationType type, ITypeNode node)
		{
			_FlagStack.Push(type);
			_TypeStack.Push(node);

		}

		private void Pop()
		{
			_FlagStack.Pop();
			_TypeStack.Pop();
		}

		private AnimationType PeekAnimationType()
		{
			// Returns INVALID on an empty stack, so the check after an animation block does not
			// throw when no pointer encloses it.
			if (_FlagStack.Count == 0)
				return AnimationType.INVALID;
			return (AnimationType)_FlagStack.Peek();
		}

		private ITypeNode PeekTypeNode()
		{
			return (ITypeNode)_TypeStack.Peek();
		}

		private void HandleMultipleUsagePointerNode(IPointerTypeNode node)
		{
			// Registers the pointer's single target node, not the pointer itself.
			_InstancesInfo.MultipleUsages.AddInstanceIfNeeded(GetPointerChildNode(node));
		}

		private void HandleTextStringNode(IBasicTypeNode node)
		{
			Debug.Assert(null != node);
			string stText = node.Value as string;
			// Non-string or empty values are not registered.
			if (stText != null && stText.Length > 0)
			{
				_InstancesInfo.AddTextstringInstance(node, stText, CurrentElementNumberOrID);
				if (_textAssignmentList != null && TextAssignment.IsTextVariable(node.CompletePath) && _currentVisualElem != null)
				{
					// With a name helper and compiler version GE_V32_0_4, the instance name is
					// passed through GetArrayInstanceName; otherwise the element's own instance
					// name is used.
					if (_elementInstanceNameHelper != null && CompilerVersions.GE_V32_0_4)
						_textAssignmentList.Add(new TextAssignment(_elementInstanceNameHelper.GetArrayInstanceName(_currentVisualElem.InstanceName), node.CompletePath, stText));
					else
						_textAssignmentList.Add(new TextAssignment(_currentVisualElem.InstanceName, node.CompletePath, stText));
				}
			}
		}

		private ITypeNode GetPointerChildNode(IPointerTypeNode node)
		{
			System.Collections.IEnumerator enumerator = node.GetEnumerator();
			// Debug builds assert that the pointer has exactly one child.
			bool bOk = enumerator.MoveNext();
			Debug.Assert(bOk);
			ITypeNode child = (ITypeNode)enumerator.Current;
			bOk = enumerator.MoveNext();
			Debug.Assert(! bOk);
			return child;
		}

		private VisualElemIndexOrID CurrentElementNumberOrID
		{
			get { return _visualElemIndexOrID; }
		}

		private enum AnimationType { INVALID, POINTER_TO_ANIM, ANIMATION};	

		#endregion private helperfunctions
	}
}
