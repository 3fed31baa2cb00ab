/*
 * Returns the absolute URI of the default proxy for a fixed probe address, or null when there is
 * no default proxy or GetProxy hands back the probe address itself.
 */
using System;
using System.Net;

namespace PELTELOR.ElreVia.Store
{
    static class ProxyInformation
    {
        internal static string GetDefaultWebProxy()
        {
            IWebProxy myWebProxy = WebRequest.DefaultWebProxy;
            Uri myUri = new Uri("http://some.uri");
            Uri result = myWebProxy != null ? myWebProxy.GetProxy(myUri) : null;
            if (result != null && result != myUri)
            {
                return result.AbsoluteUri;
            }
            else
            {
                return null;
            }
        }
    }
}
