/*
 * Builds an access-path expression for a type node from the names of the node and its ancestors.
 * Setting Node fills a stack from the node upward, so GenerateUpToTypeName must be set before
 * Node. Expression pops a copy of that stack, so the topmost ancestor comes first, and starts from
 * Prefix. Pointers append ^, structures append a dot, and arrays and basic types add nothing. For
 * example, prefix Root with pointer p, structure s and basic x gives Root.p^s.x.
 */
using System;
using System.Diagnostics;
using System.Collections;

using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	[TypeGuid( "{09042DCE-016A-4E51-AD46-BF1D9859039B}" )]
	public class ExpressionGenerator : ITypeNodeExpressionGenerator
	{
		private System.Collections.Stack m_Stack = new Stack();
		private string m_stPrefix = string.Empty;
		private string _stTypeUpto = string.Empty;

		private string GetAccessString( IPointerTypeNode ptn )
		{
			string stResult = ((ITypeNode)ptn).Name + "^";
			return stResult;
		}

		private string GetAccessString( IStructuredTypeNode stn )
		{
			string stResult = ((ITypeNode)stn).Name + ".";
			return stResult;
		}

		private string GetAccessString( IArrayTypeNode atn )
		{
			string stResult = ((ITypeNode)atn).Name;
			return stResult;
		}

		private string GetAccessString( IBasicTypeNode btn )
		{
			string stResult = ((ITypeNode)btn).Name;
			return stResult;
		}

		private string GetAccessString( IVisualizationNode node )
		{
			return ((ITypeNode)node).Name;
		}


		private string GetAccessString( IDynamicArrayNode dan, bool bWithoutDeref )
		{
			if( bWithoutDeref )
				return ((ITypeNode)dan).Name;
			else
				return ((ITypeNode)dan).Name + "^";
		}

		public string Expression
		{
			get
			{
				// Popping a clone leaves m_Stack intact, so Expression can be read any number of
				// times.
				Stack stackClone = (Stack)m_Stack.Clone();

				string stResult = m_stPrefix;
				while( stackClone.Count > 0 )
				{
					ITypeNode tnCurr = (ITypeNode)stackClone.Pop();
					//
					// Find appropriate type and generate name
					//
					if( tnCurr is IPointerTypeNode )
					{
					    stResult += GetAccessString( (IPointerTypeNode) tnCurr );
					}
					else if( tnCurr is IArrayTypeNode )
					{
						stResult += GetAccessString( (IArrayTypeNode) tnCurr );
					}
					else if( tnCurr is IStructuredTypeNode )
					{
						stResult += GetAccessString( (IStructuredTypeNode) tnCurr );
					}
					else if( tnCurr is IBasicTypeNode )
					{
						stResult += GetAccessString( (IBasicTypeNode) tnCurr );
					}
					else if( tnCurr is IDynamicArrayNode )
					{
						// A dynamic array gets ^ unless it is the last node popped, which is the
						// node that was assigned to Node.
						stResult += GetAccessString( (IDynamicArrayNode) tnCurr, (stackClone.Count == 0) );					
					}
					else if( tnCurr is IVisualizationNode )
					{
						stResult += GetAccessString( (IVisualizationNode) tnCurr );
					}
					else
					{
						Debug.Assert( false, "Invalid Type" );
					}
				}
				return stResult;
			}
		}

		public ITypeNode Node
		{
			set
			{
				m_Stack.Clear();
				
				ITypeNode tn = value;
				Debug.Assert( tn != null );

				ITypeNode testNode;

				// Pushing stops at the root or before the first parent whose type name equals
				// GenerateUpToTypeName, ignoring case. That parent is left out of the expression.
				do
				{
					m_Stack.Push(tn);
					testNode = tn.Parent;
					tn = testNode;
				}
				while( testNode != null && string.Compare( tn.Type.Name, _stTypeUpto, StringComparison.OrdinalIgnoreCase ) != 0 );
			}
		}

		public string Prefix
		{
			get
			{
				return m_stPrefix;
			}
			set
			{
				// A null value leaves the old prefix in place. Any other value gets a trailing dot
				// if it lacks one, so Root becomes Root. and Root. stays Root.
				if( value != null )
				{
					if( value.EndsWith("."))
						m_stPrefix = value;
					else
						m_stPrefix = value + ".";
				}
			}
		}

		/// <summary>
		/// set a name of a struct upto which the expression should be generated
		/// </summary>
		public string GenerateUpToTypeName
		{
			get
			{
				return _stTypeUpto;
			}
			set
			{
				_stTypeUpto = value;
			}
		}
	}
}
