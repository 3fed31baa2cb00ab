using System;
using System.Drawing;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Offline invalidate rect command.
    /// Implements IOfflinePositionablePaintCommand by calculation its surrounding rectangle and moving rectanlge when Drag & Drop an Offset is neccessary
	/// </summary>
	[Core.Objects.StorageVersion("3.3.0.0")]
    [Core.Components.TypeGuid("{39E376ED-D443-47F1-8B4F-56A99CE283A5}")]
    public class OfflineInvalidateRectCommand : InvalidateRectCommand, IOfflinePositionablePaintCommand
	{
        #region construction
		/// <summary>
		/// default ctor
		/// </summary>
		public OfflineInvalidateRectCommand() {}
		
		/// <summary>
		/// initialisation ctor
		/// </summary>
		/// <param name="rh">read helper</param>
		public OfflineInvalidateRectCommand(ReadHelper rh) : base(rh) {}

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
		
        #region Object override
		/// <summary>
        /// <see cref="Object.ToString" />
        /// </summary>
        public override string ToString()
        {
            return string.Format("OfflineInvalidateRectCommand:\n\t{0}", base.ToString());
        }
		#endregion
	}
}
