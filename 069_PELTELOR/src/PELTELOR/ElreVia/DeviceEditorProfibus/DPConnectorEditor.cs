/*
 * Shared base of the DP master, slave and module connector editors: it holds the connector id, the
 * editor frame and the page array that a subclass fills in its constructor. Reload and Save pass
 * straight through to every page in array order. Once a frame is assigned, its parameter-added and
 * parameter-removed events reload all pages, and its parameter-changed event is forwarded to each
 * page. Events are acted on only when their non-negative connector id equals this editor's.
 */
using System;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	internal abstract class DPConnectorEditor : IConnectorEditor
	{
		#region Members

		protected int _connectorId;
		protected IConnectorEditorFrame _connectorFrame;
		protected IDPEditorPage[] _pages = null;

		#endregion

		#region IBaseDeviceEditor Members

		public virtual HideParameterDelegate GetParameterFilter()
		{
			return null;
		}

		public virtual bool HideGenericEditor
		{
			get { return true; }
		}

		public virtual bool HideParameter(int nParameterId, String[] componentPath)
		{
			return false;
		}
		#endregion

		#region IConnectorEditor Members

		public virtual int ConnectorId 
		{ 
			get { return _connectorId; }
			set { _connectorId = value; }
		}

		public virtual IConnectorEditorFrame ConnectorEditorFrame 
		{ 
			get 
			{ 
				return _connectorFrame; 
			}
			set 
			{ 
				// Handlers come off the old frame before the new one is attached, so assigning the
				// same frame twice leaves one subscription. A null value only detaches them and
				// keeps the previous frame in the field.
				if(_connectorFrame != null)
				{
					_connectorFrame.ParameterAdded -= new ParameterEventHandler(OnParameterAdded);
					_connectorFrame.ParameterRemoved -= new ParameterEventHandler(OnParameterRemoved);
					_connectorFrame.ParameterChanged -= new ParameterChangedEventHandler(OnParameterChanged);
				}

				if(value == null)
					return;

				_connectorFrame = value;

				if(_connectorFrame != null)
				{
					_connectorFrame.ParameterAdded += new ParameterEventHandler(OnParameterAdded);
					_connectorFrame.ParameterRemoved += new ParameterEventHandler(OnParameterRemoved);
					_connectorFrame.ParameterChanged += new ParameterChangedEventHandler(OnParameterChanged);
				}
			}
		}

		public virtual IEditorPage[] Pages
		{
			get { return _pages; }
		}

		public virtual void Reload()
		{
			for (int nIndex = 0 ; nIndex < _pages.GetLength(0) ; nIndex++)
				_pages[nIndex].Reload();
		}

		public virtual void Save(bool bCommit)
		{
			for (int nIndex = 0 ; nIndex < _pages.GetLength(0) ; nIndex++)
				_pages[nIndex].Save(bCommit);
		}
		#endregion

		#region Event Handling
		
		protected void OnParameterAdded(object sender, ParameterEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			
			// Events carrying a negative connector id, or another connector's id, are ignored.
			if (e.ConnectorId >= 0 && e.ConnectorId == this.ConnectorId)
			{
				for (int nIndex = 0 ; nIndex < _pages.GetLength(0) ; nIndex++)
					_pages[nIndex].Reload();
			}
		}

		protected void OnParameterRemoved(object sender, ParameterEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			
			if (e.ConnectorId >= 0 && e.ConnectorId == this.ConnectorId)
			{
				for (int nIndex = 0 ; nIndex < _pages.GetLength(0) ; nIndex++)
					_pages[nIndex].Reload();
			}
		}

		protected void OnParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			if (e.ConnectorId >= 0 && e.ConnectorId == this.ConnectorId)
			{
				for (int nIndex = 0 ; nIndex < _pages.GetLength(0) ; nIndex++)
					_pages[nIndex].UpdateParameter(e.Parameter, e.DataElement, e.Path);
			}
		}
		#endregion
	}
}
