/*
 * Moves and resizes an ActiveX control that was already created. The reading constructor takes the
 * element ID and two 16-bit corner points and turns them into Rectangle. Execute looks the control
 * up in the NativeControlManager kept in the renderer's VisuStateData and applies those bounds,
 * and does nothing when there is no manager or no control for the ID.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Move Native Control
    /// </summary>
    [TypeGuid("{FEC478C1-B5D1-4c38-B54D-4A1FB3123F25}"), StorageVersion("3.4.3.0")]
    public class MoveNativeControlCommand : RectangleCommandBase
    {
        /// <summary>
        /// Must match the ID that a CreateNativeControlCommand registered, or Execute finds
        /// nothing.
        /// </summary>
        uint            m_dwID;

        /// <summary>
        /// Default Ctor
        /// </summary>
        public MoveNativeControlCommand()
            : base()
        {
        }

        /// <summary>
        /// Filling Ctor
        /// </summary>
        /// <param name="rh">Read Helper from Byte array people</param>
        public MoveNativeControlCommand( ReadHelper rh)
            : base()
        {
            // get ID
            m_dwID = rh.ReadDWord();

            // convert to rectangle
            Point[] points = new Point[2];
            // Two corners follow the ID, each as X then Y in 16-bit values, read into ints.
            for ( int i=0; i < 2; i++)
            {
                points[i].X = rh.ReadShort();
                points[i].Y = rh.ReadShort();
            }
            Rectangle = GetRectangle( points[0].X, points[0].Y, points[1].X, points[1].Y);
        }

        /// <summary>
        /// short cut for implementation of command pattern
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="rend">Online- or OfflineEditorRenderer</param>
        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            // Expects the VisuStateData that CreateNativeControlCommand puts in rend.Data; the
            // assert is checked only in debug builds.
            System.Diagnostics.Debug.Assert( rend.Data != null && rend.Data is VisuStateData);
            VisuStateData state = rend.Data as VisuStateData;
            if( state.NativeControlManager != null)
            {
                // find activex control
                ActiveXControl ctrl = (ActiveXControl)state.NativeControlManager.FindControl( m_dwID);
                // An ID that was never created, or whose controls were cleared by
                // DestroyNativeControls, leaves the command without effect.
                if( ctrl != null)
                {
                    // set bounds
                    ctrl.SetBounds( Rectangle.X, Rectangle.Y, Rectangle.Width, Rectangle.Height);
                }
            }
        }

        /// <summary>
        /// Getter / Setter
        /// </summary>
        [DefaultSerializationAttribute("MoveNativeControlCommandID")]
        [DefaultDuplicationAttribute( DuplicationMethod.Copy)]
        [StorageVersion("3.4.3.0")]
        protected uint ID
        {
            get 
            {
                return m_dwID;
            }
            set
            {
                m_dwID = value;
            }
        }

        /// <summary>
        /// Getter / Setter
        /// </summary>
        [DefaultSerializationAttribute("MoveNativeControlCommandAngle")]
        [DefaultDuplicationAttribute( DuplicationMethod.Copy)]
        [StorageVersion("3.4.3.0")]
        protected float Angle
        {
            get 
            {
                // Rotation is ignored: the angle always reads 0 and writes are dropped.
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Override Object.ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString ()
        {
            // Appends the base class text after the ID.
            return string.Format( "MoveNativeControlCommand:\n\tID: {0}, \r\n\t{1}",
                                    m_dwID,
                                    base.ToString());
        }
    }
}
