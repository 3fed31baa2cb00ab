/*
 * Turns runtime log entries, identified by a component name and a numeric info ID, into display
 * text by searching the string tables of the device's module tree. Results are cached per
 * component, ID and language, and the cache is cleared whenever a device object is added, removed
 * or updated. The resolved text has its placeholders filled from the default text's XML markup;
 * when nothing resolves, the plain text of that markup is used instead. The file also holds a
 * service that picks an online device through a modal dialog, and a small argument holder for a
 * target description.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Logging;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// Callers must call Dispose to detach it from the object manager and device manager events,
    /// because the finalizer path does not unsubscribe.
    /// </summary>
    internal class LoggerTextTranslator : ILoggerTextTranslator2, IDisposable
    {
        IDeviceObject3 _device = null;

		public LoggerTextTranslator( IDeviceObject3 device )
		{
            // The cache is created before RegisterEvents, because each event handler clears it.
            _stringcache = new Dictionary<string, string>();
            _device = device;
            // The device manager must be fetched before RegisterEvents, which subscribes to its
            // DeviceUpdated event.
            _deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof( IDeviceManager ).FullName );
			RegisterEvents();
        }

        private void OnObjectAdded(object sender, ObjectEventArgs e)
        {
            IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub( e.ProjectHandle, e.ObjectGuid );
            // Cache keys do not identify a device, so adding any device object discards every
            // cached text.
            if(metaObject != null && typeof( IDeviceObject ).IsAssignableFrom( metaObject.ObjectType ))
            {
                _stringcache.Clear();
            }
        }

        private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            // Removal is checked against the loaded object's runtime type, not a stub's declared
            // type.
            if(e.MetaObject != null && typeof( IDeviceObject ).IsAssignableFrom( e.MetaObject.Object.GetType() ))
            {
                _stringcache.Clear();
            }
        }

        private void OnDeviceUpdated( object sender, DeviceEventArgs e )
        {
            _stringcache.Clear();
        }

        /// <summary>
        /// Same as the four-argument overload with no fallback language.
        /// </summary>
        public string GetTranslatedLoggerText(string stComponentName, uint uiInfoID, string stDefaultText)
        {
            return GetTranslatedLoggerText(stComponentName, uiInfoID, stDefaultText, null);
        }

        /// <summary>
        /// Returns the trimmed text; with a null device, nothing is looked up and the default
        /// text's plain content is returned.
        /// </summary>
        public string GetTranslatedLoggerText(string stComponentName, uint uiInfoID, string stDefaultText, string stFallbackLanguage)
        {
            string stValueToReturn = string.Empty;
            bool bResolved = false;
            string stKey = string.Empty;

            if( _device != null )
            {
                // For component "Cmp", ID 255 and no language, the key is "Cmp_000000FF_", so
                // language-neutral and language-specific results are cached apart.
                stKey = MakeIdentifierString(stComponentName, uiInfoID) + "_" + stFallbackLanguage;
                bResolved = _stringcache.TryGetValue(stKey, out stValueToReturn);
                // A cached empty string counts as unresolved, so the default text is used without
                // repeating the module search.
                if( bResolved && string.IsNullOrEmpty( stValueToReturn ) )
                    bResolved = false;
                else if( !bResolved )
                {
                    // The search starts at the iterator's initial module with Guid.Empty as the
                    // previous GUID, so that first module's string table is always consulted.
                    using( IIoModuleIterator iter = _device.CreateModuleIterator() )
                    {
                        if(!string.IsNullOrEmpty(stFallbackLanguage))
                        {
                            bResolved = GetInfoValue(iter, Guid.Empty, stComponentName, stFallbackLanguage, uiInfoID, ref stValueToReturn);
                        }
                        else
                        {
                            bResolved = GetInfoValue(iter, Guid.Empty, stComponentName, uiInfoID, ref stValueToReturn);
                        }        
                    }
                    // Failed lookups are cached too, storing whatever text the search left, which
                    // starts out empty.
                    _stringcache.Add(stKey, stValueToReturn);
                }
            }

            // The default text is used only when resolution failed, and it also supplies the
            // placeholder values for resolved text.
            ReplaceVariables(ref stValueToReturn, stDefaultText, !bResolved);
            return stValueToReturn.Trim();
        }

#region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With bDisposing false (the finalizer), nothing is released.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if ( bDisposing )
            {
                UnregisterEvents();
                _stringcache.Clear();
            }
        }

        IDeviceManager _deviceManager;
		bool _bEventsRegistered;

		private void RegisterEvents()
		{
			// The flag keeps a second call from attaching the handlers twice.
			if ( !_bEventsRegistered )
			{
				SystemInstances.ObjectMgr.ObjectAdded += OnObjectAdded;
				SystemInstances.ObjectMgr.ObjectRemoved += OnObjectRemoved;
				_deviceManager.DeviceUpdated += OnDeviceUpdated;
			}
			_bEventsRegistered = true;
		}

		private void UnregisterEvents()
		{
			if ( _bEventsRegistered )
			{
				SystemInstances.ObjectMgr.ObjectAdded -= OnObjectAdded;
				SystemInstances.ObjectMgr.ObjectRemoved -= OnObjectRemoved;
				_deviceManager.DeviceUpdated -= OnDeviceUpdated;
			}
			_bEventsRegistered = false;
		}

        ~LoggerTextTranslator()
        {
            Dispose( false );
        }

#endregion


        /// <summary>
        /// StringTable caching.
        /// for each Key(ComponentName_InfoID) is the resolved value stored
        /// </summary>
        private Dictionary<string, string> _stringcache;

        /// <summary>
        /// Create Identifier of Info-Entry in StringTable
        /// (ComponentName_InfoID)
        /// </summary>
        /// <param name="stCmpName">Name of the component, which writes log entry</param>
        /// <param name="uiInfoID">ID of the Log entry</param>
        /// <returns>Identifier</returns>
        private string MakeIdentifierString(string stCmpName, UInt32 uiInfoID)
        {
            // The ID becomes eight uppercase hex digits, for example 255 gives "000000FF"; the
            // string-table lookup in GetInfoValue uses the same format.
            string stID = uiInfoID.ToString("X").PadLeft(8, '0');
            return ( stCmpName + "_" + stID );
        }

        /// <summary>
        /// Tries to resolve an InfoText of an IoModule
        /// </summary>
        /// <param name="stComponentName">ComponentName</param>
        /// <param name="uiInfoID">Log-Entry ID</param>
        /// <param name="stValue">Text to return</param>
        /// <returns>true, if InfoText is resolved</returns>
        private bool GetInfoValue(IIoModuleIterator iterator, Guid guidLastObject, string stComponentName, UInt32 uiInfoID, ref string stValue)
        {
            // Language-neutral variant: passes a null language, so only the neutral lookup is
            // tried.
            return GetInfoValue( iterator, guidLastObject, stComponentName, null, uiInfoID, ref stValue );
        }

        /// <summary>
        /// Tries to resolve an InfoText of an IoModule
        /// </summary>
        /// <param name="stComponentName">ComponentName</param>
        /// <param name="uiInfoID">Log-Entry ID</param>
        /// <param name="stValue">Text to return</param>
        /// <returns>true, if InfoText is resolved</returns>
        private bool GetInfoValue( IIoModuleIterator iterator, Guid guidLastObject, string stComponentName, string stLanguage, UInt32 uiInfoID, ref string stValue)
        {
            // Searches depth-first from the iterator's current module. It first tries that
            // module's own string table, then recurses into each child in turn, and returns true
            // on the first hit.
            bool bResolved = false;
            IIoModuleReference objref = iterator.Current;
            Guid guidThisObject = objref.ObjectGuid;
            IStringTable2 stable = null;
            // Non-connector modules are read from the primary project, whatever project the device
            // itself belongs to.
            int iHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

            // A child sharing its parent's object GUID skips the table lookup, so the same
            // device's table is not queried again when descending.
            if (objref.ObjectGuid != guidLastObject)
            {
                // For a connector, the string table comes from the device object behind the
                // connector, obtained through a temporary editor helper.
                if (objref.IsConnector)
                {
                    using (IIoModuleEditorHelper helper = objref.CreateEditorHelper())
                    {
                        IConnector connector = helper.GetConnector(false);
                        IDeviceObject6 device = connector.GetDeviceObject() as IDeviceObject6;
                        if (device != null)
                            stable = device.StringTable;
                    }
                }
                else
                {
                    IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(iHandle, guidThisObject);
                    IDeviceObject6 device = metaObj.Object as IDeviceObject6;
                    if (device != null)
                        stable = device.StringTable;
                }
            }


			if ( stable != null )
			{
				try
				{
					// Entries live under the namespace "RTSLog_" plus the component name and the
					// key "ID_" plus eight hex digits. A language-neutral lookup is tried first.
					bResolved = stable.ResolveString( "RTSLog_" + stComponentName, "ID_" + uiInfoID.ToString( "X" ).PadLeft( 8, '0' ), string.Empty, ref stValue );
					// Only tables that also implement IStringTable4 can retry with the requested
					// language.
					if ( !bResolved && stable is IStringTable4 && !string.IsNullOrEmpty( stLanguage ) )
					{
						IStringTable4 stable4 = stable as IStringTable4;
						bResolved = stable4.ResolveString( "RTSLog_" + stComponentName, stLanguage, "ID_" + uiInfoID.ToString( "X" ).PadLeft( 8, '0' ), string.Empty, ref stValue );
					}
				}
				catch { bResolved = false; }
			}

            if (!bResolved && iterator.MoveToFirstChild()) // logentries could have been found on a child module or subdevice
            {
                bResolved = GetInfoValue(iterator, guidThisObject, stComponentName, stLanguage, uiInfoID, ref stValue);

                if( bResolved )
				{ return true; }
                
                if(!bResolved)
                {
                    while(iterator.MoveToNextSibling())
                    {
                        bResolved = GetInfoValue(iterator, guidThisObject, stComponentName, stLanguage, uiInfoID, ref stValue);

                        if(bResolved)
						{ return true; }
                    }
                }
                // Reached only when no child resolved the text; it restores the iterator to this
                // module so the caller's sibling walk continues from the right place.
                iterator.MoveToParent();
            }

            return bResolved;
        }

        /// <summary>
        /// Handles replacement of text placeholders
        /// </summary>
        /// <param name="stValue">Text from string table (Includes mapping information)</param>
        /// <param name="stDefaultText">Default text with placeholder</param>
        /// <param name="bUseDefaultText">Indicates, if text shall be ignored</param>
        private void ReplaceVariables(ref string stValue, string stDefaultText, bool bUseDefaultText)
        {
            bool bShowErrorMessage = false;

            try
            {
                // Resolved text is filled in from the default markup: each child element is a
                // placeholder whose name matches "{name}" in the text, case-insensitively.
                if (!bUseDefaultText && stValue != string.Empty)
                {
                    XmlDocument doc = new XmlDocument();
                    // The default text is wrapped in a root element so that several sibling
                    // placeholder elements, or plain text, parse as one document.
                    doc.LoadXml( "<root>" + stDefaultText + "</root>" );

                    XmlElement root = doc.FirstChild as XmlElement;
                    string stNotMappedText = string.Empty;

                    foreach (XmlNode replacement in root.ChildNodes)
                    {
                        if (replacement is XmlElement)
                        {
                            System.Text.RegularExpressions.Regex placehoderRegExp = new System.Text.RegularExpressions.Regex("{" + replacement.Name + "}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (placehoderRegExp.IsMatch(stValue))
                            {
                                if (string.IsNullOrEmpty(replacement.InnerText))
                                {
                                    // Only the first occurrence is replaced; an empty element
                                    // value becomes a pair of double quotes. For example, "Limit
                                    // {a} exceeded" with default "<a>7</a>" gives "Limit 7
                                    // exceeded".
                                    stValue = placehoderRegExp.Replace(stValue, "\"\"", 1);
                                }
                                else
                                {
                                    stValue = placehoderRegExp.Replace(stValue, replacement.InnerText, 1);
                                }
                            }
                            else
                            {
                                // Elements with no matching placeholder are kept as raw XML and
                                // appended after the text, so their values are not lost.
                                stNotMappedText += replacement.OuterXml;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(stNotMappedText))
                    {
                        stValue = stValue + " " + stNotMappedText;
                    }
                }
                else
                {
                    if (bShowErrorMessage)
                    {
                        stValue = stDefaultText;
                    }
                    else
                    {
                        // Without resolved text, the default markup is reduced to its text content
                        // with whitespace kept; for example, "Error <a>7</a>" gives "Error 7".
                        XmlDocument doc = new XmlDocument();
                        doc.PreserveWhitespace = true;
                        doc.LoadXml("<root>" + stDefaultText + "</root>");

                        XmlElement root = doc.FirstChild as XmlElement;
                        stValue = root.InnerText;
                    }
                }
            }
            catch
            {
                // Default text that is not well-formed XML, or any other failure, is returned
                // unchanged.
                stValue = stDefaultText;
            }
        }
    }

    [AssociatedOnlineHelpTopic( @"core.deviceeditor.editor.chm::/communication_settings.htm" )]
    [TypeGuid( "{110AA1D5-DB85-45c6-845C-7D275A03876F}" )]
    public class SelectDeviceService : ISelectDeviceService2
    {
        #region ISelectDeviceService Members

        public SelectDeviceService()
        {
        }

        /// <summary>
        /// Shows the online device selection dialog modally; on OK, the selected gateway, address
        /// and identification are returned, otherwise all three outputs are null.
        /// </summary>
        public void Invoke( IWin32Window window, out string stGateway, out IDeviceAddress address, out IDeviceIdentification deviceIdent )
        {
            using ( SelectOnlineDeviceDialog dlg = new SelectOnlineDeviceDialog() )
            if ( dlg.ShowDialog( window ) == DialogResult.OK )
            {
                stGateway = dlg.GetSelectedGateway;
                address = dlg.GetSelectedDeviceAddress;
                deviceIdent = dlg.GetSelectedDeviceIdent;
            }
            else
            {
                stGateway = null;
                address = null;
                deviceIdent = null;
            }
        }

        /// <summary>
        /// Same dialog flow, but it returns the selected target description instead of a device
        /// address.
        /// </summary>
        public void Invoke( IWin32Window window, out string stGateway, out ITargetDescription2 targetDesc, out IDeviceIdentification deviceIdent )
        {
            using ( SelectOnlineDeviceDialog dlg = new SelectOnlineDeviceDialog() )
            if ( dlg.ShowDialog( window ) == DialogResult.OK )
            {
                stGateway = dlg.GetSelectedGateway;
                targetDesc = dlg.GetSelectedTargetDesc;
                deviceIdent = dlg.GetSelectedDeviceIdent;
            }
            else
            {
                stGateway = null;
                targetDesc = null;
                deviceIdent = null;
            }
        }

        #endregion

    }

    /// <summary>
    /// Holds the target description passed in at construction; it cannot be changed afterwards.
    /// </summary>
    internal class DeviceNodeEventArgs
    {
        private ITargetDescription _description;

        internal DeviceNodeEventArgs( ITargetDescription description )
        {
            _description = description;
        }

        internal ITargetDescription DeviceDescription
        {
            get { return _description; }
        }
    }
}
