using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	/// <summary>
	/// Interface that is displayed by individual pages on a StyleControl, communicates
	/// with the parent control. Implemented by classes derived from UserControl.
	/// This is an internal interface, with no public wrappers yet.
	/// </summary>
	internal interface IStyleModelDisplayControl
	{
		/// <summary>
		/// Retrieves the parent object in the parent-child-relation between StyleControl and
		/// its display pages implementing IStyleModelDisplayControl.
		/// </summary>
		StyleControl ParentControl { get; }

		/// <summary>
		/// Sets the model providing the content to display and for edit
		/// </summary>
		/// <param name="model">StyleModel object with the content to display and edit</param>
		void SetModel(StyleModel model);

		/// <summary>
		/// Determins whether the indicated standard commadn can be carried out in this page
		/// </summary>
		/// <param name="commandGuid">GUID of one of the StdCmdGuids</param>
		/// <returns>true/false</returns>
		bool CanExecuteStandardCommand(Guid commandGuid);

		/// <summary>
		/// Executes the indicated standard command
		/// </summary>
		/// <param name="commandGuid">GUID of one of the StdCmdGuids</param>
		void ExecuteStandardCommand(Guid commandGuid);

		/// <summary>
		/// Hint to a control page that the model will start to update, stop or throttle control
		/// display updates
		/// </summary>
		/// <remarks>Since method EndUpdate() will always be called, the method may enqueue
		/// actions to an ExecOnce queue</remarks>
		void BeginUpdate();

		/// <summary>
		/// Hint to a control page that the model has ended an update cycle, usually a control display
		/// update will be in order.
		/// </summary>
		/// <remarks>The StyleControl calls ExecuteOptionalDeferredActions() after all pages have
		/// reveived the respective call.</remarks>
		void EndUpdate();

		/// <summary>
		/// The StyleControl signals that all pages have received EndUpdate and the model may
		/// now actually perform actions enqueued to the ExecOnce queue by other methods.
		/// </summary>
		void ExecuteOptionalDeferredActions();
	}

	/// <summary>
	/// Kept separate from IStyleModelDisplayControl, so a page receives this call only if it
	/// implements this interface as well.
	/// </summary>
	internal interface IStyleModelDisplayControlNotifyInformationalProfileChange
	{
		/// <summary>
		/// Reports that the user has changed the assignment of a used color to a system color
		/// or vice versa.
		/// </summary>
		void OnInformationalProfileChanged();
	}

	#region enums

	/// <summary>
	/// Identifies the pages shown on a StyleControl.
	/// </summary>
	internal enum StyleControlPageType
	{
		General,
		StyleEntries,
		Strings,
	}

	/// <summary>
	/// Layout choices for presenting the style entries: a tree, a flat list or a flat list in
	/// alphabetical order.
	/// </summary>
	internal enum StyleControlStylesModelType
	{
		Hierarchical,
		Flat,
		FlatAlphabetical,
	}

	/// <summary>
	/// Names the part of an entry that was changed. These match the parts a parsed entry carries:
	/// type, value and attributes through AddEntry, and the comment through SetComment.
	/// </summary>
	internal enum StyleEntryModificationType
	{
		Comment,
		Type,
		Value,
		Attributes,
	}

	#endregion
}
