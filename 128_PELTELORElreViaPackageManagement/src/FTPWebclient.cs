/*
 * WebClient whose requests use active-mode FTP and a configurable timeout.
 */
using System;
using System.Net;

namespace PELTELOR.ElreVia.PackageManagementUI
{
    public class FTPWebclient : WebClient
    {
        public FTPWebclient(int timeOut)
        {
            this.TimeOut = timeOut;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            FtpWebRequest request = (FtpWebRequest)base.GetWebRequest(address);
            // Turns passive mode off and applies the stored timeout in milliseconds.
            request.UsePassive = false;
            request.Timeout = this.TimeOut;
            return request;
        }

        public int TimeOut { get; set; }
    }

}
