/*
 * Holds a software vendor's company name, firm code and activation mail as read-only fields.
 * ToString shows the company and firm code only; e.g. company X with code 10 gives "X (Firm
 * Code=10)".
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class SoftwareVendor
	{
		internal readonly string Company;
		internal readonly uint FirmCode;
		internal readonly string ActivationMail;
		
		internal SoftwareVendor(string stCompany, uint nFirmCode, string stActivationMail)
		{
			this.Company = stCompany;
			this.FirmCode = nFirmCode;
			this.ActivationMail = stActivationMail;
		}
		
		public override string ToString()
		{
			return string.Format("{0} (Firm Code={1})", this.Company, this.FirmCode);
		}
	}
}
