/*
 * Describes an on/off feature setting named "network-variable-list" that is off by default,
 * belongs to a fixed group, takes its name and description from the Strings class, and passes
 * values through its get and set hooks unchanged.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Xml.XPath;  
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.NVLObject
{	
	#region FeatureSettingProvider
	/*******************************************************************************
	 * FEATURE SETTING PROVIDER
	 *******************************************************************************/

	[TypeGuid("{29DAA90D-4C1E-42d5-BA0C-938462514031}")]
	public class NetworkVariableListFeatureSettingProvider : IFeatureSettingProvider
	{
		#region IFeatureSettingProvider Members


		public string Id
		{
			get { return "network-variable-list"; }
		}

		/// <summary>
		/// Held in a static readonly field so GroupProvider always reports the same group
		/// identifier.
		/// </summary>
		static readonly Guid GUID_OBJECTTYPESGROUPPROVIDER = new Guid("{9F8DD862-5ACD-45e3-BC9E-44A56F3A2C2B}");
	
		public System.Guid GroupProvider
		{
			get { return GUID_OBJECTTYPESGROUPPROVIDER; }
		}
        	
        	public string Name
		{
			get { return Strings.NetworkVariableListFeatureSettingProvider_Name; }
		}

		public string Description
		{
			get { return Strings.NetworkVariableListFeatureSettingProvider_Description; }
		}

		public bool DefaultValue
		{
			get { return false; }
		}

		public FeatureSettingAccess Access
		{
			// The literal 0 converts implicitly to the enum, giving its zero value, whichever
			// member that is.
			get { return 0; }
		}

		/// <summary>
		/// Returns the requested value unchanged, so this provider never alters a set.
		/// </summary>
		public bool HookBeforeSet(bool bValue)
		{
			return bValue;
		}

		public void HookAfterSet(bool bValue)
		{
		}

		/// <summary>
		/// Passes the stored value through as is.
		/// </summary>
		public bool HookGet(bool bValue)
		{
			return bValue;
		}

		#endregion

	}
	#endregion
}
