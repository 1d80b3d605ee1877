/*
 * Per-instance data that adds an HTTP client, made together with the object, to the proxy and
 * user-agent fields, and disposes that client along with it.
 */
using System;
using System.Net.Http;
using System.Net.Security;

using zenvavo.Http.ExtendedClient;
using zenvavo.Http.Proxies;
using System.Security.Cryptography.X509Certificates;

namespace zenvavo.Http.Loaders2
{
    public class Loader2ExtendedData: Loader2InstanceProxifiedData, IDisposable
    {
        public HttpClientExtended? Client { get; set; } = new();

        public void Dispose()
        {
            Client?.Dispose();
        }
    }
}
