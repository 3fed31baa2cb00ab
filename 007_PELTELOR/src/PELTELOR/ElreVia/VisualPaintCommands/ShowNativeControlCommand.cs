/*
 * Shows or hides an ActiveX control that was already created. The reading constructor takes the
 * element ID and a flags word. Execute looks the control up in the NativeControlManager held in
 * the renderer's VisuStateData and, on an online renderer that has a host control, sets Visible
 * from the flags.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Show Control
    /// </summary>
    [TypeGuid("{AF6398B6-0A90-4193-BA10-C7349C4146AB}"), StorageVersion("3.4.3.0")]
    public class ShowNativeControlCommand : CommandBase
    {
        /// <summary>
        /// Must match the ID used by CreateNativeControlCommand.
        /// </summary>
        uint            m_dwID;
        /// <summary>
        /// 1 shows the control and 2 hides it; any other value leaves visibility unchanged.
        /// </summary>
        uint            m_dwFlags;

        /// <summary>
        /// Default Ctor
        /// </summary>
        public ShowNativeControlCommand()
            : base()
        {
        }

        /// <summary>
        /// Filling Ctor
        /// </summary>
        /// <param name="rh">Read Helper from Byte array people</param>
        public ShowNativeControlCommand( ReadHelper rh)
            : base()
        {
            // get Data
            m_dwID = rh.ReadDWord();
            m_dwFlags = rh.ReadDWord();
        }

        /// <summary>
        /// short cut for implementation of command pattern
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="rend">Online- or OfflineEditorRenderer</param>
        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            // Relies on the state that CreateNativeControlCommand sets up; the assert runs only in
            // debug builds.
            Debug.Assert( rend.Data != null && rend.Data is VisuStateData);
            VisuStateData state = rend.Data as VisuStateData;
            if( state.NativeControlManager != null)
            {
                // search control
                ActiveXControl axControl = (ActiveXControl)state.NativeControlManager.FindControl( m_dwID);
                // The online renderer and its host control are only checked here; visibility is
                // then set on the control itself.
                if( axControl != null && rend is IOnlineEditorRenderer2)
                {
                    IOnlineEditorRenderer2 ren = (IOnlineEditorRenderer2)rend;
                    if( ren.Control != null)
                    {
                        // For example, flags 2 sets Visible to false, while 0 or 3 fall through
                        // both branches.
                        if( m_dwFlags == 2)
                        {
                            // hide
                            axControl.Visible = false;
                        }
                        else if( m_dwFlags == 1)
                        {
                            // show
                            axControl.Visible = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Getter / Setter
        /// </summary>
        [DefaultSerializationAttribute("ShowNativeControlCommandID")]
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
        [DefaultSerializationAttribute("ShowNativeControlCommandFlags")]
        [DefaultDuplicationAttribute( DuplicationMethod.Copy)]
        [StorageVersion("3.4.3.0")]
        protected uint Flags
        {
            // Serialized together with the ID, so a stored command keeps its show or hide choice.
            get 
            {
                return m_dwFlags;
            }
            set
            {
                m_dwFlags = value;
            }
        }

        /// <summary>
        /// Override Object.ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString ()
        {
            return string.Format( "ShowNativeControlCommand:\n\tID: {0}, Flags: {1}",
                                    m_dwID, 
                                    m_dwFlags);
        }
    }
}
