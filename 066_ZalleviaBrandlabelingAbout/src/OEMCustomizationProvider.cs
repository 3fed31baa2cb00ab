/*
 * Supplies branding values on request. With a null section, GetValue returns a new About dialog,
 * the company name, the icon from resources, the product name or the product path component for
 * five fixed keys. HasValue reports true for exactly those keys. Any other key, or any non-null
 * section, yields null and false.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace Zallevia.Brandlabeling.About
{
	//
	// Standard OEM Customization Provider for About Box
	//

  [TypeGuid("{5B614525-266A-415c-954F-7D9FE869F935}")]
	public class OEMCustomizationProvider : IOEMCustomizationProvider
	{
		#region IOEMCustomizationProvider Members
		
		public object GetValue(string stSection, string stKey)
		{
			if (stSection == null)
			{
				switch(stKey)
				{
					case "AboutDialog":
						// A new dialog instance is created on every request.
						return new AboutDialog();
                    case "Company":
                        return "Zallevia AG & Co. KG";
                    case "Icon":
                        return Properties.Resources.ElreVia;
					case "ProductName":						
                        return "ELREVIA the IEC 61131-3 programming system provided by Zallevia";
					case "ProductPathComponent":
                        return "ElreVia";
            default:
            		break;
        	}
      }
			return null;
		}

		/// <summary>
		/// The key list here has to stay in step with the keys GetValue handles.
		/// </summary>
		public bool HasValue(string stSection, string stKey)
		{
			if (stSection == null)
			{
				switch(stKey)
				{
					case "AboutDialog":						
					case "Company":
					case "Icon":
					case "ProductName":						
					case "ProductPathComponent":					
                        return true;							
        default:
                    	break;
				}
      }			
			return false;
		}

		#endregion
	}
}
