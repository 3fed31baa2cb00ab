/*
 * Keeps and applies device catalogue state for a repository view. A bounded cache keeps one entry
 * of view state per child-connector filter, expanded categories and last selected node, and evicts
 * the entry with the lowest access count when full. Two catalogue filters decide which device
 * descriptions are shown: one matches child connector interfaces or plug-in filters named by
 * braced GUID strings, the other picks top-level devices that carry a standard communication link
 * or a PLC logic child object. A details dialog, which must be given a device through Initialize
 * before it loads, lists a device's identification and info fields with its icon and image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Holds at most MAX_CACHE_SIZE entries; callers get or create an entry through GetCurrentEntry
	/// and stamp recency themselves through AccessCounter using GetNextAccessCount.
	/// </summary>
	internal class RepositoryControlStateCache
	{
		private const int MAX_CACHE_SIZE = 20;
		private LDictionary<Key, CacheEntry> _htCache = new LDictionary<Key,CacheEntry>();
		private uint _uiAccessCounter = 0;
		
		public CacheEntry GetCurrentEntry(IDeviceCatalogueFilter filter, IDeviceIdentification context)
		{
			// Any filter that is not a ChildConnectorFilter becomes null here, so all such filters
			// share one cache entry.
			Key key = new Key(filter as ChildConnectorFilter, context);
			CacheEntry csEntry = null;
			_htCache.TryGetValue(key, out csEntry);
			if( csEntry == null ){
				csEntry = AddEntry(key);
			}
			return csEntry;
		}
		
		/// <summary>
		/// Post-increment: the first call returns 0, the next 1, and so on.
		/// </summary>
		public uint GetNextAccessCount()
		{
			return _uiAccessCounter++;
		}
	
		/// <summary>
		/// Before inserting a new entry into a full cache, evicts the entry with the smallest
		/// AccessCounter, so the count never exceeds MAX_CACHE_SIZE.
		/// </summary>
		private CacheEntry AddEntry(Key key)
		{	
			Debug.Assert( _htCache.Count <= MAX_CACHE_SIZE );
			if( _htCache.Count == MAX_CACHE_SIZE ){
				//uereberbleibsel entfernen
				Key  oldestKey = null;
				uint uiAccessCounter = UInt32.MaxValue;
				// Strict less-than keeps the first entry found among equal counters; for example
				// with counters 5, 3 and 9 the entry stamped 3 is removed.
				foreach( KeyValuePair<Key, CacheEntry> current in _htCache ){
					CacheEntry csEntry = current.Value;
					if( csEntry.AccessCounter < uiAccessCounter ){
						uiAccessCounter = csEntry.AccessCounter;
						oldestKey = current.Key;
					}
				}
				Debug.Assert( oldestKey != null );
				_htCache.Remove( oldestKey );
			}		

			// A new entry starts with AccessCounter 0, so it is the next eviction candidate until
			// a caller stamps it.
			CacheEntry csEntryNew = new CacheEntry();
			_htCache[key] = csEntryNew;
			return csEntryNew;
		}
		
		public class CacheEntry
		{
			/// <summary>
			/// Starts as an empty array rather than null, so readers can enumerate it without a
			/// null check.
			/// </summary>
			private IDeviceCategory[] _expandedCategories = new IDeviceCategory[0];
			private PathToDeviceDescription _lastSelectedNode = null;
			private uint _uiAccessCounter;

			public IDeviceCategory[] ExpandedCategories
			{
				get 
				{
					return _expandedCategories;
				}
				set
				{
					_expandedCategories = value;
				}
			}
			public PathToDeviceDescription LastSelectedNode
			{
				get
				{
					return _lastSelectedNode;
				}
				set
				{
					_lastSelectedNode = value;
				}
			}
			/// <summary>
			/// Recency stamp read by AddEntry's eviction; the cache does not set it itself.
			/// </summary>
			public uint AccessCounter
			{
				get
				{
					return _uiAccessCounter;
				}
				set
				{
					_uiAccessCounter = value;
				}
			}
		}
		
		/// <summary>
		/// Hash and equality use only the filter; the context given to the constructor takes no
		/// part in either.
		/// </summary>
		private class Key
		{
			ChildConnectorFilter _filterChildConnector = null;
			IDeviceIdentification _context = null;
			
			public Key(ChildConnectorFilter filterChildConnector, IDeviceIdentification context)
			{
				_filterChildConnector = filterChildConnector;
				_context = context;
			}
			public override int GetHashCode()
			{
				int result = 0;
				if( _filterChildConnector != null ){
					// A null filter hashes to 0 and equals only another null-filter key.
					result ^= _filterChildConnector.GetHashCode();
				}
				return result;
			}
			public override bool Equals(object obj)
			{
				Key rhs = (Key)obj;
				if( _filterChildConnector == null ){
					if( rhs._filterChildConnector != null ){
						return false;
					}
				}else if( !_filterChildConnector.Equals(rhs._filterChildConnector) ){
					return false;
				}
				return true;
			}
		}
	}
	
	/// <summary>
	/// Pairs a device description with the category it was reached under; the constructor is
	/// internal, so only this assembly creates instances.
	/// </summary>
	public class PathToDeviceDescription
	{
		private IDeviceDescription _deviceDescription;
		private IDeviceCategory _category;
		
		internal PathToDeviceDescription( IDeviceDescription deviceDescription, IDeviceCategory category)
		{
			_deviceDescription = deviceDescription;
			_category = category;
		}
		
		public IDeviceDescription DeviceDescription
		{
			get
			{
				return _deviceDescription;
			}
		}
		public IDeviceCategory Category
		{
			get
			{
				return _category;
			}
		}
	}
	
	internal class ChildConnectorFilter : IDeviceCatalogueFilter
	{
		private string[] _filter;

		public ChildConnectorFilter( string[] filter)
		{
			_filter = filter;
		}
		/// <summary>
		/// XOR of the element hashes from a fixed seed, so the same strings in any order hash
		/// alike; a null array hashes to the seed.
		/// </summary>
		public override int GetHashCode()
		{
			int result = (int)0x12345678;
			if( _filter != null ){
				foreach( string current in _filter ){
					result ^= current.GetHashCode();
				}
			}
			return result;
		}
		public override bool Equals(object obj)
		{
			ChildConnectorFilter rhs = (ChildConnectorFilter)obj;
			return ArrayHelper.Equals(_filter, rhs._filter);
		}
		
		/// <summary>
		/// A null filter list admits any device allowed at top level; otherwise only child
		/// connectors are considered and the first decisive test wins.
		/// </summary>
		public bool Match(IDeviceDescription device)
		{
			if( device == null ){
				throw new ArgumentNullException("device");
			}
			if( _filter == null ){
				return device.AllowTopLevel;
			}
			foreach( IConnector current in device.Connectors ){
				if (current.ConnectorRole == ConnectorRole.ChildConnector )
				{
					// Braced entries are GUIDs of plug-in filters; the first one that resolves
					// decides the whole match, even when it returns false, unless an
					// IDeviceCatalogueFilter2 reports an error, in which case the next entry is
					// tried.
					foreach( string filter in _filter ){
						if( filter.StartsWith("{") && filter.EndsWith("}") ){
							try{
								Guid typeGuid = new Guid(filter); 
								TypeInformation ti = ComponentManager.Singleton.PlugInCache.GetTypeInformation(typeGuid);
								if( ti != null ){
                                    IDeviceCatalogueFilter csFilter = (IDeviceCatalogueFilter)ComponentManager.Singleton.CreateInstance(typeGuid);
									Debug.Assert( csFilter != null );
                                    if (csFilter is IDeviceCatalogueFilter2)
                                    {
                                        bool bError = false;
										bool bResult = (csFilter as IDeviceCatalogueFilter2).Match(device, out bError);
										if (!bError)
										{
											return bResult;
										}
                                    }
                                    else
                                    {
										return csFilter.Match( device );
                                    }
									
								}
							}catch{
							}
						}
						
					}
					// Plain entries match the connector's main interface by exact string; for
					// example filter "IfA" matches a child connector whose Interface is "IfA".
					foreach( string filter in _filter ){
						if (current.Interface.Equals(filter))
							return true;
							
						Connector connector = current as Connector;
						if (connector != null)
						{
							foreach (string additionalInterface in connector.AdditionalInterfaces)
							{
								if (filter.StartsWith("{") && filter.EndsWith("}"))
								{
									try
									{
										Guid typeGuid = new Guid(filter);
										TypeInformation ti = ComponentManager.Singleton.PlugInCache.GetTypeInformation(typeGuid);
										if (ti != null)
										{
											IDeviceCatalogueFilter csFilter = (IDeviceCatalogueFilter)ComponentManager.Singleton.CreateInstance(typeGuid);
											Debug.Assert(csFilter != null);
                                            if (csFilter is IDeviceCatalogueFilter2)
                                            {
                                                bool bError = false;
												bool bResult = (csFilter as IDeviceCatalogueFilter2).Match(device, out bError);
												if (!bError)
												{
													return bResult;
												}
                                            }
                                            else
                                            {
                                                return csFilter.Match(device);
                                            }
										}
									}
									catch
									{
									}
								}
							}

							// Connector instances also match when any additional interface equals
							// the filter string exactly.
							foreach (string additionalInterface in connector.AdditionalInterfaces)
							{
								if (additionalInterface.Equals(filter))
									return true;
							}
						}
					}
				}						
			}
			return false;
		}
	}
	
	/// <summary>
	/// Wraps a vendor name for display; equal only to a VendorObject of the exact same type with
	/// the same vendor string.
	/// </summary>
	internal class VendorObject
	{
		string _stVendor;
		
		public VendorObject( string stVendor)
		{
			_stVendor = stVendor;
		}
		
		public string Vendor
		{
			get
			{
				return _stVendor;
			}
		}
		
		public override string ToString()
		{
			return _stVendor;
		}
		
		public override bool Equals(object obj)
		{
			if( obj == null || obj.GetType() != GetType() ){
				return false;
			}
			VendorObject rhs = (VendorObject) obj;
			return rhs._stVendor == _stVendor;
		}
		
		public override int GetHashCode()
		{
			return _stVendor.GetHashCode();
		}
	}
	
	[TypeGuid("{03C2B5AE-3177-4457-8F3F-24B86BB94F8B}")]
	public class PLCFilter : IDeviceCatalogueFilter
	{
		static readonly Guid GUID_PLCLOGICOBJECTFACTORY = new Guid("{8ceeba4e-ac7a-4fbd-9415-bfb2d98668ab}");
		
		/// <summary>
		/// Resolved once in the constructor; when null, the XML lookup for devices that are not
		/// DeviceDescription is skipped and such devices can only match by attribute.
		/// </summary>
		private IDeviceRepository _repos;
		public PLCFilter()
		{
			_repos = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
		}
		
		/// <summary>
		/// Tests run in order and the first true wins: hidden or not top-level devices are
		/// excluded, then the type check, then the StdCommunicationLink attribute, then functional
		/// child objects.
		/// </summary>
		public bool Match(IDeviceDescription device)
		{
			if (device.HideInCatalogue || !device.AllowTopLevel)
			{
				return false;
			}

			if( device.DeviceIdentification.Type == 4096 ){
				//Dirty Hack: BridgeController
				return true;
			}
			if (device is DeviceDescription)
			{
				DeviceDescription desc = device as DeviceDescription;
				
				//Improvement: the 'Standard low level communication link *Attributes*' 
				//should be configured per device as an attribute and not as funcitonal child object
				String stdCp = desc.GetAttribute("StdCommunicationLink");

				// Any value except "false" or "0", compared case-insensitively, counts as set;
				// "TRUE" or "1" match, while "False" falls through to the child object checks.
				if (stdCp != null)
					if (stdCp.ToLowerInvariant() != "false" && stdCp.ToLowerInvariant() != "0")
						return true;

				if (desc.FuncChildObjects.ContainsKey(GUID_PLCLOGICOBJECTFACTORY))
				{
					return true;
				}

				// Each functional child GUID registered in the plug-in cache is instantiated as a
				// factory; the device matches when that factory's ObjectType implements
				// IPlcLogicObject, and failures skip the GUID.
				foreach (Guid g in desc.FuncChildObjects.Keys)
				{
					try
					{
						TypeInformation ti = ComponentManager.Singleton.PlugInCache.GetTypeInformation(g);
						if (ti != null)
						{
                            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(g);
							Debug.Assert(factory != null);
							if (typeof(PlcLogicObject.IPlcLogicObject).IsAssignableFrom(factory.ObjectType))
							{
								return true;
							}
						}
					}
					catch
					{
					}
				}
			}
			else
			{
				if (device.Attributes != null)
				{
					if (device.Attributes["StdCommunicationLink"] != null)
						if (device.Attributes["StdCommunicationLink"].ToLowerInvariant() != "false" &&
							device.Attributes["StdCommunicationLink"].ToLowerInvariant() != "0")
							return true;
				}

				if( _repos != null ){
					// Collects the text of each Functional/ChildObject/ObjectGuid element under
					// the device's XML node; text that is not a GUID is dropped.
					XmlNode node = _repos.GetXmlDeviceNode(device.DeviceIdentification);
					LList<Guid> childObjs = new LList<Guid>();
					
					if (node != null)
					{
						foreach (XmlNode childNode in node.ChildNodes)
						{
							if (childNode is XmlElement && childNode.Name == "Functional")
							{
								foreach (XmlNode cn in (XmlElement)childNode)
								{
									if (cn is XmlElement && cn.Name == "ChildObject")
									{
										foreach (XmlNode inner in (XmlElement)cn)
										{
											if (inner is XmlElement && inner.Name == "ObjectGuid")
											{
												try
												{
													childObjs.Add(new Guid(((XmlElement)inner).InnerText));
												}
												catch
												{
													//fail silently
												}
											}
										}
									}
								}
							}
						}
					}

					if (childObjs.Contains(GUID_PLCLOGICOBJECTFACTORY))
					{
						return true;
					}

					// Unlike the DeviceDescription path there is no plug-in cache lookup first; a
					// failure to create or cast the factory is swallowed and the next GUID is
					// tried.
					foreach (Guid g in childObjs)
					{
						try
						{
                            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(g);
							Debug.Assert(factory != null);
							if (typeof(PlcLogicObject.IPlcLogicObject).IsAssignableFrom(factory.ObjectType))
							{
								return true;
							}
						}
						catch
						{
						}
					}
				}
			}
			return false;
		}
	}
	
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Device_Repository.htm")] 
	[AssociatedOnlineHelpTopicAttribute("core.DeviceRepository.Devices.chm::/Device_Repository....htm")] 
	public class DeviceRepositoryDetailsDialog : System.Windows.Forms.Form
	{
		private GroupBox _generalGroupBox;
		private PictureBox _iconPictureBox;
		private GroupBox _imageGroupBox;
		private PictureBox _imagePictureBox;
		private Button _closeButton;
		private Label _noImageFoundLabel;
		private RichTextBox _richTextBox;
		private IDeviceDescription _device;
		private bool _bVendorSpecific;
		private System.ComponentModel.Container components = null;

		public DeviceRepositoryDetailsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Must be called before the form loads; OnLoad throws InvalidOperationException while no
		/// device is set.
		/// </summary>
		public void Initialize(IDeviceDescription device, bool bVendorSpecific)
		{
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}
			_device = device;
			_bVendorSpecific = bVendorSpecific;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Form Events
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			if (_device == null)
			{
				throw new InvalidOperationException("This dialog has not been initialized yet.");
			}
			
			IDeviceInfo info = null;
			// For DeviceDescriptionBase the text fields come from its device object's info, while
			// the icon and image below are always read from the description's own DeviceInfo.
			if(_device is DeviceDescriptionBase)
			{
				IDeviceObject device = (_device as DeviceDescriptionBase).DeviceObject;
				info = device.DeviceInfo;
			}
			else
			{
				info = _device.DeviceInfo;
			}
			
			// Null info fields are shown as empty values so each caption still gets its line.
			AddRichText(_richTextBox, Strings.InformationName, info.Name != null ? info.Name : "");
			AddRichText(_richTextBox, Strings.InformationVendor, info.Vendor != null ? info.Vendor : "");
			AddRichText(_richTextBox, Strings.InformationGroups, GetGroupsString(_device, _bVendorSpecific));
			AddRichText(_richTextBox, Strings.InformationType, _device.DeviceIdentification.Type.ToString());
			AddRichText(_richTextBox, Strings.InformationID, _device.DeviceIdentification.Id);
			AddRichText(_richTextBox, Strings.InformationVersion, _device.DeviceIdentification.Version != null ? _device.DeviceIdentification.Version : "");
			AddRichText(_richTextBox, Strings.InformationModelNumber, info.OrderNumber != null ? info.OrderNumber : "");
			AddRichText(_richTextBox, Strings.InformationDescription, info.Description != null ? info.Description : "");
			
			Icon deviceIcon = _device.DeviceInfo.Icon;
			Image deviceImage = _device.DeviceInfo.Image;
			
			if (deviceIcon != null)
			{
				_iconPictureBox.Image = deviceIcon.ToBitmap();
			}
			else
			{
				// With no device icon, a large default icon from the repository resources is used.
				_iconPictureBox.Image = Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractDeviceGroupNode), "PELTELOR.ElreVia.DeviceRepository.Images.DeviceIconLarge.ico").Handle);
			}			
			
			if (deviceImage != null)
			{
				_imagePictureBox.Image = deviceImage;
				// Only an image smaller than the box in both dimensions is centered at its own
				// size; for example 100x80 in a 200x150 box is centered, while 300x80 is zoomed to
				// fit.
				if ((deviceImage.Height < _imagePictureBox.Size.Height) && (deviceImage.Width < _imagePictureBox.Size.Width))
					_imagePictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
				else
					_imagePictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			}
			else
			{
				_imagePictureBox.Image = SystemInstances.Engine.ResourceManager.GetBitmap(this.GetType(), "PELTELOR.ElreVia.DeviceRepository.Images.DefaultDeviceBitmap.bmp");
			}			

			_imagePictureBox.Visible = true;
			_noImageFoundLabel.Visible = false;
		}
		#endregion
		
		/// <summary>
		/// Appends at the current selection, so repeated calls build lines in call order: a bold
		/// caption plus a space, then the value in the form's font plus a newline.
		/// </summary>
		private void AddRichText(RichTextBox textBox, string stCaption, string stValue)
		{
			// The caption font is not disposed here: Mono's RichTextBox keeps the font it is
			// given and measures its text with it later.
			Font captionFont = new Font(Font, FontStyle.Bold);
			{
				textBox.SelectionFont = captionFont;
				textBox.SelectedText = stCaption + " ";
				
				textBox.SelectionFont = Font;
				textBox.SelectedText = stValue + "\n";
			}
		}
		
		/// <summary>
		/// Joins family names when vendor-specific, otherwise category names, looked up in the
		/// system repository; entries that are not found or throw add no name.
		/// </summary>
		private static string GetGroupsString(IDeviceDescription device, bool bVendorSpecific)
		{
			Debug.Assert(device != null);

			LStringBuilder builder = new LStringBuilder();

			bool firstRun = true;
			
			IDeviceRepository repos = (IDeviceRepository)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof (IDeviceRepository).FullName);
			Debug.Assert(repos != null);

			if (bVendorSpecific)
			{
				string[] familiies = device.DeviceInfo.Families;
				if (familiies != null)
				{
					foreach (string current in familiies)
					{
						// The separator is written before each entry after the first found name,
						// even if that entry then fails, so a failed last entry leaves a trailing
						// separator.
						if (!firstRun)
						{
						    builder.Append(", ");
						}
						try
						{
							IDeviceFamily family = repos.GetDeviceFamily(current);
							if (family != null)
							{
								builder.Append(family.Name);
								firstRun = false;
							}
						}
						catch{}
					}
				}
			}
			else
			{
				int[] categories = device.DeviceInfo.Categories;
				if (categories != null)
				{
					foreach (int current in categories)
					{
						if (!firstRun)
						{
							builder.Append(", ");
						}
						try
						{
							IDeviceCategory deviceCategory = repos.GetDeviceCategory(current);
							if (deviceCategory != null)
							{
								builder.Append(deviceCategory.Name);
								firstRun = false;
							}
						}
						catch{}
					}
				}
			}
            // Trimming spaces and commas at both ends removes such a trailing separator; for
            // example families A found and B not found give "A, ", returned as "A".
            return builder.ToString().Trim(' ', ',');
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceRepositoryDetailsDialog));
			this._generalGroupBox = new System.Windows.Forms.GroupBox();
			this._richTextBox = new System.Windows.Forms.RichTextBox();
			this._iconPictureBox = new System.Windows.Forms.PictureBox();
			this._imageGroupBox = new System.Windows.Forms.GroupBox();
			this._imagePictureBox = new System.Windows.Forms.PictureBox();
			this._noImageFoundLabel = new System.Windows.Forms.Label();
			this._closeButton = new System.Windows.Forms.Button();
			this._generalGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._iconPictureBox)).BeginInit();
			this._imageGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._imagePictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _generalGroupBox
			// 
			this._generalGroupBox.Controls.Add(this._richTextBox);
			this._generalGroupBox.Controls.Add(this._iconPictureBox);
			resources.ApplyResources(this._generalGroupBox, "_generalGroupBox");
			this._generalGroupBox.Name = "_generalGroupBox";
			this._generalGroupBox.TabStop = false;
			// 
			// _richTextBox
			// 
			resources.ApplyResources(this._richTextBox, "_richTextBox");
			this._richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._richTextBox.Name = "_richTextBox";
			this._richTextBox.ReadOnly = true;
			// 
			// _iconPictureBox
			// 
			resources.ApplyResources(this._iconPictureBox, "_iconPictureBox");
			this._iconPictureBox.Name = "_iconPictureBox";
			this._iconPictureBox.TabStop = false;
			// 
			// _imageGroupBox
			// 
			this._imageGroupBox.Controls.Add(this._imagePictureBox);
			this._imageGroupBox.Controls.Add(this._noImageFoundLabel);
			resources.ApplyResources(this._imageGroupBox, "_imageGroupBox");
			this._imageGroupBox.Name = "_imageGroupBox";
			this._imageGroupBox.TabStop = false;
			// 
			// _imagePictureBox
			// 
			resources.ApplyResources(this._imagePictureBox, "_imagePictureBox");
			this._imagePictureBox.Name = "_imagePictureBox";
			this._imagePictureBox.TabStop = false;
			// 
			// _noImageFoundLabel
			// 
			resources.ApplyResources(this._noImageFoundLabel, "_noImageFoundLabel");
			this._noImageFoundLabel.Name = "_noImageFoundLabel";
			// 
			// _closeButton
			// 
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.Name = "_closeButton";
			// 
			// DeviceRepositoryDetailsDialog
			// 
			this.AcceptButton = this._closeButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._imageGroupBox);
			this.Controls.Add(this._generalGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeviceRepositoryDetailsDialog";
			this.ShowInTaskbar = false;
			this._generalGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._iconPictureBox)).EndInit();
			this._imageGroupBox.ResumeLayout(false);
			this._imageGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._imagePictureBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
