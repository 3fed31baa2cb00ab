using System;
using System.Drawing;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Offline unclip rect command.
    /// Implements IOfflinePositionablePaintCommand by calculation its surrounding rectangle and moving rectanlge when Drag & Drop an Offset is neccessary
    /// </summary>
    [Core.Components.TypeGuid("{9D6319C8-23C3-4C5D-8BA1-0DCD42102990}")]
    [Core.Objects.StorageVersion("3.3.0.0")]
    public class OfflineUnClipRectCommand : UnClipRectCommand, IOfflinePositionablePaintCommand
	{
        #region construction
		/// <summary>
		/// default ctor
		/// </summary>
		public OfflineUnClipRectCommand() {}
		
		/// <summary>
		/// initialisation ctor
		/// </summary>
		/// <param name="rh">read helper</param>
		public OfflineUnClipRectCommand(ReadHelper rh) : base(rh) {}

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
			
        #region Object overloads
		/// <summary>
        /// <see cref="Object.ToString" />
        /// </summary>
        public override string ToString()
        {
            return string.Format("OfflineUnClipRectCommand:\n\t{0}", base.ToString());
        }
		#endregion
	}
}
