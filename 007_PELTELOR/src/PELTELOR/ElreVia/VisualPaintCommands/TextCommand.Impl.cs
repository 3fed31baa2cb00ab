using System;
using System.Drawing;
using System.Security.Cryptography;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    #region OfflineDrawTextCommand
	/// <summary>
	/// Offline draw text command.
    /// Implements IOfflinePositionablePaintCommand by calculation its surrounding rectangle and moving rectanlge when Drag & Drop an Offset is neccessary
	/// </summary>
	[Core.Objects.StorageVersion("3.3.0.0")]
    [Core.Components.TypeGuid("{82202A5F-C2D4-41A0-BD15-E22583C320BC}")]
    public class OfflineDrawTextCommand : DrawTextCommand, IOfflinePositionablePaintCommand
	{
        #region construction
		/// <summary>
		/// default ctor
		/// </summary>
		public OfflineDrawTextCommand() {}
		
		/// <summary>
		/// initialisation ctor
		/// </summary>
		/// <param name="rh">read helper</param>
        /// <param name="bWstring">Was this command a widechar or a charcommand</param>
		public OfflineDrawTextCommand(ReadHelper rh, bool bWstring) : base(rh, bWstring) {}

		#endregion
			
		#region IOfflineCommand

		/// <summary>
		/// <see cref="ElreVia.VisualPaintCommands.IOfflineCommand.SurroundingRectangle" />
		/// </summary>
		public Rectangle SurroundingRectangle{ get{ return Rectangle;} }

		/// <summary>
		/// <see cref="ElreVia.VisualPaintCommands.IOfflineCommand.Scale" />
		/// </summary>
		public void Scale(Point ptRef, double x, double y)
		{
			Rectangle = OfflineRectCommandHelper.Scale(Rectangle, ptRef, x, y);
		}

		/// <summary>
		/// <see cref="ElreVia.VisualPaintCommands.IOfflineCommand.Offset" />
		/// </summary>
		public void Offset(int x, int y)
		{
			Rectangle rNew = Rectangle;
			rNew.Offset(x,y);
			Rectangle = rNew;
		}
		#endregion

        #region Object overrides
		/// <summary>
        /// <see cref="Object.ToString" />
        /// </summary>
        public override string ToString()
        {
            return string.Format("OfflineDrawTextCommand:\n\t{0}", base.ToString());
        }
		#endregion
	}
    #endregion
}
