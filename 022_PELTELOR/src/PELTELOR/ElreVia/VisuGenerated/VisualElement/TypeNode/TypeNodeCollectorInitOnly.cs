using System;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated.Assignments;
using Assert = System.Diagnostics.Debug;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.Core.Components;
namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
	/// <summary>
	/// TypeNodeCollector that ignores all input variables.
	/// The only caused ouput are initial calls.
	/// </summary>
	internal class TypeNodeCollectorInitOnly : TypeNodeCollector
	{
		internal TypeNodeCollectorInitOnly(IVisualisationFactoryCreateArguments createArguments)
		{
			Initialize(createArguments, DynamicArrayProcessor.CreateInstance(createArguments));
		}

		//override protected methods in order to suppress the creation of all kinds of assignments
		protected override object GetVisualizationNodeInDynamicArrayAssignments(
			ITypeNode tnNodeParent,
			out bool bPreventAssignment)
		{
			// Visualization nodes inside dynamic arrays produce no assignment.
			bPreventAssignment = true;
			return null;
		}

		/// <summary>
		/// Empty on purpose, so that only initial assignments come out and no update assignments.
		/// </summary>
		protected override void AddUpdateAssignmentIfNecessary(ITypeNode typeNode, long lId, string stCompletePath, object value, long lSourcePosition)
		{
		}

		protected override void AddUpdateAssignmentIfNecessaryUnchecked(ITypeNode typeNode, long lId, string stCompletePath, object value, long lSourcePosition)
		{
		}

		protected override bool BasicTypeNodeSpecialHandling(IBasicTypeNode node)
		{
			bool bFoo;
			// return false for runTimeUriResourcePath
			TypeNodeAttributes2 attrib3 = node.Attributes as TypeNodeAttributes2;
			if (attrib3 != null)
			{
				// Runtime URI resource path and image pool nodes are taken here and get no
				// assignment. Only the node with this CRC id goes through normal handling.
				if (attrib3.HasAttribute(CommonAttributes.RuntimeUriResourcePath, 0, out bFoo) ||
					attrib3.HasAttribute(CommonAttributes.RuntimeImagePool, 0, out bFoo))
				{
					if (node.CRCIdNumber == 823443203L)
					{
						return false;	// force normal handling
					}
					else
					{
						return true;
					}
				}
			}

			// return true for parameters of frame reference objects (frame tree)
			if (node.Parent != null && node.Parent.Attributes.HasAttribute("FrameReferences"))
			{
				// Children of a node marked FrameReferences are taken here.
				return true;
			}

			// TreendDisplay InitializeProvider
			if (node.Attributes.HasAttribute("visucodeconversion_complexelement_initprovider"))
			{
				// ensure that the component comes with the trace manager
				if (node.Value is ITraceMgrPacketContainer)
				{
					string guidName = node.Attributes.GetAttributeValue("visucodeconversion_complexelement_initprovider");
					object instance = null;
					// A malformed Guid string or a failed creation leaves instance null. The node
					// is still taken, but gets no assignment.
					try
					{
						Guid guId = new Guid(guidName);
						instance = ComponentManager.Singleton.CreateInstance(guId);
					}
					catch
					{
						// do nothing
					}
					if (instance is IComplexElementCallInitialized)
					{
						AddAssignment(node, instance);
						IComplexElementCallInitialized initializeProvider = (IComplexElementCallInitialized)instance;

						long lPos = DetermineSourcePosition(node);
						ComplexElementCall.ComplexElementCallInitializeParameters csInitParams =
							new ComplexElementCall.ComplexElementCallInitializeParameters();
						csInitParams.Initialize(
							CreateArguments,
							null,
							this,
							(IVisuOnlineManagerInitialized)CreateArguments.VisuOnlineManager,
							TopLevelPosition,
							lPos);

						initializeProvider.Initialize(csInitParams);
					}
				}
				// Returns true whenever the init-provider attribute is present, even if the value
				// is not a trace manager container.
				return true;
			}
			else if (HandleApplication(node))
			{
				return true;
			}
            else if ((node.Parent == null) && (((node.Name.Equals("dataarray", StringComparison.OrdinalIgnoreCase) == true))))
            {
                //just to suppress 'Variable isn't displayed...'
                return true;
            }
			else if (HandleNamedColorIf(node, false))
			{
                // color handled by NamedColorIf do not pass too basictypenodereference...
				return true; 
			}
			return false;
		}

		/// <summary>
		/// Tells the base collector that only initial assignments are gathered.
		/// </summary>
		protected override bool IsCollectingInitAssignmentsOnly()
		{
			return true;
		}
		
		protected override bool StructuredTypeNodeSpecialHandling(IStructuredTypeNode node)
		{
			if (HandleFontDescriptionIf(node, false))
			{
				return true;
			}

			if (HandleNamedColorForGradient(node, false))
			{
                // color handled by NamedColorForGradient do not pass too structuredtypenoderef...
				return true;
			}

			return false;
		}
	}
}
