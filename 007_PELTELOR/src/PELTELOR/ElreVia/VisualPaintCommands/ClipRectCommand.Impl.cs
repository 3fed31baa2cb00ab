using System;
using System.Drawing;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Offline clip rect command.
    /// Implements IOfflinePositionablePaintCommand by calculation its surrounding rectangle and moving rectanlge when Drag & Drop an Offset is neccessary
	/// </summary>
	[Core.Objects.StorageVersion("3.3.0.0")]
    [Core.Components.TypeGuid("{59CD2D1D-C92A-42D7-A95E-C8EF04D3E001}")]
    public class OfflineClipRectCommand : ClipRectCommand, IOfflinePositionablePaintCommand
	{
        #region construction
		/// <summary>
		/// default ctor
		/// </summary>
		public OfflineClipRectCommand() {}
		
		/// <summary>
		/// initialisation ctor
		/// </summary>
		/// <param name="rh">read helper</param>
		public OfflineClipRectCommand(ReadHelper rh) : base(rh) {}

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
            return string.Format("OfflineClipRectCommand:\n\t{0}", base.ToString());
        }
		#endregion
	}
}
