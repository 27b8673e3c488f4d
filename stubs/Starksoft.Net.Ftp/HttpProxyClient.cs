// Stand-in for Starksoft.Net.Proxy: the HTTP proxy settings Update/FtpConnection hands to
// Starksoft.Net.Ftp.FtpClient.Proxy (the connections go through it with HTTP CONNECT).
namespace Starksoft.Net.Proxy
{
    public interface IProxyClient
    {
        string ProxyHost { get; set; }
        int ProxyPort { get; set; }
    }

    public class HttpProxyClient : IProxyClient
    {
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
    }
}
