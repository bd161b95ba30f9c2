/*
 * Wraps a System.Net.WebProxy behind IWebProxy and installs the wrapper as the process-wide proxy
 * according to the stored settings. The public constructor reads host, port, login and password
 * from Settings.Default. SetProxy then replaces the wrapped proxy by reading the ProxyMode
 * setting. Mode 1 builds on whatever proxy is currently global, and mode 2 builds a proxy from the
 * stored host and port. In both modes SetProxy adds stored credentials when ProxyAutorization is
 * set and registers this instance through GlobalProxySelection.Select. GetProxy, IsBypassed and
 * Credentials all read the wrapped proxy, so calls made before SetProxy see the empty WebProxy
 * created in the constructor.
 */
using System;
using System.Net;

using ERespondent.Properties;

namespace ERespondent.CLS.Send
{
    public class CustomUserProxy : IWebProxy
    {
        /// <summary>
        /// The proxy that every IWebProxy member forwards to; SetProxy replaces it, so it changes
        /// after construction.
        /// </summary>
        WebProxy _webProxy;
        private string _port;

        public string Port
        {
            get
            {
                // An unset or empty stored port reads as "0", so the Convert.ToInt32 call in
                // SetProxy gets 0 rather than failing on an empty string.
                if(String.IsNullOrEmpty(_port))
                {
                    return "0";
                }
                return _port; 
            }
            private set { _port = value; }
        }
        private string _host;

        public string Host
        {
            get
            {
                // An unset or empty stored host also reads as "0" instead of null or empty.
                if (String.IsNullOrEmpty(_host))
                {
                    return "0";
                }
                return _host; 
            }
            private set { _host = value; }
        }
        public String Login { get; private set; }
        public String Password { get; private set; }

        public CustomUserProxy()
        {
            _webProxy = new WebProxy();
            Host = Settings.Default.ProxyHost;
            Port = Settings.Default.ProxyPort;
            Login = Settings.Default.ProxyUser;
            Password = Settings.Default.ProxyPass;
        }

        CustomUserProxy(Uri uri)
        {
           _webProxy = new WebProxy(uri);
        }

        #region Implementation of IWebProxy

        public ICredentials Credentials
        {
            get { return _webProxy.Credentials; }
            // Assignments through the interface are discarded; credentials reach the wrapped proxy
            // only through SetCredentials.
            set { }
        }

        public Uri GetProxy(Uri destination)
        {
            return _webProxy.GetProxy(destination);
        }

        public bool IsBypassed(Uri host)
        {
            return _webProxy.IsBypassed(host);
        }

        #endregion

        void SetCredentials(ICredentials credentials)
        {
            _webProxy.Credentials = credentials;
        }

        public void SetProxy()
        {
            if (Settings.Default.ProxyMode != 0)
            {
                // Any mode other than 1 or 2 falls through the switch and leaves both the wrapped
                // proxy and the global selection as they were.
                switch (Settings.Default.ProxyMode)
                {
                    case 1:{
                        // Starts from the proxy that is global at the moment of the call, which
                        // may be a plain WebProxy or an earlier CustomUserProxy.
                        IWebProxy proxy = GlobalProxySelection.Select;
                        // Stop be reentered. 
                        if (proxy is WebProxy)
                            _webProxy = (WebProxy)proxy;
                        if (proxy is CustomUserProxy)
                            _webProxy = new WebProxy(((CustomUserProxy)proxy)._webProxy.Address);
                        // When the global proxy was a WebProxy, _webProxy is that same object, so
                        // the credential changes below are made on it directly.
                        if (_webProxy != null)
                        {
                            if(Settings.Default.ProxyAutorization)
                            {
                                _webProxy.UseDefaultCredentials = false;
                                SetCredentials(new NetworkCredential(Login, Password));
                            }
                        }
                        GlobalProxySelection.Select = this;
                    break;
                    }
                    case 2:
                        // Example: host "proxy" with port "8080" gives a proxy for proxy:8080; a
                        // non-numeric port makes Convert.ToInt32 throw before anything is changed.
                        _webProxy = new WebProxy(Host, Convert.ToInt32(Port));
                        _webProxy.UseDefaultCredentials = false;
                        if (Settings.Default.ProxyAutorization)
                        {
                            SetCredentials(new NetworkCredential(Login, Password));
                        }
                        GlobalProxySelection.Select = this;
                        break;
                }
            }
            else
            {
                GlobalProxySelection.Select = null;
            }
        }
    }
}
