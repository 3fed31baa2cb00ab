using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Visualization state data
	/// </summary>
	class VisuStateData : IVisuStateData, INotifyOnLogout
	{
		public VisuStateData()
		{
		}

		/// <summary>
		/// Initialize data of render. If data already exists, return data
		/// </summary>
		/// <param name="rend">render to assure data available</param>
		internal static VisuStateData AssureAvailable(IVisualEditorRenderer rend)
		{
			Debug.Assert(rend != null, "rend != null");
			
			VisuStateData data = FromExisting(rend.Data);
			rend.Data = data;

			return data;
		}

		/// <summary>
		/// Create a VisuStateData from any IVisuStateData
		/// Existing VisuStateData are reused.
		/// </summary>
		/// <param name="data">Source, can be null.</param>
		/// <returns>A VisuStateData, a new empty one if input was null.</returns>
		public static VisuStateData FromExisting(IVisuStateData data)
		{
			if (data == null)
				return new VisuStateData();
			else if (data is VisuStateData)
				return (VisuStateData) data;
			else
			{
				VisuStateData newInstance = new VisuStateData();
				newInstance._obj = data.Tag;
				newInstance._rendLoc = data.RenderLocation;		//create another storage where to store
																//generic information
				return newInstance;
			}
		}
		#region properties
		public object Tag
		{
			get
			{
				return _obj;
			}
			set
			{
				_obj = value;
			}
		}

		public VisualEditor.RenderLocation RenderLocation
		{
			get
			{
				return _rendLoc;
			}
			set
			{
				_rendLoc = value;
			}
		}

		public ClippingStack ClippingStack
		{
			get
			{
				return _clippingStack;
			}
		}
		#endregion

		/// <summary>
		/// Logout from application
		/// </summary>
		public void Logout()
		{
			if (_nativeControlManager != null)
				_nativeControlManager.DestroyNativeControls();
		}

		public NativeControlManager NativeControlManager
		{
			get
			{
				return _nativeControlManager;
			}
			set
			{
				_nativeControlManager = value;
			}
		}

		/// <summary>
		/// Data list for MeasureTextCommand / MeasureTextWCommand
		/// </summary>
		public List<Size> MeasureStringData
		{
			get
			{
				return _measureStringData;
			}
			set
			{
				_measureStringData = value;
			}
		}

		/// <summary>
		/// Previous tooltip rect, if it has changed old rect must be invalidated
		/// </summary>
		internal Rectangle PreviousTooltipRect
		{
			get
			{
				return _previousTooltipRect;
			}
			set
			{
				_previousTooltipRect = value;
			}
		}

        #region private fields

		private object _obj;
		private RenderLocation _rendLoc;
		private ClippingStack _clippingStack = new ClippingStack();
		private NativeControlManager _nativeControlManager;
		private List<Size> _measureStringData;
		private Rectangle _previousTooltipRect;
		#endregion
	}
}
