// Stands in for MihaZupan.HttpToSocks5Proxy (NuGet package HttpToSocks5Proxy, not served here):
// the same class, built on .NET's own SOCKS5 proxy support.
using System.Net;

namespace MihaZupan
{
    public class HttpToSocks5Proxy : WebProxy
    {
        public HttpToSocks5Proxy(string socks5Hostname, int socks5Port)
            : base("socks5://" + socks5Hostname + ":" + socks5Port)
        {
        }
    }
}
