using System;
using System.Net;

namespace OxyTest
{
    /// <summary>
    /// WebClient whose requests give up after TimeOut milliseconds.
    /// </summary>
    public class WebClientTimeOut : WebClient
    {
        public int TimeOut { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = TimeOut;
            return request;
        }
    }
}
