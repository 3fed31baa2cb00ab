using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// How many items the multiple selection dialog wants before Ok is enabled.
	/// </summary>
	public enum SelectionCardinality
	{
		Multiple,
		AtLeastOne,
		AtLeastN,
		ExactlyN
	}

	/// <summary>
	/// What the caller of the multiple selection dialog allows.
	/// </summary>
	public interface ISelectionConfiguration
	{
		SelectionCardinality SelectionCardinality { get; }
		bool AllowEmptySelection { get; }
		/// <summary>The N of AtLeastN and ExactlyN.</summary>
		uint Count { get; }
		/// <summary>Whether the dialog offers "all".</summary>
		bool AllowAll { get; }
	}

	/// <summary>
	/// The multiple selection dialog (created by its TypeGuid {065FD6DB-D61B-4480-B979-A38A5AD6AD43}).
	/// </summary>
	public interface IMultipleSelectionDialog : IDisposable
	{
		void Initialize(ICollection<IMetaObjectStub> mosApplObjects, Type typeToDisplay, Icon associatedIcon, Icon dialogIcon,
			string stTypeName, string[] stAlreadySelected, bool bAllSelected, ISelectionConfiguration selectionConfiguration);
		DialogResult ShowDialog(IWin32Window owner);
		ICollection<IMetaObjectStub> SelectedItems { get; }
		bool AllSelected { get; }
	}

	public interface IMultipleSelectionDialog2 : IMultipleSelectionDialog
	{
		void Initialize(ICollection<IMetaObjectStub> mosApplObjects, Type typeToDisplay, Icon associatedIcon, Icon dialogIcon,
			string stTypeName, string[] stAlreadySelected, bool bAllSelected, ISelectionConfiguration selectionConfiguration,
			IHasAssociatedOnlineHelpTopic optOnlineHelp);
	}
}
