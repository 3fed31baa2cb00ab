using System;
using System.Drawing;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Offline polygon command
	/// </summary>
	[Core.Objects.StorageVersion("3.3.0.0")]
    [Core.Components.TypeGuid("{977D8A95-8F35-4583-B449-10365577E473}")]
    public class OfflineDrawPolygonCommand : DrawPolygonCommand, IOfflinePositionablePaintCommand
	{
        #region construction
		/// <summary>
		/// default ctor
		/// </summary>
		public OfflineDrawPolygonCommand() {}
		
		/// <summary>
		/// initialisation ctor
		/// </summary>
		/// <param name="rh">read helper</param>
		public OfflineDrawPolygonCommand(ReadHelper rh) : base(rh) {}

		#endregion
			
		#region IOfflineCommand

		/// <summary>
		/// <see cref="ElreVia.VisualPaintCommands.IOfflineCommand.SurroundingRectangle" />
		/// </summary>
		public Rectangle SurroundingRectangle{ get{ return PolygonCommandUtils.SurroundingRect(Points); } }

		/// <summary>
		/// <see cref="ElreVia.VisualPaintCommands.IOfflineCommand.Scale" />
		/// </summary>
		public void Scale(Point ptRef, double x, double y)
		{
			PolygonCommandUtils.Scale(ptRef, x, y, Points);
		}

		/// <summary>
		/// <see cref="ElreVia.VisualPaintCommands.IOfflineCommand.Offset" />
		/// </summary>
		public void Offset(int x, int y)
		{
			PolygonCommandUtils.Offset(x, y, Points);
		}
		#endregion
			
        #region Object overrides
		/// <summary>
        /// <see cref="Object.ToString" />
        /// </summary>
        public override string ToString()
        {
            return string.Format("OfflineDrawPolygonCommand:\n\t{0}", base.ToString());
        }
		#endregion
	}
}
