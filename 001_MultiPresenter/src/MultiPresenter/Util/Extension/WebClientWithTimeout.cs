using System;
using System.Net;

namespace MultiPresenter.Util.Extension
{
    /// <summary>
    /// WebClient whose requests give up after Timeout milliseconds.
    /// </summary>
    class WebClientWithTimeout : WebClient
    {
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = Timeout;
            return request;
        }
    }
}
