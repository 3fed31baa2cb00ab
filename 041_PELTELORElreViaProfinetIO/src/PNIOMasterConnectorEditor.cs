/*
 * Editor for Profinet IO master connectors, showing one identification page. The page is created
 * in the constructor. The first Reload registers this editor with it and hooks its Disposed event
 * to unregister, and later Reloads only reload the page. Save passes through only on commit, and
 * errors are reported as information messages.
 */
using System;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.ProfinetIO.Config;
using PELTELOR.ElreVia.Core;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProfinetIO
{
	#region PNIOMasterConnectorEditor
	class PNIOMasterConnectorEditor : AbstractDeviceEditor
	{
		#region Members

		private PNIODeviceIdentificationPage identificationPage;

		private IEditorPage[] _pages;

		private bool _bInit;

		#endregion Members

		#region Creator

		public PNIOMasterConnectorEditor()
		{
			this.identificationPage = new PNIODeviceIdentificationPage();

			this._pages = new IEditorPage[] { this.identificationPage };
		}

		#endregion

		#region Overrides

		public override IEditorPage[] Pages
		{
			get
			{
				return this._pages;
			}
		}

		public override void Reload()
		{			
			try
			{			
				// _bInit limits registration to a single time, however often Reload runs.
				if (!this._bInit)
				{
          this.identificationPage.register(this);
          this.identificationPage.Disposed += (e, i) => 
          {
						this.identificationPage.unregister(this);
					};

					this._bInit = true;
				}

				this.identificationPage.Reload();
			}
			catch (Exception theException)
			{
				SystemInstances.Engine.MessageService.Information(theException.ToString());
			}
		}

		public override void Save(bool bCommit)
		{			
			// With bCommit false the page is left unsaved.
			if (bCommit)
			{										
				try
				{
					this.identificationPage.Save(bCommit);
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Information(e.ToString());
				}
			}

		}
		#endregion Overrides
	}
	#endregion
}
