/*
 * Builds XML snippets for a list of referenced visualizations and their parameter assignments,
 * acting as the delegate that a processor calls while walking the list. As with the dynamic array
 * builder, CreateArray returns a sub-builder that shares the RPN generator, and later calls append
 * to that sub-builder. CreateArrayElement opens an IVisualizationNode element and stores the
 * project handle and object guid on the called instance. ProcessVisualizationParameters reads
 * those stored values, writes every assignment and closes the node, so it must follow
 * CreateArrayElement for each element.
 */
using System;
using System.Collections.Generic;

using System.Xml;

using PELTELOR.ElreVia.VisualElem;

using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider
{
	internal sealed class VisualizationNodeXmlBuilder : AbstractXmlSnippetProvider, IVisualizationNodeProcessorDelegate
	{

		private int _iChildCount;
		private RPNGenerator _rpnGenerator;
		private Guid _gdVisualObject;
		private int _iProjectHandle;


		internal VisualizationNodeXmlBuilder( RPNGenerator rpnGenerator )
		{
			_rpnGenerator = rpnGenerator;
		}

		#region IVisualizationNodeProcessorDelegate Members
		public void Initialize( IVisualisationFactory visualisationFactory, IVisualisationFactoryCreateArguments createArguments )
		{
		}
		public object CreateArray( int iChildCount )
		{
			VisualizationNodeXmlBuilder subBuilder = new VisualizationNodeXmlBuilder( _rpnGenerator );
			subBuilder._iChildCount = iChildCount;
			return subBuilder;
		}

		public object CreateArrayElement( object array, int iIndex, int iProjectHandle, Guid gdVisualObject, string stVisualizationName )
		{
			// Stored on this instance, not on the sub-builder, for the GetRPN call in
			// ProcessVisualizationParameters.
			_iProjectHandle = iProjectHandle;
			_gdVisualObject = gdVisualObject;

			VisualizationNodeXmlBuilder subBuilder = (VisualizationNodeXmlBuilder)array;
			subBuilder.Add( new StartElementSnippet( "IVisualizationNode" ) );
			subBuilder.Add( new AttributeStringSnippet( "Visualization", stVisualizationName ) );

			return array;
		}

		public void ProcessVisualizationParameters( IVisualisationIEC referencingVisualisation, object referencedVisualisation, IVisualisationParameters2 visualisationParameters )
		{
			VisualizationNodeXmlBuilder subBuilder = (VisualizationNodeXmlBuilder)referencedVisualisation;
			IFrameParameterAssignment[] fpAssignments = visualisationParameters.Assignments;

			if( null != fpAssignments && 0 < fpAssignments.Length )
			{
				for( int i = 0; i < fpAssignments.Length; i++ )
				{
					BasicTypeNodeFlags type = fpAssignments[i].Type;
					// Visualization-base assignments are handled as expressions, both in the
					// element name and in the RPN branch below.
					if( type == BasicTypeNodeFlags.NODE_TYPE_VISUALISATION_BASE )
						type = BasicTypeNodeFlags.NODE_TYPE_EXPRESSION;

					subBuilder.Add( new StartElementSnippet( type.ToString() ) );
					subBuilder.Add( new AttributeStringSnippet( "Parameter", fpAssignments[i].Parameter ) );
					// Uses offset 0 together with the guid and project handle stored by the most
					// recent CreateArrayElement.
					ICollection<IXmlSnippet> snippetsForExpression = _rpnGenerator.GetRPN( fpAssignments[i].Value, 0, _gdVisualObject, _iProjectHandle );

					if( BasicTypeNodeFlags.NODE_TYPE_EXPRESSION == type )
					{
						foreach( IXmlSnippet snippet in snippetsForExpression )
						{
							subBuilder.Add( snippet );
						}
					}
					else
						subBuilder.Add( new AttributeStringSnippet( "Var", fpAssignments[i].Value.Trim() ) );

					subBuilder.Add( new EndElementSnippet() );
				}
			}
			// Closes the IVisualizationNode opened in CreateArrayElement, even when there are no
			// assignments.
			subBuilder.Add( new EndElementSnippet() );
		}

		public void StoreArrayElement( object array, int iIndex, object arrayElement )
		{
			// We don't need this here since we work on a direct XML stream and there is no space for "position" expressions here.
		}

		#endregion
		public override void AppendXmlAttributes( System.Xml.XmlTextWriter xmlwriter )
		{
			// Unlike the dynamic array builder, no Type attribute is written.
			xmlwriter.WriteAttributeString( "TypeNode", "IDynamicArrayNode" );
			xmlwriter.WriteAttributeString( "ChildCount", XmlConvert.ToString( _iChildCount ) );
		}
	}
}
