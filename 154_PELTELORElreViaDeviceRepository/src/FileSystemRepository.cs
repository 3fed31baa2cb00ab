using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Globalization;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceRepository;

using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.DeviceRepository
{
	#region FileSystemRepository

	internal class FileSystemRepository
	{
		#region Import, Delete


		/// <summary>
		/// The key to use for encrypting the device xml files.
		/// </summary>
		internal static readonly byte[] DEVICEKEY = {
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};


        internal static readonly string SIGNATURE = "ElreVia_DeviceDescriptionSignature";

		/// <summary>
		/// Replaces the paths in all file elements in the given xml node with the file names.
		/// Copies the device files to the installation directory recursively.
		/// </summary>
		/// <param name="node">The xml node to scan.</param>
		/// <param name="stInstallationPath">The directory the xml file is copied to.</param>
		/// <param name="stSourcePath">The directory the device is imported from.</param>
		private static void UpdateFileRefs(XmlNode node, string stInstallationPath, string stSourcePath, bool bReImport)
		{
			// Re-import can occur device with local fileres.
			if(node.NodeType == XmlNodeType.Element)
			{
				XmlElement elem = (XmlElement)node;
				
				string fileref = elem.GetAttribute("fileref");

				if(elem.Name == "File" || elem.Name == "Icon" ||		// old, but may be occur
					elem.Name == "Image")
				{
					// change Icon, Image, File to filename only
					if(elem.Attributes["name"] != null)
					{// pict path point to entire path -> change to file name
						if(File.Exists(elem.InnerText))
							elem.InnerText = Path.GetFileName(elem.InnerText);				
					}					
				}
				// check fileref attrib value = local
				if(fileref != null && fileref == "local")
				{
					// if fileref = local -> update local files!
					UpdateLocalFileRef(node, stInstallationPath, stSourcePath, bReImport);
				}
				else
				{
					// recursive search in document
					for(int nIndex = 0; nIndex < elem.ChildNodes.Count; ++nIndex)
					{
						XmlNode subNode = elem.ChildNodes[nIndex];
						if(subNode.NodeType == XmlNodeType.EntityReference)
						{// resolve entity reference (for customized .xsl)
							try
							{
								XmlNode substNode = subNode.ChildNodes[0].CloneNode(true);
								elem.ReplaceChild(substNode, subNode);
								subNode = substNode;
							}
							catch
							{
							}

						}
						UpdateFileRefs(subNode, stInstallationPath, stSourcePath, bReImport);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the paths in a local file element in the given xml node with the files name.
		/// Copies the device files to the installation directory.
		/// </summary>
		/// <param name="node">The xml node to scan.</param>
		/// <param name="stInstallationPath">The directory the xml file is copied to.</param>
		/// <param name="stSourcePath">The directory the device is imported from.</param>
		private static void UpdateLocalFileRef(XmlNode node, string stInstallationPath, string stSourcePath, bool bReImport)
		{
			XmlNode localNode = null;
			try
			{				
				localNode = node["LocalFile"];
				string stFilePath = localNode.InnerText;						
				// filename is a relative path, tansform to relative to source file path						
				if(Path.IsPathRooted(stFilePath) == false)
				{
					// a converter records the file it read with the folder it was named by (Data/Gsd/x.gsd), which
					// is the source folder already: there only its name is joined to it
					string stJoined = Path.Combine(stSourcePath, stFilePath);
					stFilePath = File.Exists(stJoined) ? stJoined : Path.Combine(stSourcePath, Path.GetFileName(stFilePath));
				}				
				string ext = Path.GetExtension(stFilePath);
				string name = Path.GetFileNameWithoutExtension(stFilePath);
				// get new file name
				string stDestFilePath = Path.Combine(stInstallationPath, Path.GetFileName(stFilePath));
				int nCount = 1;
				while(File.Exists(stDestFilePath))
				{
					string stFileName = string.Format(CultureInfo.InvariantCulture,
						"{0}_{1}{2}", name, nCount++, ext);
					stDestFilePath = Path.Combine(stInstallationPath, stFileName);
				}
				// copy files
				if(File.Exists(stFilePath))
				{
					File.Copy(stFilePath, stDestFilePath, false);
				}
				else if (!bReImport)
				{
					DeviceInstallModel.Instance.AddNode(
						DeviceInstallModel.Instance.LastRootNode, 
						string.Format(CultureInfo.InvariantCulture, Strings.MissingFile, stFilePath),
						string.Empty, 
						DeviceDescriptionMessageSeverity.Warning);
				}

				// update xml 
				localNode.InnerText = Path.GetFileName(stDestFilePath);
			}
			catch (PathTooLongException e)
			{
				// the path of the device repository is combined with the path of the source file so it could be too long if the path of the source location is already too long
				throw new Exception(stInstallationPath + Environment.NewLine + e.Message);
			}
			catch (Exception e)
			{
				if (localNode != null)
				{
					DeviceInstallModel.Instance.AddNode(
						DeviceInstallModel.Instance.LastRootNode, 
						e.Message,
						string.Empty, 
						DeviceDescriptionMessageSeverity.Warning);
				}
				if (localNode == null)
				{
					localNode = node.OwnerDocument.CreateElement("LocalFile");
					localNode = node.AppendChild(localNode);
				}
				localNode.InnerText = String.Empty;
			}
		}


		/// <summary>
		/// Import the device to repository.
		/// </summary>
		/// <param name="stream">An open stream containing the device to import.</param>
		/// <param name="location">The target location.</param>
		/// <param name="device">The device object.</param>
		/// <param name="stSourcePath">The file path of the device or null.</param>
		/// <param name="ReImport">True if device import replaces existing device.</param>
        /// <returns></returns>
		internal static DeviceDescription ImportDevice(System.IO.Stream stream, IRepositorySource location, 
			DeviceDescription device, string stSourcePath, bool ReImport, Guid converterFactoryGuid)
		{	
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(stream);

			// Look for applicable customizations content
			// and apply to the device description first
			foreach (Guid id in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IDevdescBuilderCustomizationFactory).FullName, null))
			{
				try
				{
					IDevdescBuilderCustomizationFactory customizationFactory = (IDevdescBuilderCustomizationFactory)ComponentManager.Singleton.CreateInstance(id);

					Debug.Assert(customizationFactory != null);

					if (customizationFactory.GetMatch(converterFactoryGuid, device.DeviceIdentification))
					{
						ChunkedMemoryStream xmlStream = new ChunkedMemoryStream();
						if (customizationFactory.CustomizeDevdesc(xmlDoc, xmlStream))
						{
							xmlStream.Position = 0;
							XmlDocument customizedDoc = new XmlDocument();
							customizedDoc.Load(xmlStream);
							xmlDoc = customizedDoc;
							XmlElement xmlID = (xmlDoc as XmlDocument).DocumentElement["Device"]["DeviceIdentification"];
							// changes are also reflected in existing device object presented to caller.
							if (xmlID != null)
								device._identification = new DeviceIdentification(xmlID);
						}
					}


				}
				catch (Exception)
				{ // failure to load causes no customization
				}
			} 


			string stTargetFile = GetPath(location, device.DeviceIdentification);
            string stInstallationPath = Path.GetDirectoryName(stTargetFile);


			// Remove an existing device before importing
			try
			{
				RemoveDevice(location, device.DeviceIdentification);
			}
			catch
			{//in case there is no device installed
			}
			FileSystemHelper.CreateDirectoryIfNotExisting(stInstallationPath);


			#region Load Encrypt/Decrypt Key
			
			XmlElement xmlEncryptedData = xmlDoc.GetElementsByTagName("EncryptedData")[0] as XmlElement;

			// Check whether to decrypt
			RijndaelManaged decryptionKey = null;
			if(xmlEncryptedData != null)
			{
				decryptionKey = new RijndaelManaged();
				decryptionKey.Key = DEVICEKEY;
				Decrypt(xmlDoc, decryptionKey);
			} 
			#endregion


			#region Verify Signature
			// Now check the digital signature

			// Verify the signature of the XML file against the key in the 
			// SIGNATURE key container on the current computer.
			XmlNodeList nodes = xmlDoc.GetElementsByTagName("Signature");
			if(nodes != null)
			{
				if (nodes.Count > 0)
				{
			CspParameters cspParams = new CspParameters();
			cspParams.KeyContainerName = SIGNATURE;
			RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);
		
			if (!VerifyXml(xmlDoc, rsaKey))
			{
				// Throw an exception if the document fails verification.
				throw new CryptographicException("Verification failed: " +
									"Document is not valid");
			}
		}
			} 
			#endregion
			
			#region Extract Device Description, update file refs, encrypt, save at device repository, return DeviceDescription
			{
				XmlNodeList nl = xmlDoc.GetElementsByTagName("DeviceDescription");
				if(nl.Count > 0)
				{
					UpdateFileRefs(nl[0], stInstallationPath, stSourcePath, ReImport);
				}

				if(decryptionKey != null)
				{
					Encrypt(xmlDoc, "DeviceDescription", decryptionKey);
				}
				xmlDoc.Save(stTargetFile);

				if(decryptionKey != null)
				{
					Decrypt(xmlDoc, decryptionKey);
				}
			
				XmlReader rdr = new XmlNodeReader(xmlDoc.DocumentElement);
				rdr.Read();
				return DeviceDescriptionFile.ReadDeviceDescription(rdr, location);
			}
                #endregion
         
		}

        /// <summary>
        /// Removes the given device from the device repository.
        /// </summary>
        /// <param name="location">The repository.</param>
        /// <param name="id">The device id.</param>
        internal static void RemoveDevice(IRepositorySource location, IDeviceIdentification id)
		{
			string stDescriptionPath = GetPath(location, id);
			string stInstallationPath = Path.GetDirectoryName(stDescriptionPath);
			if (Directory.Exists(stInstallationPath))
			{
				string[] filePaths = Directory.GetFiles(stInstallationPath);

				// Delete the files in the installation directory.
				
				// Set all filesas read - write
				foreach (string stFile in filePaths)
				{
		    		File.SetAttributes(stFile, FileAttributes.Normal);
                    File.Delete(stFile);
				}
				Directory.Delete(stInstallationPath, true); //To be sure not to delete any unwanted files to the user
			}
				
			
			DirectoryInfo dirInfo = Directory.GetParent(stInstallationPath);
			if (Directory.Exists(dirInfo.FullName))
			{
				// delete the installation folder if it's empty
				string[] entries = Directory.GetFileSystemEntries(dirInfo.FullName);
				if (entries.Length == 0)
				{
					try
					{
						Directory.Delete(dirInfo.FullName);
					}
					catch
					{
					}
				}
			}
		}

		#endregion


		#region Encrypt, Decrypt, VerifyXml
		/// <summary>
		/// Encrypts the given element with the given symmetric algorithm and stores the result within 
		/// a new xml EncryptedData element.
		/// This document uses the specified symmetric
		/// key and replaces the given element with the new EncryptedData element.
		/// </summary>
		/// <param name="Doc">A XML document.</param>
		/// <param name="ElementName">The name of the element to encrypt.</param>
		/// <param name="Key">The document's encryption key.</param>
		internal static void Encrypt(XmlDocument Doc, string ElementName, SymmetricAlgorithm Key)
		{
			if (Doc == null)
				throw new ArgumentNullException("Doc");
			if (ElementName == null)
				throw new ArgumentNullException("ElementToEncrypt");
			if (Key == null)
				throw new ArgumentNullException("Alg");

			////////////////////////////////////////////////
			// Find the specified element in the XmlDocument
			// object and create a new XmlElemnt object.
			////////////////////////////////////////////////

			XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementName)[0] as XmlElement;
			
			// Throw an XmlException if the element was not found.
			if (elementToEncrypt == null)
			{
				throw new XmlException("The specified element was not found");
			}

			/////////////////////////////////////////////////
			// Create a new instance of the EncryptedXml class 
			// and use it to encrypt the XmlElement with the 
			// symmetric key.
			/////////////////////////////////////////////////

			EncryptedXml eXml = new EncryptedXml();

			byte[] encryptedElement = eXml.EncryptData(
				elementToEncrypt,
				Key,
				false);
			
			///////////////////////////////////////////////
			// Construct an EncryptedData object and populate
			// it with the desired encryption information.
			///////////////////////////////////////////////

			EncryptedData encryptedData = new EncryptedData();
			encryptedData.Type = EncryptedXml.XmlEncElementUrl;
			string encryptionMethod = null;

			if (Key is TripleDES)
			{
				encryptionMethod = EncryptedXml.XmlEncTripleDESUrl;
			}
			else if(Key is DES)
			{
				encryptionMethod = EncryptedXml.XmlEncDESUrl;
			}
			else if(Key is Rijndael)
			{
				switch(Key.KeySize)
				{
					case 128:
						encryptionMethod = EncryptedXml.XmlEncAES128Url;
						break;
					case 192:
						encryptionMethod = EncryptedXml.XmlEncAES192Url;
						break;
					case 256:
						encryptionMethod = EncryptedXml.XmlEncAES256Url;
						break;
				}
			}
			else
			{
				// Throw an exception if the transform is not in the previous categories
				throw new CryptographicException("The specified algorithm is not supported for XML Encryption.");
			}

			encryptedData.EncryptionMethod = new EncryptionMethod(encryptionMethod);

			encryptedData.CipherData.CipherValue = encryptedElement;

			////////////////////////////////////////////////
			// Replace the element from the original XmlDocument
			// object with the EncryptedData element.
			////////////////////////////////////////////////
			EncryptedXml.ReplaceElement(elementToEncrypt, encryptedData, false);
		}

		

		/// <summary>
		/// Decrypts the EncryptedData element of the document using a symmetric algorithm.
		/// The method uses the specified symmetric algorithm for decryption. The EncryptedData
		/// element is then replaced with the decrypted element.
		/// </summary>
		/// <param name="Doc">A XML document.</param>
		/// <param name="Alg">The document's decryption key.</param>
		internal static void Decrypt(XmlDocument Doc, SymmetricAlgorithm Alg)
		{
			if (Doc == null)
				throw new ArgumentNullException
					("Doc");
			if (Alg == null)
				throw new ArgumentNullException("Alg");


			////////////////////////////////////////////////
			// Find the specified EncryptedData element in the Document
			// object and create a new EncryptedData object.
			////////////////////////////////////////////////
			XmlElement encryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;
			
			// If the EncryptedData element was not found, throw an exception.
			if(encryptedElement == null)
			{
				throw new XmlException("The EncryptedData element was not found.");
			}

			else
			{
				EncryptedData edElement = new EncryptedData();
				edElement.LoadXml(encryptedElement);

				EncryptedXml eXml = new EncryptedXml();

				byte[] rgbOutput = eXml.DecryptData(edElement, Alg);
				eXml.ReplaceData(encryptedElement, rgbOutput);
			}
		}


		internal static bool VerifyXml(XmlDocument Doc, RSA Key)
		{
			// Check arguments.
			if (Doc == null)
				throw new ArgumentException("Doc");
			if (Key == null)
				throw new ArgumentException("Key");

			// Create a new SignedXml object and pass it
			// the XML document class.
			SignedXml signedXml = new SignedXml(Doc);

			// Find the "Signature" node and create a new
			// XmlNodeList object.
			XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");


			// Throw an exception if no signature was found.
			if(nodeList.Count <= 0)
			{
				throw new CryptographicException("Verification failed: No Signature was found in the document.");
			}


			// Only one signature is supported for
			// the entire XML document.  Throw an exception 
			// if more than one signature was found.
			if(nodeList.Count >= 2)
			{
				throw new CryptographicException("Verification failed: More that one signature was found for the document.");
			}


			// Load the first <signature> node.  
			signedXml.LoadXml((XmlElement)nodeList[0]);

			return true;

		}
		#endregion


        #region Device open local file
        /// <summary>
        /// Open the local file of the given device.
        /// Do not open the device files directly, use this method.
        /// </summary>
        /// <param name="location">The repository of the device.</param>
        /// <param name="id">The device id.</param>
        /// <param name="stFileName">File name (without path).</param>
        /// <returns></returns>
        internal static Stream OpenLocalFile(IRepositorySource location, IDeviceIdentification id, string stFileName)
        {
            string stTargetFile = GetPath(location, id);
            string stPath = Path.Combine(Path.GetDirectoryName(stTargetFile), stFileName);
            if (File.Exists(stPath) == false)
                return null;
            return new FileStream(stPath, FileMode.Open, FileAccess.Read);
        }

        internal static string GetFilePath(IRepositorySource location, IDeviceIdentification id, string stFileName)
        {
            string stTargetFile = GetPath(location, id);
            string stPath = Path.Combine(Path.GetDirectoryName(stTargetFile), stFileName);
            if (File.Exists(stPath) == false)
                return null;
            return stPath;
        }

        #endregion

        #region Device queries
        /// <summary>
        /// Get the all devices from repository cache and return a device collection.
        /// </summary>
        /// <param name="location">The devicerepository.</param>
        /// <returns>The DeviceCollection.</returns>
        /// <remarks>Result is null if no repository cache file is available (e.g. for older repositories.</remarks>
        internal static DeviceCollection GetAllDevicesFromCache(IRepositorySource location)
        {
            DeviceCollection devices = new DeviceCollection();
            try
            {
                Uri uri = new Uri(location.LocationUrl);

                if (uri.IsFile)
                {
                    Stream cacheStream = null;

                    string cachePath = Path.Combine(uri.LocalPath, @"devicecache.xml");
                    if (File.Exists(cachePath))
                    {
                        cacheStream = File.Open(cachePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                        if (cacheStream != null)
                        {
                            try
                            {
                                XmlTextReader reader = new XmlTextReader(cacheStream);
                                reader.Read();
                                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                                {
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        switch (reader.Name)
                                        {
                                            case "DeviceCacheDescription": // skip toplevel element
                                                reader.Read();
                                                break;
                                            case "Devices": // read one device
                                                DeviceDescription device = DeviceDescriptionFile.ReadDeviceDescription(reader,location);
                                                if (device != null)
                                                    devices.Add(device);
                                                reader.Read();
                                                break;
                                        }
                                    }
                                    else
                                        reader.Skip();
                                } // while	
                            }
                            finally
                            {
                                cacheStream.Close();
                            }

                        }
                    }
                }
            }
            catch
            {
                devices = null;
            }

            return devices;
        }

		/// <summary>
		/// Get all devices from repository and return a device collection.
		/// </summary>
		/// <param name="location">The devicerepository.</param>
		/// <param name="cb">A Callback that handles the callback of the xml reader.</param>
		/// <returns>The DeviceCollection.</returns>
		/// <remarks>Replaced with new function using cache.</remarks>
		internal static DeviceCollection GetAllDevices(IRepositorySource location,
			IProgressCallback cb)
		{
			Uri uri = new Uri(location.LocationUrl);
			Debug.Assert(uri.IsFile);

			DeviceCollection devices = new DeviceCollection();
			
			string stRepositoryPath = uri.LocalPath;
			try
			{	
				string[] types = Directory.GetDirectories(stRepositoryPath);
				
				foreach (string stType in types)
				{
					try
					{
						if (stType.ToLowerInvariant().EndsWith("additional")) // skip additional content
							continue;

						string[] ids = Directory.GetDirectories(stType);
						foreach (string stId in ids)
						{
							try
							{								
								string[] versions = Directory.GetDirectories(stId);
								foreach (string stVersion in versions)
								{
									try
									{										
										Application.DoEvents();

										string file = Path.Combine(stVersion, "device.xml");
										DeviceDescription device = DeviceDescriptionFile.LoadDeviceDescription(file,location);
										if (device != null)
										{
											devices.Add(device);
											cb.TaskProgress(device.DeviceInfo.Name);
										}
									}
									catch (Exception)
									{ // skip device on error
									}
								}
							}
							catch (Exception)
							{ // skip version folder on error
							}
						} // foreach id
					}
					catch (Exception)
					{ // skip type folder on error
					}
				} // foreach type
				
			}
			catch (Exception)
			{
				// skip repository!
			}

			return devices;	
		}


		/// <summary>
		/// Get the devicedescription for a given device from the given repository.
		/// </summary>
		/// <param name="location">The repository.</param>
		/// <param name="device">The device id.</param>
		/// <returns>A device description.</returns>
		internal static DeviceDescription GetDeviceDescription(IRepositorySource location, IDeviceIdentification device)
		{
			try
			{
				string file = GetPath(location, device);				
				if (File.Exists(file))
				{				
					return DeviceDescriptionFile.LoadDeviceDescription(file, location);
				}
			}
			catch (Exception e)
            {
                Debug.WriteLine(e);
            }
			return null;
		}
        internal static XmlReader GetXmlDeviceDescription(IRepositorySource location, IDeviceIdentification device)
        {
            try
            {
                string file = GetPath(location, device);
                if (File.Exists(file))
                {
                    return DeviceDescriptionFile.GetXmlDeviceDescription(file);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
            return null;
        }

		#endregion

		#region Vendor stuff

		/// <summary>
		/// Register additional vendor description in devie description repository.
		/// </summary>
		/// <param name="stFile">Path and file name to additional description .fdt file for vendor.</param>
		/// <param name="location">The target location.</param>
		/// <param name="vendor">The vendor description.</param>
		internal static void ImportVendorDescription(string stFile, IRepositorySource location, VendorDescription vendor)
		{
			FileStream inputStream = new FileStream(stFile, FileMode.Open, FileAccess.Read);
			try
			{		
				ImportVendorDescription(inputStream, location, vendor, Path.GetDirectoryName(stFile));
			}
			finally
			{
				if (inputStream != null)
					inputStream.Close();
			}
		}

		/// <summary>
		/// Import the vendor description to the repository.
		/// </summary>
		/// <param name="stream">The vendor data stream.</param>
		/// <param name="location">The target location.</param>
		/// <param name="vendor">The vendor description.</param>
		/// <param name="stSourcePath">The file path of the device or null.</param>
		internal static void ImportVendorDescription(Stream stream, IRepositorySource location, VendorDescription vendor, string stSourcePath)
		{											

			string stTargetFile = GetVendorPath(location, vendor.VendorId);
			string stInstallationPath = Path.GetDirectoryName(stTargetFile);
			
			FileSystemHelper.CreateDirectoryIfNotExisting(stInstallationPath);

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;

			xmlDoc.Load(stream);


			xmlDoc.Save(stTargetFile);

		}
		
		/// <summary>
		/// Removes the given vendor description from the device repository.
		/// </summary>
		/// <param name="location">The repository.</param>
		/// <param name="nVendorId">The vendor id.</param>
		internal static void RemoveVendorDescription(IRepositorySource location, int nVendorId)
		{
			string stDescriptionPath = GetVendorPath(location, nVendorId);
			string stInstallationPath = Path.GetDirectoryName(stDescriptionPath);
			string[] filePaths = Directory.GetFiles(stInstallationPath);


			// Delete the files in the installation directory.
			foreach(string stFile in filePaths)
			{
				// Set all filesas read - write
				File.SetAttributes(stFile, FileAttributes.Normal );
				File.Delete(stFile);
			}

			Directory.Delete(stInstallationPath, true); //To be sure not to delete any unwanted files to the user

			
			DirectoryInfo dirInfo = Directory.GetParent(stInstallationPath);

			// delete the installation folder if it's empty
			string[] entries = Directory.GetFileSystemEntries(dirInfo.FullName);
			if (entries.Length == 0)
			{
				Directory.Delete(dirInfo.FullName);
			}
		}

		internal static IVendorDescription GetVendorDescription(IRepositorySource location, int nVendorId)
		{
			try
			{
				string stFile = GetVendorPath(location, nVendorId);
				if (File.Exists(stFile))
				{				
					return VendorDescriptionFile.LoadVendorDescription(stFile);
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e);
			}
			return null;
		}
		
		internal static LList<IVendorDescription> GetAllVendorDescriptions(IRepositorySource location)
		{
			Uri uri = new Uri(location.LocationUrl);
			Debug.Assert(uri.IsFile);

            LList<IVendorDescription> vendors = new LList<IVendorDescription>();
			string stVendorsPath = Path.Combine(uri.LocalPath, @"Additional\Vendors");
			try
			{

				string[] types = Directory.GetDirectories(stVendorsPath);
				foreach (string stType in types)
				{
					try
					{

						string[] ids = Directory.GetDirectories(stType);
						foreach (string stId in ids)
						{
							try
							{
								string stFile = Path.Combine(stId, @"vendor.xml");
								vendors.Add(VendorDescriptionFile.LoadVendorDescription(stFile) as IVendorDescription);
							}
							catch
							{
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			return vendors;
		}
		#endregion
		
		#region EscapeString
		internal static string EscapeString(string stName)
		{
			char[] buffer = new char[1];
			// Longest (UTF-8) encoding length for one character is 3 bytes.
			LStringBuilder escapedString = new LStringBuilder(stName.Length * 2);

			// Escape any non-basic characters according to RFC 3986.
			foreach (char c in stName)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')
					|| "_-. ".IndexOf(c) >= 0)
				{
					escapedString.Append(c);
				}
				else
				{
					buffer[0] = c;
					// Convert character to UTF-8 encoding and escape the resulting byte sequence.
					byte[] utf8buffer = Encoding.UTF8.GetBytes(buffer);
					for (int n = 0; n < utf8buffer.Length; n++)
					{
						escapedString.AppendFormat("%{0:X2}", utf8buffer[n]);
					}
				}
			}

			return escapedString.ToString();

		}
		#endregion

		#region Helper methods

		public static string GetPath(IRepositorySource location, IDeviceIdentification id)
		{
			Uri uri = new Uri(location.LocationUrl);
			Debug.Assert(uri.IsFile);
			string stRepositoryPath = uri.LocalPath;

			// Escape any non-basic characters according to RFC 3986.
			string escapedId = EscapeString(id.Id);
			string escapedVersion = EscapeString(id.Version);

			string stTargetFile = Path.Combine(stRepositoryPath,
				id.Type + "\\" + escapedId + "\\" + escapedVersion + "\\device.xml");

			return stTargetFile;
		}

		private static string GetVendorPath(IRepositorySource location, int nVendorId)
		{
			Uri uri = new Uri(location.LocationUrl);
			Debug.Assert(uri.IsFile);
			string stRepositoryPath = uri.LocalPath;

			string additionalPath = "Additional\\Vendors\\" + nVendorId + "\\vendor.xml";
			
			string stTargetFile = Path.Combine(stRepositoryPath, additionalPath);
			
			return stTargetFile;
		}
		#endregion
	}


	#endregion
}
