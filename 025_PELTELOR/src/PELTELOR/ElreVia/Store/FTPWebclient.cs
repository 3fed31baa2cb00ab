using System.Net;

namespace PELTELOR.ElreVia.Store
{
	/// <summary>
	/// Web-Client-Klasse, welche das Abbrechen eines Downloads unterstützt.
	/// </summary>
	internal class FTPWebclient : WebClient
	{
		/// <param name="timeOut">TimeOut im Millisekunden</param>
		public FTPWebclient(int timeOut)
			: base()
		{
			this.TimeOut = timeOut;
		}
		protected override WebRequest GetWebRequest(System.Uri address)
		{
			WebRequest request = base.GetWebRequest(address);
			if (request is FtpWebRequest)
			{
				((FtpWebRequest)request).UsePassive = false;
				((FtpWebRequest)request).Timeout = this.TimeOut;
			}
			return request;
		}

		/// <summary>
		/// Wert von der Eigenschaft Timeout in Millisekunden
		/// </summary>
		public int TimeOut { get; set; }
	}
}
