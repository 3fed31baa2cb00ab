/*
 * Creates hosted ActiveX controls from a ProgID and keeps them in a per-renderer registry that the
 * other native-control commands read. NativeControlManager maps an element ID to the created
 * control and to its COM type, keeps the first entry for each ID, and can remove and dispose all
 * controls from the online renderer's host control. CreateNativeControlCommand reads an ID, a name
 * and two corner points. On execution it makes sure a VisuStateData exists in rend.Data, creates
 * the control inside the host, then registers the control and its type in a manager that it
 * creates on first use. A ProgID that cannot be resolved, or any other failure while the control
 * is built, ends as a warning instead of an exception.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// ActiveX-Control(DLL)
	/// </summary>
	public class NativeControlManager
	{
		/// <summary>
		/// Keys are boxed uint element IDs, so lookups must also use uint; a Hashtable returns null
		/// for a missing key, and FindControl and FindType pass that null on.
		/// </summary>
		Hashtable					_htControls = new Hashtable();
		Hashtable					_htTypes = new Hashtable();
		/// <summary>
		/// Used only by DestroyNativeControls to reach the host control that the controls were
		/// added to.
		/// </summary>
		IVisualEditorRenderer		_renderer = null;

		public NativeControlManager( IVisualEditorRenderer renderer)
		{
			_renderer = renderer;
		}

		/// <summary>
		/// Add control to manager
		/// </summary>
		/// <param name="dwID">element ID</param>
		/// <param name="control">Control ActiveX</param>
		public void AddControl( uint dwID, Control control)
		{
			// A second control for the same ID is ignored, so the first one registered stays.
			if( !_htControls.ContainsKey( dwID))
			{
				_htControls.Add( dwID, control);
			}
		}

		/// <summary>
		/// Add type to manager
		/// </summary>
		/// <param name="dwID">element id</param>
		/// <param name="type">type of the control</param>
		public void AddType(uint dwID, Type type)
		{
			if( !_htTypes.ContainsKey( dwID))
			{
				_htTypes.Add( dwID, type);
			}
		}

		/// <summary>
		/// Search controls
		/// </summary>
		/// <param name="dwID">element id</param>
		/// <returns>Control</returns>
		public Control FindControl( uint dwID)
		{
			return (Control)_htControls[dwID];
		}

		/// <summary>
		/// Search type
		/// </summary>
		/// <param name="dwID">element id</param>
		/// <returns>Type of the control</returns>
		public Type FindType( uint dwID)
		{
			return (Type)_htTypes[dwID];
		}

		/// <summary>
		/// Destroys all active controls, which are added to these control manager.
		/// </summary>
		public void DestroyNativeControls()
		{
			foreach( Control control in _htControls.Values)
			{
				// Controls are removed and disposed only when the renderer is online and still has
				// a host control; the table is cleared either way.
				if( _renderer is IOnlineEditorRenderer2)
				{
					IOnlineEditorRenderer2 ren = (IOnlineEditorRenderer2)_renderer;
					if( ren.Control != null)
					{
						ren.Control.Controls.Remove( control);
						control.Dispose();
					}
				}
			}
			// Only the control table is emptied; _htTypes keeps its entries.
			_htControls.Clear();
		}
	}

	/// <summary>
	/// Create native Control
	/// </summary>
	[TypeGuid("{C252422F-1F53-4eb1-85D1-4528E5A2F305}"), StorageVersion("3.4.3.0")]
	public class CreateNativeControlCommand : RectangleCommandBase
	{
		/// <summary>
		/// Element ID under which the control is registered; the Call, Move and Show commands look
		/// it up with the same value.
		/// </summary>
		uint						m_dwID;
		/// <summary>
		/// Used as the COM ProgID and also as the control's Name.
		/// </summary>
		string						m_stControlName;

		/// <summary>
		/// Default Ctor
		/// </summary>
		public CreateNativeControlCommand()
			: base()
		{
		}

		/// <summary>
		/// Filling Ctor
		/// </summary>
		/// <param name="rh">Read Helper from Byte array people</param>
		public CreateNativeControlCommand( ReadHelper rh)
			: base()
		{
			// fill data elements
			m_dwID = rh.ReadDWord();
			// After the ID come a 16-bit name length, the name in the default code page, then two
			// corners as 16-bit X/Y pairs.
			ushort length =	rh.ReadWord();
			m_stControlName = rh.ReadString( length, Encoding.Default);

			// convert to rectangle
			Point[] points = new Point[2];
			for ( int i=0; i < 2; i++)
			{
				points[i].X = rh.ReadShort();
				points[i].Y = rh.ReadShort();
			}
			// The two corners go to GetRectangle, which sets the Rectangle used to place the
			// control.
			Rectangle = GetRectangle( points[0].X, points[0].Y, points[1].X, points[1].Y);
		}

		/// <summary>
		/// short cut for implementation of command pattern
		/// </summary>
		/// <param name="g">Graphics</param>
		/// <param name="rend">Online- or OfflineEditorRenderer</param>
		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			// Only an online renderer has a host control, so offline rendering creates nothing.
			if( rend is IOnlineEditorRenderer2)
			{
				VisuStateData state = null;
				if( rend.Data != null && rend.Data is VisuStateData)
				{
					state = rend.Data as VisuStateData;
				}
				else
				{
					// Creates the shared state on first use; the Call, Move and Show commands
					// assert that it exists.
					state = new VisuStateData();
					rend.Data = state;
				}
				IOnlineEditorRenderer2 ren = (IOnlineEditorRenderer2)rend;
				if( ren.Control != null)
				{
					IVisualEditor editor = ren.Control as IVisualEditor;
					try
					{
						// create ActiveX-Control
						if( state.NativeControlManager != null)
						{
							// Executing again for a live control returns early, so repeated paints
							// do not create duplicates.
							Control existing = state.NativeControlManager.FindControl( m_dwID);
							if( existing != null && !existing.IsDisposed)
								return;
						}
						// With throwOnError true, an unknown ProgID throws, which lands in the
						// warning below.
						Type clsType = System.Type.GetTypeFromProgID( m_stControlName, true);
						ActiveXControl axControl = new ActiveXControl( clsType.GUID.ToString());
						((System.ComponentModel.ISupportInitialize)(axControl)).BeginInit();
						axControl.Enabled = true;
						axControl.Name = m_stControlName;
						axControl.TabIndex = 0;
						ren.Control.Controls.Add( axControl);
						axControl.Left = Rectangle.X;
						axControl.Top = Rectangle.Y;
						axControl.Width = Rectangle.Width;
						axControl.Height = Rectangle.Height;
						((System.ComponentModel.ISupportInitialize)(axControl)).EndInit();

						// check componentmanger:
						NativeControlManager mgr = state.NativeControlManager;
						// The manager is created lazily with this renderer, so
						// DestroyNativeControls later works on the same host.
						if( mgr == null)
						{
							mgr = new NativeControlManager( rend);
							state.NativeControlManager = mgr;
						}
						mgr.AddControl( m_dwID, axControl);
						mgr.AddType( m_dwID, clsType);
					}
					catch
					{
						IMessageCategory mesCat = (IMessageCategory)ComponentManager.Singleton.CreateInstance( Guids.VisualMessageCategory);                           
						string msg = string.Format (SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "InvalidControlName"), m_stControlName);
						// The warning names the ProgID, and it is tied to the editor's object and
						// project when the host control is an IVisualEditor.
						if( editor != null) SystemInstances.MessageStorage.AddMessage( mesCat, new VisualMessage( editor.ObjectGuid, editor.ProjectHandle, msg, Severity.Warning));
						else SystemInstances.MessageStorage.AddMessage( mesCat, new VisualMessage( Guid.Empty, -1, msg, Severity.Warning));
					}
				}
			}
		}

		/// <summary>
		/// Getter / Setter
		/// </summary>
		[DefaultSerializationAttribute("CreateNativeControlCommandID")]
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
		[DefaultSerializationAttribute("CreateNativeControlCommandControlName")]
		[DefaultDuplicationAttribute( DuplicationMethod.Copy)]
		[StorageVersion("3.4.3.0")]
		protected string ControlName
		{
			get 
			{
				return m_stControlName;
			}
			set
			{
				m_stControlName = value;
			}
		}

		/// <summary>
		/// Getter / Setter
		/// </summary>
		[DefaultSerializationAttribute("CreateNativeControlCommandAngle")]
		[DefaultDuplicationAttribute( DuplicationMethod.Copy)]
		[StorageVersion("3.4.3.0")]
		protected float Angle
		{
			get 
			{
				// Rotation is not supported: the angle always reads 0 and writes are discarded.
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
			return string.Format( "CreateNativeControlCommand:\n\tID: {0}, Name: {1}, \r\n\t{2}", 
										m_dwID, 
										m_stControlName,
										base.ToString());
		}
	}
}
