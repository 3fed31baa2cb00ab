/*
 * Provides a property view button that acts on a TypeNodeAction. When editing begins it captures
 * the action from the node value. On Execute it passes the action's source, target and owner to an
 * IButtonActionExecuter. On accept it returns the action unchanged. The factory hands one supplied
 * button object out as both renderer and editor.
 */
using System;
using System.Windows;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.VisualElem
{
	#region ButtonRendererEditor

	/// <summary>
	/// IPropertyViewRenderer and IPropertyViewEditor implementation for a draw button (used in visualization tree port config).
	/// </summary>
	internal abstract class ButtonRendererEditor : ButtonRendererEditorBase
	{
		/// <summary>
		/// NodeAction to execute.
		/// </summary>
		private TypeNodeAction _typeNodeAction;

		/// <summary>
		/// Sets the default width of the Button to be drawn (base class).
		/// </summary>
		protected ButtonRendererEditor(int iWidth, string sLabel, IButtonActionExecuter buttonActionExecuter)
			: base(iWidth, sLabel, buttonActionExecuter)
		{
		}

		#region IPropertyViewEditor Members

		public override System.Windows.Forms.Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			// If the value is not a TypeNodeAction, the field becomes null and Execute then does
			// nothing.
			_typeNodeAction = nodeDescription.Value as TypeNodeAction;
			return base.BeginEdit(nodeDescription, nColumnIndex, cImmediate, ref bEditComplete);
		}

		public override object AcceptEdit(IPropertyViewNodeDescription nodeDescription, System.Windows.Forms.Control control)
		{
			// The captured action itself is returned, so the edit leaves the node value unchanged.
			return _typeNodeAction;
		}

		#endregion

		protected override void Execute(IButtonActionExecuterBase executer)
		{
			// Nothing runs unless the executer has this interface and an action was captured.
			IButtonActionExecuter executerCast = executer as IButtonActionExecuter;
			if (executerCast != null && _typeNodeAction != null)
			{
				executerCast.Execute(_typeNodeAction.Source, _typeNodeAction.Target, _typeNodeAction.Owner);
			}
		}
	}

	#endregion


	#region ButtonRendererEditorFactory


	internal abstract class ButtonRendererEditorFactory : IPropertyViewRendererFactory, IPropertyViewEditorFactory
	{
		private ButtonRendererEditor _rendererEditor;

		protected ButtonRendererEditorFactory(ButtonRendererEditor buttonRendererEditor)
		{
			_rendererEditor = buttonRendererEditor;
		}

		#region "IPropertyViewRendererFactory Members"
		public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
		{
			// The guid is ignored, and the same instance serves both roles.
			return _rendererEditor;
		}
		#endregion

		#region "IPropertyViewEditorFactory Members"
		public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
		{
			return _rendererEditor;
		}
		#endregion
	}


	#endregion
}
