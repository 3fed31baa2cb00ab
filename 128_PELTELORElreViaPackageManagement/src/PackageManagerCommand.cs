/*
 * A standard command that opens the package manager dialog, and only in an interactive session.
 * Through a static hook on the engine's UIReady event, it may also show a rating prompt for the
 * last installed store package once a stored reminder date has passed. The command is always
 * enabled, hidden in context menus, and takes no batch arguments. Its name, description and icons
 * come from resources.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	[TypeGuid("{7D20F8E2-A557-47ff-ABAB-70D417887AC3}")]
	public class PackageManagerCommand : IStandardCommand
	{
		#region Static Fields
	
		private static readonly string[] BATCH_COMMAND = new string[] { "installation", "packagemanager" };
		private static readonly Guid GUID_INSTALLATIONCOMMANDCATEGORY = new Guid("{5D307819-752A-4ea4-BCAC-D96D23491133}");

		#endregion

		#region Standard

		/// <summary>
		/// A static constructor runs once, before the type is first used. The UIReady subscription
		/// exists only if the class is touched before the engine raises that event.
		/// </summary>
		static PackageManagerCommand()
		{
			SystemInstances.Engine.UIReady += new EngineStateHandler(OnUIReady);
		}
	
		#endregion

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public void AddedToUI()
		{ }

		public void RemovedFromUI()
		{ }
	
		#endregion

		#region IStandardCommand Members
	
		public Guid Category
		{
			get
			{
				return GUID_INSTALLATIONCOMMANDCATEGORY;
			}
		}

		public string Name
		{
			get 
			{
				return Resources.PackageManager_Name;
			}
		}

		public string Description
		{
			get
			{
				return Resources.PackageManager_Description;
			}
		}

		public string ToolTipText
		{
			get
			{
				return Name;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return Resources.Ico_PackageManager;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return Resources.Ico_PackageManager;
			}
		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			// The command is offered in regular menus and toolbars but never in a context menu.
			return !bContextMenu;
		}

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			// The command takes no arguments, so any non-empty array is rejected with the count
			// received and the count allowed (zero).
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);

			// Without a main frame, the session is not interactive and the modal dialog cannot be
			// shown.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BATCH_COMMAND);

			// The dialog opens in manual-start mode, owned by the frame form, and is disposed once
			// it closes.
			using (PackageManagerDialog dlg = new PackageManagerDialog(InstallationMode.StartManually))
				dlg.ShowDialog(SystemInstances.FrameForm);
		}

		#endregion

		#region Private Methods

		private static void OnUIReady()
		{
			try {
				if (Common.PackageEngine is IPackageEngine3)
				{
					// A year equal to DateTime.MaxValue's marks "never remind". For example, a
					// reminder date set to yesterday proceeds, while MaxValue skips the check
					// entirely.
					if (OptionHelper.ReminderDate.Year != DateTime.MaxValue.Year && OptionHelper.ReminderDate <= DateTime.Now)
					{
						IPackageEngine3 engine = (IPackageEngine3)Common.PackageEngine;
						IPackageInstallationInfo info = engine.GetLastInstalledStorePackage();

						// If the last package exists but is not a store package or lacks store
						// info, nothing is changed and the check repeats on the next start. If no
						// package info is returned, or it lacks IPackageInstallationInfo2, the
						// reminder is switched off for good.
						if (info != null && info is IPackageInstallationInfo2)
						{
							IPackageInstallationInfo2 info2 = (IPackageInstallationInfo2)info;
							if (info2.StorePackage && info2.StoreInfo != null)
							{
								string SKU = info2.StoreInfo.SKUNumber;
								string name = info2.Name.NeutralString;
								using (RatingDialog dlg = new RatingDialog(name, SKU, true))
									dlg.ShowDialog(SystemInstances.FrameForm);
							}
						}
						else
							OptionHelper.ReminderDate = DateTime.MaxValue;
					}
				}
			}
			catch (Exception eExp) {
				// Any failure in this startup check is shown as an error message instead of
				// escaping the event handler.
				SystemInstances.Engine.MessageService.Error(eExp.Message);
			}
		}
	
		#endregion
	}
}
