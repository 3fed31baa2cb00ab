#region Using directives

using System;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceCommunicationEditor;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Represents the level up node for the runtime file system.
	/// </summary>
    class DirectoryLevelUpRTNode : AbstractRTFSNode
	{
		/// <summary>
		/// Loaded once for all instances when the type is first used. A failure here throws
		/// TypeInitializationException on every later use of the type.
		/// </summary>
		static readonly Image IMAGE_LEVELUP = 
            Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(DirectoryLevelUpNode),
            "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.LevelUpSmall.ico").Handle);

		public DirectoryLevelUpRTNode(string destination) : base(destination)
		{
		}

		/// <summary>
		/// Gets the value of the cell.
		/// </summary>
		/// <param name="nColumnIndex">Index of the column.</param>
		/// <returns>Value of the cell.</returns>
		public override object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLIDX_NAME:
					// The label is always "..", whatever destination was passed in.
					return new IconLabelTreeTableViewCellData(IMAGE_LEVELUP, "..") ;

				case COLIDX_SIZE	:
					return string.Empty;

				case COLIDX_CHANGEDATE:
					return string.Empty;

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Specifies whether the value of the specified column is editable.
		/// </summary>
		/// <param name="nColumnIndex">Index of the column.</param>
		/// <returns>
		/// <c>true</c> if value is editable; otherwise <c>false</c></returns>
		public override bool IsEditable(int nColumnIndex)
		{
			// Every column is read-only, so the view has no reason to call SetValue, which always
			// throws.
			return false;
		}

		/// <summary>
		/// Sets the value of the cell.
		/// </summary>
		/// <param name="nColumnIndex">Index of the column.</param>
		/// <param name="value">Value of the cell.</param>
		/// <exception cref="System.ArgumentException">If value cannot be changed.</exception>
		public override void SetValue(int nColumnIndex, object value)
		{
			throw new ArgumentException();
		}
	}
}
