/*
 * Extension methods that let an HttpClient instance call the blocking TMyHttp helpers directly.
 * Every one forwards its arguments to a TMyHttp method and discards the status code, so callers
 * see only the text or the file-exists flag.
 */
using System.Net.Http;
using System.Text;
using System.Collections.Generic;
using System;
using System.Net.Sockets;

namespace zenvavo.Http
{
    public static class HttpClientExtension
    {
        // например client.GetUrl("")
        public static string GetUrl(this HttpClient client, string url)
        {
            return TMyHttp.GetUrl(client, url);
        }
        // например client.PostUrl("", new []{ new Tuple<string, string>("",""), new Tuple<string, string>("","") })
        public static string PostUrl(this HttpClient client, string url, params Tuple<string, string>[] postParams)
        {
            return TMyHttp.PostUrl(client, url, postParams);
        }
        public static string PostUrl(this HttpClient client, string url, IEnumerable<Tuple<string, string>> postParams, Encoding encoding = null)
        {
            // Unlike the params overload, this takes an encoding and passes it on to
            // ReadHttpResponse.
            return TMyHttp.PostParams(client, url, out _, postParams, encoding);
        }
        public static bool LoadFile(this HttpClient client, string url, string fileName)
        {
            return TMyHttp.GetFile(client, url, fileName, out _);
        }
    }
}
