using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Class provides <see cref="System.Collections.IEnumerable"/> interface for class <see cref="ITypeNodeTree"/>.
	/// All <see cref="ITypeNode"/> are returned in a non-recursive matter, means that all nodes of the tree are returned
	/// and not only the topmost once and its sub tree.
	/// </summary>
	/// <example>
	/// The following code block iterates through all <see cref="ITypeNode"/> of tree "myTypeNodeTree"
	/// <code>
	/// foreach (ITypeNode tn in myTypeNodeTree)
	/// {
	///   // do something with TypeNode
	/// }
	/// </code>
	/// </example>
	internal class FlatTypeNodeTreeEnumerator : IEnumerable
	{
		private ITypeNodeTree _TypeNodeTree;
		private ITypeNode _tn;
		/// <summary>
		/// used filter and its use or not use
		/// </summary>
		private ITypeNodeFilterCondition _Filter;

		IEnumerator _enum;

		/// <summary>
		/// Initializes a new instance of the <see cref="FlatTypeNodeTreeEnumerator"/> class.
		/// </summary>
		/// <param name="tnt">The type node tree.</param>
		public FlatTypeNodeTreeEnumerator(ITypeNodeTree tnt)
		{
			_TypeNodeTree = tnt;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FlatTypeNodeTreeEnumerator"/> class (only one type node is enumeratable).
		/// </summary>
		/// <param name="tn">The type node to enumerate.</param>
		public FlatTypeNodeTreeEnumerator(ITypeNode tn)
		{
			_tn = tn;
		}

		/// <summary>
		/// Gets or sets the filter condition (see <see cref="ITypeNodeFilterCondition"/>);
		/// </summary>
		/// <value>The current filter condition.</value>
		public ITypeNodeFilterCondition FilterCondition
		{
			set { _Filter = value; }
			get { return _Filter; }
		}

		/// <summary>
		/// Gets the count off the underling <see cref="ITypeNode"/>s.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			// Counts the nodes that pass the filter set at the time of reading.
			get { return ((TypeNodeEnumerator)this.GetEnumerator()).Count; }
		}

		#region IEnumerable Members

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>The created enumerator.</returns>
		public IEnumerator GetEnumerator()
		{
			// Each call creates a new enumerator at the start, with the filter set at that time.
			_enum = CreateEnumerator();

			return _enum;
		}

		#endregion

		private IEnumerator CreateEnumerator()
		{
			// Throws when neither a tree nor a node was given.
			if (_TypeNodeTree != null)
				return new TypeNodeEnumerator(_TypeNodeTree.TypeNodes, _Filter);
			if (_tn != null)
				return new TypeNodeEnumerator(_tn, _Filter);
			else
				throw new System.InvalidOperationException("no typenode set to enumerate");
		}

		#region TypeNodeEnumerator
		/// <summary>
		/// Class provides <see cref="IEnumerator"/> iterface for <see cref="ITypeNode"/> objects.
		/// </summary>
		/// <remarks>
		/// All <see cref="ITypeNode"/> are returned in "non-recursive" matter, means that all elements of the type node
		/// tree are returned.
		/// </remarks>
		private class TypeNodeEnumerator : IEnumerator
		{
			private ITypeNode[] m_allNodesFlat;
			private int m_iCurrentIndex;
			private ITypeNodeFilterCondition _Filter;

			/// <summary>
			/// Initializes a new instance of the <see cref="TypeNodeEnumerator"/> class for an array of root <see cref="ITypeNode"/> objects.
			/// </summary>
			/// <param name="typenodeRoots">Array of <see cref="ITypeNode"/>.</param>
			public TypeNodeEnumerator(ITypeNode[] typenodeRoots, ITypeNodeFilterCondition filter)
			{
				_Filter = filter;
				Init(typenodeRoots);
			}

			public TypeNodeEnumerator(ITypeNode typenode, ITypeNodeFilterCondition filter)
				: this(new ITypeNode[] { typenode }, filter)
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="TypeNodeEnumerator"/> class for an array of root <see cref="ITypeNode"/> objects.
			/// </summary>
			/// <param name="typenodeRoots">Array of <see cref="ITypeNode"/>.</param>
			public TypeNodeEnumerator(ITypeNode[] typenodeRoots) : this(typenodeRoots, null) {}

			/// <summary>
			/// Initializes a new instance of the <see cref="TypeNodeEnumerator"/> class for one <see cref="ITypeNode"/> object.
			/// </summary>
			/// <param name="typenode">Single <see cref="ITypeNode"/>.</param>
			public TypeNodeEnumerator(ITypeNode typenode) : this(typenode, null) {}
			/// <summary>
			/// Gets the number of <see cref="ITypeNode"/>s.
			/// </summary>
			/// <value>The count.</value>
			public int Count
			{
				get { return this.m_allNodesFlat.Length; }
			}

			private void Init(ITypeNode[] typenodes)
			{
				Debug.Assert(null != typenodes, "this case is not handled");
				// The capacity of twice the root count is only a starting size; the list grows as
				// needed.
				System.Collections.ArrayList alNodes = new System.Collections.ArrayList(typenodes.Length * 2);
				foreach (ITypeNode tn in typenodes)
				{
					// Nodes come in pre-order. Example: root A with children B and C, where B has
					// child D, gives A, B, D, C.
					AddNodesToList(alNodes, tn);
				}
				this.m_allNodesFlat = new ITypeNode[alNodes.Count];
				alNodes.CopyTo(m_allNodesFlat, 0);
				Reset();
			}

			#region IEnumerator Members
			/// <summary>
			/// Resets this instance.
			/// </summary>
			public void Reset()
			{
				m_iCurrentIndex = -1;
			}
			/// <summary>
			/// Gets the current <see cref="ITypeNode"/>.
			/// </summary>
			public object Current
			{
				// Valid only after MoveNext returned true. At index -1 or past the end the array
				// access throws.
				get { return this.m_allNodesFlat[m_iCurrentIndex]; }
			}
			/// <summary>
			/// Next element.
			/// </summary>
			/// <returns>Return <b>true</b> if this enumeration isn't at end; otherwise <b>false</b>.</returns>
			public bool MoveNext()
			{
				// The index keeps rising past the end. Only Reset brings it back to -1.
				m_iCurrentIndex++;
				return (m_iCurrentIndex < this.m_allNodesFlat.Length);
			}
			#endregion
			/// <summary>
			/// Adds <see cref="ITypeNode"/> to list.
			/// </summary>
			/// <param name="al">List of <see cref="ITypeNode"/>.</param>
			/// <param name="tnRoot">Root <see cref="ITypeNode"/> to add.</param>
			private void AddNodesToList(System.Collections.ArrayList al, ITypeNode tnRoot)
			{
				// Null roots and null children are skipped.
				if (tnRoot != null)
				{
					// The filter decides only whether this node is added. Children of a rejected
					// node are still visited.
					if (_Filter == null || _Filter.Accepts(tnRoot))
						al.Add(tnRoot);

					// add sub type nodes of "tnRoot"
					foreach (ITypeNode tn in tnRoot)
					{
						AddNodesToList(al, tn);
					}
				}
			}
		}
		#endregion
	}
}
