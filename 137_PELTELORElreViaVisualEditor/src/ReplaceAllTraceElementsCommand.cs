/*
 * Replaces trace elements in every visualization object of the primary project and applies the
 * resulting actions through the open visual editor. ExecuteBatch saves the editor, gets stubs of
 * all IVisualObject objects from an object-manager utility component, and reads each object. It
 * asks the trace converter for an undoable replacement action per object and keeps the non-null
 * ones. DoReplacements in the base class then adds up the replacement counts, performs the actions
 * in the editor and reports the total.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;


namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// A command to replace all trace elements.
	/// </summary>
	[TypeGuid("{782E71EA-2B8D-400E-A630-404A21FC699B}")]
	public class ReplaceAllTraceElementsCommand : AbstractReplaceTraceElementCommand, IStandardCommand
	{
		/// <summary>
		/// Batch command path returned by BatchCommand.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "visual", "replacealltraceelement" };

		#region IVisibleCommand Members

		/// <summary>
		/// Visible iff a visual editor is open.
		/// </summary>
		/// <param name="bContextMenu"></param>
		/// <returns></returns>
		public bool IsVisible(bool bContextMenu)
		{
			// Unlike the single-visualization command, visibility does not depend on the profile
			// or on finding trace elements.
			return VisualCommandHelper.IsVisualEditorCommandVisible(bContextMenu);
		}

		#endregion


		#region IStandardCommand Members

		/// <summary>
		/// Name.
		/// </summary>
		public string Name
		{
			get { return Strings.ReplaceAllTraceElementsCommand_Name; }
		}

		/// <summary>
		/// Description.
		/// </summary>
		public string Description
		{
			get { return Strings.ReplaceAllTraceElementsCommand_Description; }
		}

		/// <summary>
		/// Tooltip.
		/// </summary>
		public string ToolTipText
		{
			get { return Strings.ReplaceAllTraceElementsCommand_Tooltip; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		/// <summary>
		/// The open visual editor is saved before the replacement operation is executed.
		/// </summary>
		/// <param name="arguments"></param>
		public void ExecuteBatch(string[] arguments)
		{
			// Returns silently without an editor; the arguments are neither checked nor used.
			VisualEditor editor = VisualCommandHelper.CurrentOpenVisualEditorWithinCompoundElementList;
			if (null == editor)
				return;
			// Saved first because the objects below are read through the object manager and not
			// from the editor.
			editor.Save(true);

			IElementConverter converter = this.TraceElementConverter;
			// Created by component guid with an as-cast; a component of another type leaves this
			// null and the next line throws.
			IObjectManagerUtilities3 objMgrUtils = Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{41892AE0-6612-4007-9931-DD544013765F}")) as IObjectManagerUtilities3;
			// Only the primary project is searched.
			List<IMetaObjectStub> allVisualStubs = objMgrUtils.GetAllMetaObjectStubs(Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, typeof(IVisualObject));
			List<IUndoableAction> actions = new List<IUndoableAction>();
			foreach (IMetaObjectStub stub in allVisualStubs)
			{
				IMetaObject metaObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
				IVisualObject visualObject = (IVisualObject)metaObject.Object;

				// Objects whose action comes back null are simply skipped.
				IUndoableAction action = converter.ReplaceElements(metaObject, visualObject.VisualElemList);
				
				if (action != null)
					actions.Add(action);
			}
			// An empty list is passed on as null, so DoReplacements performs nothing and shows the
			// "nothing replaced" message.
			IUndoableAction[] replacementActions = null;
			if (0 < actions.Count)
				replacementActions = actions.ToArray();

			// For example, actions counting 2, 0 and 1 replacements give a total of 3, which
			// selects the plural message formatted with 3.
			this.DoReplacements(replacementActions, editor);
		}

		#endregion
	}
}
