using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition;


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Class visits <see cref="ITypeNode"/>s and passes them to <see cref="IAdditionalGeneration"/>. Also it accepts the
	/// result of the generators.<br></br>
	/// It simulates a class, which handles more than VarInitialisation in statments.
	/// </summary>
	internal class AdditionalCodeGeneratorVisitor: ITypeNodeVisitor, ICurrentGenerationInfoProvider
	{
		/// <summary>
		/// class for the default filter, which accepts all <see cref="ITypeNode"/>s.
		/// </summary>
		private class AcceptAllFilter : ITypeNodeFilter
		{
			/// <summary>
			/// Returns allways true
			/// </summary>
			/// <param name="infoProv"></param>
			/// <param name="tn">Not used.</param>
			/// <returns></returns>
			public bool AcceptsTypeNode(ICurrentGenerationInfoProvider infoProv, ITypeNode tn)
			{
				// Used for every generator whose Filter is null.
				return true;
			}
		}

		/// <summary>
		/// Statements in the order produced, which puts inner nodes before their parents.
		/// </summary>
		private List<string> _generatedStatements = new List<string>();

		private ITypeNodeFilter _defaultFilter = new AcceptAllFilter();

		/// <summary>
		/// The genertors to use.
		/// </summary>
		private IEnumerable<IAdditionalGeneration> _generators;

		// <summary>
		// The name of the instance of the <see cref="PELTELOR.ElreVia.VisualElem.IVisualElem"/> to use for every code generatation.
		// </summary>
		private string _elementInstance;

		/// <summary>
		/// The current <see cref="PELTELOR.ElreVia.VisualElem.IVisualElem"/> to visit.
		/// </summary>
		private IVisualElem _currentVisualElement;

		/// <summary>
		/// Holds the instance names of dynamic arrays.
		/// </summary>
		private readonly DynamicInstancesList_Base _dynInstances;

		private readonly CodeGenContext _context;

		private StatementQueue _statementQueue;

		/// <summary>
		/// Gets the expressions generated in visiting.
		/// </summary>
		public IEnumerable<string> GeneratedExpressions
		{
			// Returns the live list, which keeps growing while visiting continues.
			get { return _generatedStatements; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="context">The <see cref="CodeGenContext"/> to be used.</param>
		/// <param name="elem">The <see cref="IVisualElem"/> to visit.</param>
		/// <param name="stInstance">The instancename of the <see cref="IVisualElem"/> for which the <see cref="ITypeNode"/>s are 
		/// visited.</param>
		/// <param name="dynInsts">An instance of <see cref="DynamicInstancesList_Base"/>.</param>
		/// <param name="generators">An <see cref="System.Collections.IEnumerable"/> of generators providing optional filter
		/// per generator.</param>
		/// <exception cref="ArgumentNullException">One of the parameters was null.</exception>
		public AdditionalCodeGeneratorVisitor(CodeGenContext context, IVisualElem elem, string stInstance, IEnumerable<IAdditionalGeneration> generators, DynamicInstancesList_Base dynInsts)
		{
			if (context == null)
				throw new System.ArgumentNullException("context");
			
			_context = context;
			_elementInstance = stInstance;
			_currentVisualElement = elem;
			_dynInstances = dynInsts;
			// A null generator list is treated as empty, so visiting then produces nothing.
			if (null == generators)
				_generators = new IAdditionalGeneration[0];
			else
				_generators = generators;
		}

		/// <summary>
		/// Sets the <see cref="StatementQueue"/> to use, if something should be generated before the standard
		/// generation (see <see cref="IAdditionalGeneration"/>). Is only needed to fit a certain column assignment.
		/// </summary>
		internal void SetStatementQueue(StatementQueue aStatementQueue)
		{
			_statementQueue = aStatementQueue;
		}

		#region ITypeNodeVisitor members

		/// <summary>
		/// Visitor for <see cref="IDynamicArrayNode"/>; see <see cref="ITypeNodeVisitor.visit(IDynamicArrayNode)"/>.
		/// </summary>
		public void visit(IDynamicArrayNode node)
		{
			DoVisit(node);
		}

		/// <summary>
		/// Visitor for <see cref="IBasicTypeNode"/>; see <see cref="ITypeNodeVisitor.visit(IBasicTypeNode)"/>.
		/// </summary>
		public void visit(IBasicTypeNode node)
		{
			DoVisit(node);
		}

		/// <summary>
		/// Visitor for <see cref="IPointerTypeNode"/>; see <see cref="ITypeNodeVisitor.visit(IPointerTypeNode)"/>.
		/// </summary>
		public void visit(IPointerTypeNode node)
		{
			DoVisit(node);
		}

		/// <summary>
		/// Visitor for <see cref="IArrayTypeNode"/>; see <see cref="ITypeNodeVisitor.visit(IArrayTypeNode)"/>.
		/// </summary>
		public void visit(IArrayTypeNode node)
		{
			DoVisit(node);
		}

		/// <summary>
		/// Visitor for <see cref="IStructuredTypeNode"/>; see <see cref="ITypeNodeVisitor.visit(IStructuredTypeNode)"/>.
		/// </summary>
		public void visit(IStructuredTypeNode node)
		{
			DoVisit(node);
		}
		/// <summary>
		/// Visitor for <see cref="IVisualizationNode"/>; see <see cref="ITypeNodeVisitor.visit(IVisualizationNode)"/>.
		/// </summary>
		public void visit(IVisualizationNode node)
		{
			DoVisit(node);
		}

		#endregion

		/// <summary>
		/// Passes node next <see cref="IAdditionalGeneration"/> in the collection of generators.
		/// </summary>
		/// <param name="node">The <see cref="ITypeNode"/> to generate.</param>
		private void DoVisit(ITypeNode node)
		{
			// Children are visited first (post-order). Example: a struct S with member x gives the
			// statement for x before the one for S.
			foreach (ITypeNode child in node)
			{
				child.Accept(this);
			}
			
			string stgen = null;
			// Every generator that accepts the node contributes, in generator order, so one node
			// can yield several statements.
			foreach (IAdditionalGeneration gen in _generators)
			{
				// A generator's own filter takes precedence. The default filter applies only when
				// it has none.
				if ((gen.Filter != null && gen.Filter.AcceptsTypeNode(this, node))
					|| (gen.Filter == null && _defaultFilter.AcceptsTypeNode(this, node)))
				{
					stgen = gen.Generate(this, node);
					// Nodes that must omit the column assignment go to the statement queue instead
					// of the list. Without a queue, their statement is dropped.
					if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
					{
						if (_statementQueue != null)
						{
							_statementQueue.Enqueue(stgen);
						}
					}
					else
					{
						_generatedStatements.Add(stgen);
					}
				}
			}
		}

		#region Helperproperties
		public CodeGenContext CodeGenContext
		{
			get
			{
				return _context;
			}
		}

		public IVisualElem CurrentVisualElement
		{
			get { return _currentVisualElement; }
		}

		public string CurrentInstanceName
		{
			get { return _elementInstance; }
		}

		public DynamicInstancesList_Base DynamicInstances
		{
			get { return _dynInstances; }
		}
		#endregion


	}
}
