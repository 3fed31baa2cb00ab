/*
 * Asks a web service for a license update once per firm code and writes the returned text to a
 * temporary file. CreateContextUpdateFile tries the codes in set order and stops at the first
 * success, so it writes at most one file. On success it returns an empty string and the file list;
 * otherwise it returns an error message and sets filenames to null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class CmCommunicationManager
	{
		private string _stTicketId;
		private string _stUrl;
		
		internal CmCommunicationManager(string stTicketId, string stUrl)
		{
			this._stTicketId = stTicketId;
			// The gateway path is appended once here, so every update request from this instance
			// goes to that endpoint under the given base address.
			this._stUrl = stUrl + "/gateways/getFirstLicense.php";
		}
		
		internal string CreateContextUpdateFile(HashSet<uint> firmCodes, string remoteContext, out IList<string> filenames)
		{
			LList<string> stFilenames = new LList<string>();
			
			Exception error = null;
			int nSuffix = 0;
			foreach (uint nFirmCode in firmCodes)
			{
				// Because the error is cleared on each pass, only the last attempt counts: an
				// earlier failure followed by a success is reported as success. An empty set never
				// enters the loop, so the caller gets an empty string and an empty list.
				error = null;
				try 
				{
					string upc = CodeMeterWeb.PerformUpdate(this._stTicketId, nFirmCode, remoteContext, this._stUrl);
					string stFilename = LicenseHelper.GetTemporaryAbsoluteFilename(nFirmCode.ToString() + "_" + nSuffix.ToString() + ".WibuCmRaU");
					StreamWriter streamWriter = new StreamWriter(stFilename);
					streamWriter.Write(upc);
					streamWriter.Close();
					stFilenames.Add(stFilename);
					nSuffix++;
					// Leaving after the first success means the suffix in the only name built is
					// always zero; e.g. firm code 10 gives "10_0.WibuCmRaU", made absolute by
					// LicenseHelper.
					break;
				}
				catch(Exception e)
				{
					error = e;
				}
			}
			
			if (error != null)
			{
				filenames = null;
				string stError = error.Message;
				// When the server answered with an error response, its body replaces the exception
				// message.
				if (error is WebException && ((WebException)error).Response != null)
				{
					using (StreamReader reader = new StreamReader(((WebException)error).Response.GetResponseStream()))
					{
						stError = reader.ReadToEnd();
					}
				}
				
				return stError;
			}
			
			filenames = stFilenames.AsReadOnly();
			return String.Empty;
		}
	}
}
