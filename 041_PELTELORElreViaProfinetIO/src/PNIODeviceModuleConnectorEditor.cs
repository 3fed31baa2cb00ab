/*
 * Editor for Profinet IO device module connectors, showing a single module info page. Reload
 * registers this editor with the page once and reloads the page on every call. Save writes
 * nothing.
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
	#region PNIODeviceModuleConnectorEditor
	class PNIODeviceModuleConnectorEditor : AbstractDeviceEditor
	{
		#region Members

		private PNIOModuleInfoControl moduleInfoPage;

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

		public PNIODeviceModuleConnectorEditor()
		{
			this.moduleInfoPage = new PNIOModuleInfoControl();
            
			this._pages = new IEditorPage[] { this.moduleInfoPage };
		}
		#endregion

		#region Overrides

		public override void Reload()
		{
			try
			{
				if (!_bInit)
				{
					// This editor attaches no Disposed handler, so it never unregisters itself
					// from the page.
					this.moduleInfoPage.register(this);
					this._bInit = true;
				}
				this.moduleInfoPage.Reload();
			}
			catch (Exception theException)
			{
				SystemInstances.Engine.MessageService.Information(theException.ToString());
			}
		}

		/// <summary>
		/// Nothing is written for either value of bCommit.
		/// </summary>
		public override void Save(bool bCommit)
		{

		}
		#endregion Overrides
	}
	#endregion
}
