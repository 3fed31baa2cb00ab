/*
 * Pairs a port number with its label for the device description converter; both values are passed
 * to the constructor and read back unchanged through the two read-only properties.
 */
using System.Xml.Serialization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Ethercat.Controls;
using PELTELOR.ElreVia.Ethercat.EtherCATInfoClass;
using PELTELOR.ElreVia.Ethercat.EtherCATModuleClass;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.Ethercat
{
	public partial class EthercatDeviceDescriptionConverter : IDeviceDescriptionConverter4, IDeviceDescriptionConverterMessages
	{
	    #region PortData class

	    internal partial class PortData
		{
		    /// <summary>
		    /// Stores both arguments as given without any checks, so a null label or a negative
		    /// port number is kept as is.
		    /// </summary>
		    public PortData(int iPortNumber, string stPortLabel)
			{
			    _iPortNumber = iPortNumber;
			    _stPortLabel = stPortLabel;
			}

		    public string PortLabel
		    {
		        get { return _stPortLabel; }
		    }

		    public int PortNumber
		    {
		        get { return _iPortNumber; }
		    }
		}

	    #endregion
	}
}
