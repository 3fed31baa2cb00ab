/*
 * Holds a license server's company name and URL as read-only fields, which ToString renders as
 * "Company (Url)".
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class LicenseServer
	{
		internal readonly string Company;
		internal readonly string Url;

		internal LicenseServer(string stCompany, string stUrl)
		{
			this.Company = stCompany;
			this.Url = stUrl;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", this.Company, this.Url);
		}
	}
}
