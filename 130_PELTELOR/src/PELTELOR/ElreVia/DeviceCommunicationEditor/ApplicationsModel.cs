/*
 * Builds the single-column, read-only list of applications that a connected device reports, and
 * deletes applications from that device. Refresh clears the rows, opens a shared connection under
 * a new context object, reads the application names and adds one row per name. A failure adds one
 * exception row, and an empty result adds a placeholder row. RemoveApplications connects only if
 * the device is not already connected, deletes each name, logs out of any matching project
 * application and its sub-applications, then calls Refresh so the rows match what is left on the
 * device.
 */
#region Using Directives

using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	class ApplicationsModel : AbstractTreeTableModel
	{
		#region Construction

		public ApplicationsModel()
		{
			// The one column is column 0, which is the only index the node classes accept.
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}


		/// <summary>
		/// Shows a single hint row and does not contact the device.
		/// </summary>
		public void Reset()
		{
			UnderlyingModel.ClearRootNodes();
         	UnderlyingModel.AddRootNode(new RefreshApplicationsNode());
		}
		
		#endregion
		
		#region Model Implementation

		/// <summary>
		/// Throws before clearing if deviceObject is null; otherwise it ends with at least one root
		/// row: application names, an exception row, or the no-applications row.
		/// </summary>
		public void Refresh(IDeviceObject deviceObject)
		{
			if (deviceObject == null) throw new ArgumentNullException("deviceObject");
			
			IOnlineDevice3 online = null;
			object deviceContext=null;
			try
			{
				UnderlyingModel.ClearRootNodes();
				
				// The cast yields null for a device that doesn't expose IOnlineDevice3; then
				// nothing is read and the list falls through to the no-applications row.
				online = SystemInstances.OnlineMgr.GetOnlineDevice(deviceObject.MetaObject.ObjectGuid) as IOnlineDevice3;
				if(online!=null)
				{
					// deviceContext is set before SharedConnect is called, so the finally block
					// also calls SharedDisconnect with this same instance when SharedConnect
					// itself throws.
					deviceContext=new object();
					// The context parameter is needed by some communication extension to recognize
					// that the device and applications are linked together.
					// For example the PLC browser finds applications by the device nodes that represent
					// running applications.
					// Also see PlcLogicEditor.AddApplication and the file templates /ProjectTemplate/ProjectTemplate.tpl
					online.SharedConnect(deviceContext);
					
					// now read the application info
					string[] apps = online.ReadApplicationList();
					// A null list is treated like an empty one and ends in the placeholder row.
					if (apps != null)
					{
						foreach(string currentApp in apps)
						{
							UnderlyingModel.AddRootNode(new ApplicationNode(currentApp));
						}
					}
				}
			}
			catch (Exception e)
			{
				// Rows added before the failure stay, so the exception row follows any names
				// already read.
				UnderlyingModel.AddRootNode(new ExceptionNode(e));
			}
			finally
			{
                if (deviceContext != null)
                {
                    // Disconnect failures are swallowed so they can't replace the list or an
                    // exception row already added.
                    try
                    {
                        online.SharedDisconnect(deviceContext);
                    }
                    catch
                    {
                    }
                }
			}

			// The sentinel's children are the root rows; only an empty list gets the placeholder,
			// so an exception row suppresses it.
			if (UnderlyingModel.Sentinel.ChildCount == 0)
			{
				UnderlyingModel.AddRootNode(new NoApplicationsPresentNode());
			}
		}

		#endregion

		#region Application Handling

		/// <summary>
		/// Removes each named application in array order; the first exception ends the loop and is
		/// shown as one error message, and the list is refreshed either way.
		/// </summary>
		public void RemoveApplications(IDeviceObject deviceObject, string[] applications)
		{
            bool bIsConnected = false;
			if (deviceObject == null) throw new ArgumentNullException("deviceObject");
			if (applications == null) throw new ArgumentNullException("applications");

			try
			{
				IOnlineDevice online = SystemInstances.OnlineMgr.GetOnlineDevice(deviceObject.MetaObject.ObjectGuid);
                int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				
				if (online != null)
				{
					foreach (string stApp in applications)
					{

                        // do not call Connect or Disconnect if the caller has already performed a Connect
                        if (!online.IsConnected)
                        {
                            // Checked for each application, so an empty array makes no connection
                            // at all.
                            online.Connect();
                            bIsConnected = false;
                        }
                        else
                        {
                            // The connection was already open, so it is left open after the
                            // delete.
                            bIsConnected = true;
                        }

                        try
                        {
						online.DeleteApplication(stApp);
                        // Failures while cleaning up the project side are ignored so that a delete
                        // that succeeded on the device is not reported as an error.
                        try
                        {
                            // remove object in tools tree, if it exists
                            Guid guApp = SystemInstances.LanguageModelMgr.GetApplicationGuidByName(deviceObject.MetaObject.Name + "." + stApp);
                            if (guApp != Guid.Empty)
                            {
                                LogoutFromRemovedApplication(guApp, nProjectHandle);
                            }
                        }
                        catch
                        {
                        }

                        }
                        finally
                        {
                            // Disconnects only a connection this loop opened.
                            if (!bIsConnected)
                            {
                                online.Disconnect();
                            }
                        }
					}
				}
			}
			catch (Exception e)
			{
				// Errors from Connect, DeleteApplication or Disconnect stop the remaining
				// deletions.
				SystemInstances.Engine.MessageService.Error(e.Message);
			}

			// Runs after an error as well, so the list shows what is actually left on the device.
			Refresh(deviceObject);
		}

        /// <summary>
        /// Logs out of the application if it is logged in, then recurses into each sub-object that
        /// is also an online application, so nested applications are logged out too.
        /// </summary>
        private void LogoutFromRemovedApplication(Guid guidApp, int nProjectHandle)
        {
            IOnlineApplication online = SystemInstances.OnlineMgr.GetApplication(guidApp);
            if(online != null)
            {
                if(online.IsLoggedIn)
                {
                    online.Logout();
                }
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidApp);
                Guid[] subs = mos.SubObjectGuids;
                foreach (Guid subGuid in subs)
                {                    
                    IOnlineApplication onlineSub = SystemInstances.OnlineMgr.GetApplication(subGuid);
                    if (onlineSub != null)
                    {
                        this.LogoutFromRemovedApplication(subGuid, nProjectHandle);
                    }
                }
            }
        }


		#endregion
	}
}
