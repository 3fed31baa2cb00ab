/*
 * Walks a type-node tree as a visitor and turns frame parameters into assignments. Container nodes
 * only pass the visit on to their children. A basic node is taken up when it carries a frame or
 * IEC flag, or when its name matches an interface variable of the visualization. Each such node
 * adds an assignment or reports an error. CollectAssignments must run first: it creates the list
 * and sets the project handle, object guid and referenced visualization that the lookups read. It
 * then passes the collected list to a VisualisationParameters3 instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.VisuGenerated.Assignments;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
	/// <summary>
	/// visitor that collects initial assignments for every basic type node that
	///	represents a frame parameter
	/// </summary>
	internal sealed class FrameParametersCollector: ITypeNodeVisitor
	{
		#region --- variables ---

		/// <summary>
		/// Created anew by each CollectAssignments call; the visit methods add to it, so they
		/// depend on that call having run.
		/// </summary>
		List<FrameParameterAssignment> _assignments;

		IVisuMessageManager _messageManager;

		/// <summary>
		/// Passed with every error this collector reports.
		/// </summary>
		long _lSourcePosition;

		IVisualisationIEC _referencedVisualization;

		/// <summary>interface variables of the visualization (lazily initialized)</summary>
		IVisualInterfaceVariable[] _interfaceVars;

		/// <summary>
		/// These keep their defaults until CollectAssignments sets them, and are read only when
		/// InterfaceVariables loads its array.
		/// </summary>
		int _iVisuContainingProjectHandle = -1;
		Guid _gdVisualObject = Guid.Empty;
		VisualizationData _visualizationData;

		#endregion //--- variables ---

		#region --- constructors ---
		internal FrameParametersCollector(long lSourcePosition,
			IVisuMessageManager messageManager,
			VisualizationData visualizationData)
		{
			if (visualizationData == null)
			{
				throw new ArgumentNullException("visualizationData");
			}
			_lSourcePosition = lSourcePosition;
			_messageManager = messageManager;
			_visualizationData = visualizationData;
		}

		#endregion //--- constructors ---

		#region --- Visit-methods ------

		public void visit(IStructuredTypeNode node)
		{
			TraverseChilds(node);
		}

		public void visit(IArrayTypeNode node)
		{
			TraverseChilds(node);
		}

		public void visit(IPointerTypeNode node)
		{
			TraverseChilds(node);
		}

		public void visit(IBasicTypeNode node)
		{
			// A node that does not implement IBasicTypeNode2 is skipped without any message.
			if (node is IBasicTypeNode2)
			{
				bool bHandled = false;

				IBasicTypeNode2 btn2 = (IBasicTypeNode2)node;
				// The flags are tested before any name lookup, so a flagged node never causes the
				// interface variables to be loaded.
				if (btn2.HasFlag(BasicTypeNodeFlags.FrameBackground) ||
					btn2.HasFlag(BasicTypeNodeFlags.FrameForeground) ||
					btn2.HasFlag(BasicTypeNodeFlags.IEC))
				{
					//keep frame parameters bHandled
					bHandled = true;
				}
				else
				{
					// only frame references and frame parameters are considered here.
					// check whether the btn is a reference
					IVisualInterfaceVariable[] interfaceVars = InterfaceVariables;
					if (interfaceVars != null && interfaceVars.Length > 0)
					{
						int i = 0;
						// Stops at the first case-insensitive name match; for example, a node
						// named "Color" is taken up when a variable "color" exists.
						while (!bHandled && i < interfaceVars.Length)
						{
							if (Utilities.EqualsIgnoreCase(node.Name, interfaceVars[i].Name))
							{
								// the btn is a reference
								bHandled = true;
							}
							i++;

						}
					}
				}

				if (bHandled)
				{
					// handle case where we have a frame parameter without a value
					bool bNoParameterValue = btn2.Value == null ||
						string.IsNullOrEmpty(btn2.Value.ToString());

					ITypeNode node2 = btn2;
					// The ParameterStringOf path is tried first. Only when it returns false does
					// the node fall through to the ordinary value check below.
					if (node2.Attributes.HasAttribute("ParameterStringOf"))
					{
						if (HandleParameterStringOfAssignment(btn2) == true)
						{
							return;
						}
					}

					if (bNoParameterValue)
					{
						string stError = string.Format(StringsVisuGenerated.NoParameterValue_Error,
							btn2.Name);
						_messageManager.AddError(stError, _lSourcePosition);
					}
					else
					{
						_assignments.Add(new FrameParameterAssignment(btn2));
					}
				}
			}
		}

		public void visit(IDynamicArrayNode node)
		{
			TraverseChilds(node);
		}

		public void visit(IVisualizationNode node)
		{
			TraverseChilds(node);
		}

		#endregion //------ Visit-methods ---

		#region --- private implementation ---

		/// <summary>
		/// handle parameter of type 'IBasicTypeNode2' with attribute 'ParameterStringOf'
		/// </summary>
		/// <param name="btn"></param>
		/// <returns>true if paramater could be handled</returns>
		bool HandleParameterStringOfAssignment(IBasicTypeNode2 btn)
		{
			bool bHandled = false;
			try
			{
				#region configure // messages for correct position in visu
				// The message context is set only when a referenced visualization is known, and
				// the finally block removes it under the same condition.
				if (_referencedVisualization != null)
				{
					_messageManager.SetCurrentVisualization(_referencedVisualization);
				}
				#endregion // configure

				Debug.Assert(btn != null);

				// IEC nodes return false, so the caller handles them through the ordinary
				// assignment path; the finally block still runs.
				if (btn.HasFlag(BasicTypeNodeFlags.IEC))
				{
					return false;
				}

				ITypeNode node2 = btn;
				string stRefName = node2.Attributes.GetAttributeValue("ParameterStringOf");

				if (string.IsNullOrEmpty(stRefName))
				{
					string stError = string.Format(StringsVisuGenerated.ParameterStringOfMissingSource_Error_Pattern,
						"ParameterStringOf");
					_messageManager.AddError(stError, _lSourcePosition);
				}
				else
				{
					IBasicTypeNode btnSource = null;
					ITypeNode tnParent = node2.Parent;
					// Searches the node's siblings under the same parent, skipping the node
					// itself; the first case-insensitive name match becomes the source.
					for (int i = 0; i < tnParent.ChildCount; i++)
					{
						IBasicTypeNode2 btnChild = tnParent.GetChild(i) as IBasicTypeNode2;
						if (!object.ReferenceEquals(btnChild, btn) &&
							btnChild != null &&
							Utilities.EqualsIgnoreCase(((ITypeNode)btnChild).Name, stRefName))
						{
							btnSource = btnChild;
							break;
						}
					}

					// A missing source is reported and still counts as handled, so the caller adds
					// neither an assignment nor a second error.
					if (btnSource == null)
					{
						string stError = string.Format(StringsVisuGenerated.ParameterStringOfMissingSourceVar_Error_Pattern,
							stRefName, "ParameterStringOf");
						_messageManager.AddError(stError, _lSourcePosition);
						bHandled = true;
					}
					else
					{
						// bind assignment to source
						string stTargetParameterValue = string.Empty;
						// A source without a value returns false, leaving the caller to apply its
						// own missing-value check.
						if (btnSource.Value == null)
						{
							return false;
						}
						stTargetParameterValue = btnSource.Value.ToString();

						// The source text is wrapped in single quotes, for example Main becomes
						// 'Main'.
						string stRightValue = string.Format("'{0}'", stTargetParameterValue);

						InstancePathFrameParameterAssignment pathAssignment =
							new InstancePathFrameParameterAssignment(
							((ITypeNode)btn).Name,
							stRightValue,
							btn.Flags);
						_assignments.Add(pathAssignment);
						bHandled = true;
					}
				}
			}
			finally
			{
				if (_referencedVisualization != null)
				{
					_messageManager.RemoveCurrentVisualization();
				}
			}
			return bHandled;
		}

		void TraverseChilds(ITypeNode typeNode)
		{
			int iChildCount = typeNode.ChildCount;
			for (int i = 0; i < iChildCount; i++)
			{
				typeNode.GetChild(i).Accept(this);
			}
		}

		IVisualInterfaceVariable[] InterfaceVariables
		{
			get
			{
				// Loaded once on first use, from the handle and guid then stored. Later calls
				// reuse the cached array, even if CollectAssignments has since stored a different
				// guid.
				if (_interfaceVars == null)
				{
					Core.Objects.IMetaObject moVisu = PluginAccess.ObjectManagerAccess.GetObjectToRead(_iVisuContainingProjectHandle,
						_gdVisualObject);
					IVisualInterfaceService ifService = PluginAccess.ComponentManagerAccess.VisualInterfaceService;
					ifService.Initialize((IVisualObject)moVisu.Object);
					_interfaceVars = ifService.GetVariables(GetVariablesRequest.All);
				}

				return _interfaceVars;
			}
		}
		#endregion //--- private implementation ---

		#region internal interface

		internal VisualisationParameters CollectAssignments(ITypeNode typeNode,
			int iVisuContainingProjectHandle,
			Guid gdVisualObject,
			IVisualisationIEC referencedVisualization)
		{
			_assignments = new List<FrameParameterAssignment>();

			_iVisuContainingProjectHandle = iVisuContainingProjectHandle;
			_gdVisualObject = gdVisualObject;
			_referencedVisualization = referencedVisualization;

			// The traversal fills _assignments through the visit methods.
			typeNode.Accept(this);

			FrameParameterAssignment[] parameters = null;

			parameters = _assignments.ToArray();

			IVisualisationParameters3 result = PluginAccess.ComponentManagerAccess.VisualisationParameters3;
			result.Initialize(
				parameters,
				_messageManager,
				_visualizationData);
			// The cast requires the component manager's instance to be a VisualisationParameters.
			return (VisualisationParameters)result;
		}

		#endregion //--- interface ---
	}
}
