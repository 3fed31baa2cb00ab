/*
 * Editor for Profinet IO device connectors, with a single identification page. The page is built
 * in the constructor, registered on the first Reload, reloaded each time and saved only on commit.
 * The parameter filter comes from AbstractDeviceEditor, which returns null, and this editor does
 * not register with GsdmlBuffer.
 */
using System;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProfinetIO.Config;

namespace PELTELOR.ElreVia.ProfinetIO
{
	#region PNIODeviceConnectorEditor
	class PNIODeviceConnectorEditor : AbstractDeviceEditor
	{
		#region Members

		private PNIODeviceIdentificationPage identificationPage;

		private IEditorPage[] _pages;

		private bool _bInit;
		#endregion Members
		#region Props
		public override IEditorPage[] Pages
		{
			get
			{
				return this._pages;
			}
		}
		#endregion Props

		#region Creator

		public PNIODeviceConnectorEditor()
		{
			this.identificationPage = new PNIODeviceIdentificationPage();
			
			this._pages = new IEditorPage[] { this.identificationPage };
		}

        /// <summary>
        /// Empty, since this editor registers nothing with GsdmlBuffer.
        /// </summary>
        public void Dispose()
        {
        }

		#endregion

		#region Overrides

		public override void Reload()
		{
			try
			{
				// Registration and the Disposed handler are added once, so repeated Reload calls
				// do not duplicate them.
				if (!_bInit)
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
			// Writes only when committing, and errors become information messages.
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
