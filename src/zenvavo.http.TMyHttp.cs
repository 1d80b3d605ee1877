/*
 * Static helpers that build a configured HttpClient and run GET and POST requests, returning the
 * body text or saving it to a file, together with the HTTP status code. InitHttpClient calls
 * InitCookieContainer to seed cookies for the base URL's scheme and host. Overloads that take no
 * client build one per call and dispose it afterwards. Blocking request methods wait on the task
 * and pass the response to ReadHttpResponse, which reads the body only for status 200 and picks
 * the text encoding; ReadHttpResponseAsync reads the body for every status. The text-returning GET
 * and POST wrappers catch exceptions from the request and fall back to an empty string and status
 * 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System;
using System.Text;
using System.Threading.Tasks;

namespace zenvavo.Http
{
    /// <summary>
    /// Holds no state: every member is static, and each request method works either on the
    /// HttpClient it is given or on one it creates and disposes itself.
    /// </summary>
    public class TMyHttp
    {
        /// <summary>
        /// инициализация нового HttpClient CookieContainer и WebProxy
        /// </summary>
        /// <param name="cookies">"key=value"</param>
        /// <param name="baseUrl">"https://ya.ru"</param>
        /// <param name="userAgent"></param>
        /// <param name="proxy"></param>
        /// <param name="allowRedirect"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public static HttpClient InitHttpClient(HttpMessageHandler messageHandler = null, IEnumerable<string> cookies = null, string baseUrl = null,
            string userAgent = null, WebProxy proxy = null, bool allowRedirect = true, int timeOut = 250)
        {
            // A handler that is not an HttpClientHandler, null included, is replaced by a new
            // HttpClientHandler, so only an HttpClientHandler passed in is configured and used.
            if (messageHandler is not HttpClientHandler client)
                client = new HttpClientHandler();

            // Redirects are only ever switched off here; with allowRedirect true the handler keeps
            // its own setting, so a passed-in handler with redirects disabled stays disabled.
            if (!allowRedirect)
                client.AllowAutoRedirect = false;

            // The handler decompresses gzip, deflate and Brotli bodies before the content is read.
            client.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate | DecompressionMethods.Brotli;

            // When InitCookieContainer returns null because there is no base URL or no cookies,
            // the handler keeps its own cookie container.
            var clientCookies = InitCookieContainer(baseUrl, cookies);
            if (clientCookies != null)
                client.CookieContainer = clientCookies;

            if (proxy != null)
                client.Proxy = proxy;

            // timeOut is in seconds, so the default of 250 gives a 250-second request timeout.
            var httpClient = new HttpClient(client)
            {
                Timeout = TimeSpan.FromSeconds(timeOut),
                DefaultRequestHeaders =
                        {
                            { "Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,image/webp,image/apng,*/*;q=0.8" },
                            { "Accept-Encoding", "gzip, deflate" },
                            { "Accept-Language", "en-US,en;q=0.9, ru-RU,ru;q=0.8" }
                        }
            };

            // TryAddWithoutValidation accepts any User-Agent text without header parsing; a null
            // or empty userAgent falls back to MyLibReplacementForHttp.DefaultUserAgent.
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", !string.IsNullOrEmpty(userAgent) ?
                            userAgent : MyLibReplacementForHttp.DefaultUserAgent);
            return httpClient;
        }

        /// <summary>
        /// Returns a container that holds each "key=value" item as a cookie for the base URL's
        /// scheme and host. It returns null when baseUrl is empty or there are no cookies. new Uri
        /// throws when baseUrl is not an absolute URI.
        /// </summary>
        public static CookieContainer InitCookieContainer(string baseUrl, IEnumerable<string> cookies = null)
        {
            if (!string.IsNullOrEmpty(baseUrl) && cookies != null && cookies.Any())
            {
                var baseUri = new Uri(baseUrl);
                var urlDomain = new Uri(baseUri.Scheme + "://" + baseUri.Host);
                var container = new CookieContainer();
                foreach (var item in cookies)
                {
                    // The key and value come from MyLibReplacementForHttp.CopyUntil and CopyFrom
                    // around "=" and are trimmed; an item whose key is null or empty is skipped.
                    var _key = MyLibReplacementForHttp.CopyUntil(item, "=")?.Trim();
                    var value = MyLibReplacementForHttp.CopyFrom(item, "=")?.Trim();
                    if (!string.IsNullOrEmpty(_key))
                        container.Add(urlDomain, new Cookie(_key, value));
                }
                return container;
            }
            return null;
        }
        /// <summary>
        /// Blocks on the GET, writes the body to fileName (overwriting it) only for status 200, and
        /// reports the status in responseCode. The result is whether fileName exists afterwards, so
        /// a file that was already there gives true even when the status is not 200.
        /// </summary>
        public static bool GetFile(HttpClient client, string url, string fileName, out int responseCode)
        {
            using (var response = client.GetAsync(url).Result)
            using (var content = response.Content)
            {
                responseCode = (int)response.StatusCode;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    content.ReadAsFileAsync(fileName, true).Wait();
                }
            }
            return File.Exists(fileName);
        }
        /// <summary>
        /// Returns a tuple of (file exists, status code, final file name), and writes the body only
        /// for status 200. With addExtensionFromResponseHeader an image extension is appended
        /// before writing, so "photo" with image/jpeg becomes "photo.jpg", and the changed name is
        /// what the tuple returns.
        /// </summary>
        public static async Task<(bool, int, string)> GetFileAsync(HttpClient client, string url, string fileName, bool addExtensionFromResponseHeader = false)
        {
            int responseCode = 0;
            using (var response = await client.GetAsync(url))
            using (var content = response.Content)
            {
                // Only the media type is compared, so parameters after ";" do not prevent a match.
                var _mime = content.Headers.ContentType?.MediaType;
                responseCode = (int)response.StatusCode;
                if (response.StatusCode == HttpStatusCode.OK && content != null)
                {
                    // проверяем нужно ли и можно сохранить файл с правильным расширением
                    if (addExtensionFromResponseHeader)
                    {
                        string _newExtension = string.Empty;
                        if (_mime == "image/png") _newExtension = ".png";
                        if (_mime == "image/jpeg") _newExtension = ".jpg";
                        if (_mime == "image/gif") _newExtension = ".gif";
                        if (_mime == "image/bmp") _newExtension = ".bmp";
                        // Any media type other than the four image types, a missing one included,
                        // throws before anything is written.
                        if (string.IsNullOrEmpty(_newExtension))
                            throw new Exception($"unknown media type {_mime}");
                        fileName += _newExtension;
                    }

                    // пишем файл
                    await content.ReadAsFileAsync(fileName, true);

                    // ставим даты
                    var modifyTime = content?.Headers?.LastModified;
                    // The server's Last-Modified time, converted to local time, becomes the
                    // creation, write and access time of the saved file. Without that header the
                    // file keeps the times set by writing it, and a value equal to
                    // DateTime.MinValue is not applied.
                    if (modifyTime.HasValue)
                    {
                        var _dateTime = modifyTime.GetValueOrDefault();
                        if (_dateTime.LocalDateTime > DateTime.MinValue)
                        {
                            File.SetCreationTime(fileName, _dateTime.LocalDateTime);
                            File.SetLastWriteTime(fileName, _dateTime.LocalDateTime);
                            File.SetLastAccessTime(fileName, _dateTime.LocalDateTime);
                        }
                    }
                }
            }
            // For a status other than 200 the name comes back unchanged, and the flag shows only
            // whether a file of that name already existed.
            return (File.Exists(fileName), responseCode, fileName);
        }
        /// <summary>
        /// GetByteArrayAsync throws HttpRequestException for a non-success status, so bytes are
        /// returned only for a successful response.
        /// </summary>
        public static async Task<byte[]> GetFileToBytes(HttpClient client, string url)
        {
            return await client.GetByteArrayAsync(url);
        }
        /// <summary>
        /// Unlike GetFileAsync, this always appends the extension and changes fileName for the
        /// caller through ref. A response with no media type, or with a status other than 200,
        /// returns false and leaves fileName as it was.
        /// </summary>
        public static bool GetFileAddExtensionFromResponse(HttpClient client, string url, ref string fileName, out int responseCode)
        {
            using (var response = client.GetAsync(url).Result)
            using (var content = response.Content)
            {
                responseCode = (int)response.StatusCode;
                var _mime = content.Headers.ContentType?.MediaType;
                if (!string.IsNullOrEmpty(_mime) && response.StatusCode == HttpStatusCode.OK)
                {
                    string _newExtension = null;
                    if (_mime == "image/png") _newExtension = ".png";
                    if (_mime == "image/jpeg") _newExtension = ".jpg";
                    if (_mime == "image/gif") _newExtension = ".gif";
                    if (_mime == "image/bmp") _newExtension = ".bmp";
                    // An unknown image type throws before fileName is changed or any file is
                    // written.
                    if (string.IsNullOrEmpty(_newExtension))
                        throw new Exception($"unknown media type {_mime}");
                    fileName = fileName + _newExtension;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        content.ReadAsFileAsync(fileName, true).Wait();
                    }
                    return File.Exists(fileName);
                }
            }
            return false;
        }
        /// <summary>
        /// Saves the body under path with the file name from the Content-Disposition header and
        /// returns the full name, or null when the header gives no usable name. The name is
        /// returned for any status, but the body is written only for status 200.
        /// </summary>
        public static async Task<string> LoadFileToDirectoryAsync(HttpClient client, string url, string path)
        {
            using (var response = await client.GetAsync(url))
            using (var content = response.Content)
            {
                // Path.GetFileName keeps only the last segment of the header name, so
                // "a/b/report.pdf" becomes "report.pdf"; "." and ".." are refused below.
                var name = Path.GetFileName(content.Headers.ContentDisposition?.FileName);
                if (!string.IsNullOrEmpty(name) && name != "." && name != "..")
                {
                    var filename = Path.Combine(path, name);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        await content.ReadAsFileAsync(filename, true);
                    }
                    return filename;
                }
            }
            return null;
        }
        /// <summary>
        /// Decodes the body only for status 200; any other status yields "" together with its code.
        /// The response content is disposed before returning.
        /// </summary>
        public static string ReadHttpResponse(HttpResponseMessage response, out int responseCode, Encoding encoding)
        {
            // The real status is written only after the body has been read, so if reading throws,
            // the caller's variable stays 0.
            responseCode = 0;
            string _str = "";
            using (var content = response.Content)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // An explicit encoding wins over the header. Otherwise a charset of "UTF-8"
                    // lower-cases to "utf-8" and takes the UTF-8 branch, and a missing charset
                    // falls through to ReadAsStringAsync.
                    if (encoding != null)
                    {
                        // используем номальный эксплицитный энкодинг например для кодировки Win-1251
                        var _buffer = response.Content.ReadAsByteArrayAsync().Result;
                        _str = encoding.GetString(_buffer, 0, _buffer.Length);
                    }
                    else
                    {
                        // учитываем что если содержит utf-8 то надо взять буфер как есть
                        if (response.Content.Headers.ContentType?.CharSet?.ToLower().Contains("utf-8") == true) // utf-8
                        {
                            var _buffer = response.Content.ReadAsByteArrayAsync().Result;
                            _str = Encoding.UTF8.GetString(_buffer, 0, _buffer.Length);
                        }
                        else
                        {
                            // потому что content.ReadAsStringAsync() иногда пытается декодировать не как utf-8 а как ASCII
                            _str = content.ReadAsStringAsync().Result;
                        }
                    }
                }
                responseCode = (int)response.StatusCode;
            }
            return _str;
        }
        /// <summary>
        /// Получает текст ответа + пробует угадать кодировку
        /// </summary>
        /// <param name="response"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static async Task<(string, int)> ReadHttpResponseAsync(HttpResponseMessage response, Encoding encoding)
        {
            // Unlike ReadHttpResponse, this reads and decodes the body for every status code, so
            // error pages come back as text with their code; the encoding is chosen by the same
            // three steps.
            using var content = response.Content;
            string _str = null;

            if (encoding != null)
            {
                // используем номальный эксплицитный энкодинг например для кодировки Win-1251
                var _buffer = await response.Content.ReadAsByteArrayAsync();
                _str = encoding.GetString(_buffer, 0, _buffer.Length);
            }
            else
            {
                // учитываем что если содержит utf-8 то надо взять буфер как есть
                if (response.Content.Headers.ContentType?.CharSet?.ToLower().Contains("utf-8") == true) // utf-8
                {
                    var _buffer = await response.Content.ReadAsByteArrayAsync();
                    _str = Encoding.UTF8.GetString(_buffer, 0, _buffer.Length);
                }
                else
                {
                    // потому что content.ReadAsStringAsync() иногда пытается декодировать не как utf-8 а как ASCII
                    _str = await content.ReadAsStringAsync();
                }
            }
            return (_str, (int)response.StatusCode);
        }
        /// <summary>
        /// A blocking GET that goes through ReadHttpResponse; any exception from sending or reading
        /// is caught and gives "" with responseCode 0.
        /// </summary>
        public static string GetUrl(HttpClient client, string url, out int responseCode, Encoding encoding = null)
        {
            responseCode = 0;
            var str = "";
            try
            {
                using (var response = client.GetAsync(url).Result)
                {
                    str = ReadHttpResponse(response, out responseCode, encoding);
                }
            }
            catch { }
            return str;
        }
        /// <summary>
        /// Sends postParams as an application/x-www-form-urlencoded body, and a null sequence sends
        /// an empty form. Item1 and Item2 become each key and value, so ("q", "a b") is sent as
        /// "q=a+b".
        /// </summary>
        public static string PostParams(HttpClient client, string url, out int responseCode, IEnumerable<Tuple<string, string>> postParams, Encoding encoding = null)
        {
            var str = "";
            responseCode = 0;
            // The form is built outside the try, so an exception while building it reaches the
            // caller.
            var content = new FormUrlEncodedContent(postParams?.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2)) ?? Enumerable.Empty<KeyValuePair<string, string>>());
            try
            {
                using (var response = client.PostAsync(url, content).Result)
                {
                    str = ReadHttpResponse(response, out responseCode, encoding);
                }
            }
            catch { }
            return str;
        }
        /// <summary>
        /// Вычитывает ответ в виде строки и его код
        /// </summary>
        /// <param name="client"></param>
        /// <param name="url"></param>
        /// <param name="aPostParams"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static async Task<(string, int)> PostParamsAsync(HttpClient client, string url, IEnumerable<Tuple<string, string>> aPostParams, Encoding encoding = null)
        {
            // The POST is awaited, but the body is read through the blocking ReadHttpResponse, so
            // only a 200 response returns text, and a failure gives ("", 0).
            string result = "";
            // !!!очень важно инициализировать по умолчанию responseCode будет диктовать стратегию валидности глючных сайтов обрабатываемых ботом
            int aResponseCode = 0;
            var content = new FormUrlEncodedContent(aPostParams?.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2)) ?? Enumerable.Empty<KeyValuePair<string, string>>());
            try
            {
                using (var response = await client.PostAsync(url, content))
                {
                    result = ReadHttpResponse(response, out aResponseCode, encoding);
                }
            }
            catch { }
            return (result, aResponseCode);
        }
        /// <summary>
        /// postString is sent as UTF-8 with Content-Type application/json, to which StringContent
        /// adds a utf-8 charset parameter; any failure gives "" with code 0.
        /// </summary>
        public static string PostJsonString(HttpClient client, string url, out int responseCode, string postString, Encoding encoding = null)
        {
            var str = "";
            responseCode = 0;
            var content = new StringContent(postString, Encoding.UTF8, "application/json");
            try
            {
                using (var response = client.PostAsync(url, content).Result)
                {
                    str = ReadHttpResponse(response, out responseCode, encoding);
                }
            }
            catch { }
            return str;
        }
        /// <summary>
        /// postString is sent exactly as given, so it must already be URL-encoded, for example
        /// "a=1&amp;b=x%20y"; the Content-Type carries a utf-8 charset parameter.
        /// </summary>
        public static string PostStringXForm(HttpClient client, string url, out int responseCode, string postString, Encoding encoding = null)
        {
            var str = "";
            responseCode = 0;
            var content = new StringContent(postString, Encoding.UTF8, "application/x-www-form-urlencoded");
            try
            {
                using (var response = client.PostAsync(url, content).Result)
                {
                    str = ReadHttpResponse(response, out responseCode, encoding);
                }
            }
            catch { }
            return str;
        }
        /// <summary>
        /// Works like PostStringXForm except that the charset parameter is cleared from the
        /// Content-Type, so only application/x-www-form-urlencoded is sent while the body bytes
        /// stay UTF-8.
        /// </summary>
        public static string PostStringXForm2(HttpClient client, string url, out int responseCode, string postString, Encoding encoding = null)
        {
            var str = "";
            responseCode = 0;
            var content = new StringContent(postString, Encoding.UTF8, "application/x-www-form-urlencoded");
            if (content.Headers.ContentType?.CharSet != null)
                content.Headers.ContentType.CharSet = "";
            try
            {
                using (var response = client.PostAsync(url, content).Result)
                {
                    str = ReadHttpResponse(response, out responseCode, encoding);
                }
            }
            catch { }
            return str;
        }
        /// <summary>
        /// The awaited form of PostStringXForm2: the body is still read through ReadHttpResponse,
        /// and the status code comes back in the tuple.
        /// </summary>
        public static async Task<(string, int)> PostStringXForm2Async(HttpClient client, string url, string postString, Encoding encoding = null)
        {
            var result = "";
            var responseCode = 0;
            var content = new StringContent(postString, Encoding.UTF8, "application/x-www-form-urlencoded");
            if (content.Headers.ContentType?.CharSet != null)
                content.Headers.ContentType.CharSet = "";
            try
            {
                using (var response = await client.PostAsync(url, content))
                {
                    result = ReadHttpResponse(response, out responseCode, encoding);
                }
            }
            catch { }
            return (result, responseCode);
        }
        /// <summary>
        /// Reads through ReadHttpResponseAsync, so body text is returned for any status, not only
        /// 200; an exception gives ("", 0).
        /// </summary>
        public static async Task<(string, int)> GetUrlAsync(HttpClient client, string url, Encoding encoding = null)
        {
            // очень важно инициализировать по умолчанию в responseCode может быть мусор
            int responseCode = 0;
            // очень важно инициализировать по умолчанию в response может быть мусор
            string result = string.Empty;
            try
            {
                using (var response = await client.GetAsync(url))
                {
                    (result, responseCode) = await ReadHttpResponseAsync(response, encoding);
                }
            }
            catch { }
            return (result, responseCode);
        }
        /// <summary>
        /// Статичный метод, который не требует HTTP клиента
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static async Task<(string, int)> GetUrlAsync(string url)
        {
            int responseCode = 0;
            string result = "";
            // A default client from InitHttpClient is built for this one call and disposed
            // afterwards; the body is decoded using the header charset.
            using (var client = TMyHttp.InitHttpClient())
            {
                try
                {
                    using (var response = await client.GetAsync(url))
                    {
                        (result, responseCode) = await ReadHttpResponseAsync(response, null);
                    }
                }
                catch
                {
                }
            }
            return (result, responseCode);
        }
        /// <summary>
        /// Unlike the overload without a token, this reads through ReadHttpResponse, so only a 200
        /// response returns text. A cancelled token ends the request with an exception that is
        /// caught here, giving ("", 0).
        /// </summary>
        public static async Task<(string, int)> GetUrlAsync(HttpClient client, string url, CancellationToken cancellationToken, Encoding encoding = null)
        {
            int responseCode = 0;
            var result = "";
            try
            {
                using (var response = await client.GetAsync(url, cancellationToken))
                {
                    result = ReadHttpResponse(response, out responseCode, encoding);
                }
            }
            catch { }
            return (result, responseCode);
        }


        /// <summary>
        /// Uses a bare HttpClient instead of InitHttpClient, so none of the default headers or
        /// decompression settings apply, and HttpClient's default 100-second timeout holds.
        /// </summary>
        public static bool LoadFile(string url, string fileName, out int responseCode)
        {
            using var client = new HttpClient();
            return GetFile(client, url, fileName, out responseCode);
        }
        public static string GetUrl(string url)
        {
            return GetUrl(url, out _, null);
        }
        /// <summary>
        /// ConnectionClose sends "Connection: close", so the connection is not kept for reuse after
        /// this single request.
        /// </summary>
        public static string GetUrl(string url, out int responseCode, Encoding encoding = null)
        {
            using var client = TMyHttp.InitHttpClient();
            client.DefaultRequestHeaders.ConnectionClose = true;
            return GetUrl(client, url, out responseCode, encoding);
        }
        public static string GetUrl(HttpClient client, string url)
        {
            return GetUrl(client, url, out  _, null);
        }


        /// <summary>
        /// BypassOnLocal is false, so local addresses also go through aProxy, and default
        /// credentials are not used with it; the status code is discarded.
        /// </summary>
        public static string GetVia_HttpProxy(string aUrl, string aProxy)
        {
            var proxy = new WebProxy(aProxy, false);
            proxy.UseDefaultCredentials = false;

            using var httpclient = TMyHttp.InitHttpClient(proxy: proxy);
            return GetUrl(httpclient, aUrl, out _, null);
        }
        public static string PostUrl(string aUrl, params Tuple<string, string>[] aPostParams)
        {
            return PostUrl(aUrl, out _, aPostParams.AsEnumerable());
        }
        public static string PostUrl(string aUrl, out int aResponseCode, params Tuple<string, string>[] aPostParams)
        {
            return PostUrl(aUrl, out aResponseCode, aPostParams.AsEnumerable());
        }
        /// <summary>
        /// Creates a client with InitHttpClient for this call and disposes it once PostParams
        /// returns; the overloads above without a client end up here.
        /// </summary>
        public static string PostUrl(string aUrl, out int aResponseCode, IEnumerable<Tuple<string, string>> aPostParams)
        {
            string str = "";
            aResponseCode = 0;
            using (var httpClient = TMyHttp.InitHttpClient())
            {
                str = PostParams(httpClient, aUrl, out aResponseCode, aPostParams);
            }
            return str;
        }
        public static string PostUrl(HttpClient client, string url, params Tuple<string, string>[] postParams)
        {
            return PostParams(client, url, out _, postParams, null);
        }
        public static string PostUrl(HttpClient client, string url, out int responseCode, params Tuple<string, string>[] postParams)
        {
            return PostParams(client, url, out responseCode, postParams, null);
        }
        public static string PostUrl(HttpClient client, string url, out int responseCode, IEnumerable<Tuple<string, string>> postParams, Encoding encoding)
        {
            return PostParams(client, url, out responseCode, postParams, encoding);
        }
        /// <summary>
        /// Value tuples are converted to Tuple objects so that both forms share the PostParams
        /// path; a null sequence stays null and is sent as an empty form.
        /// </summary>
        public static string PostUrl(HttpClient client, string url, out int responseCode, IEnumerable<(string Item1, string Item2)> postParams, Encoding encoding)
        {
            return PostParams(client, url, out responseCode, postParams?.Select(x => new Tuple<string, string>(x.Item1, x.Item2)), encoding);
        }
        public static async Task<(string, int)> PostUrlAsync(HttpClient client, string url, IEnumerable<Tuple<string, string>> postParams, Encoding encoding)
        {
            return await PostParamsAsync(client, url, postParams, encoding);
        }
        public static async Task<(string, int)> PostUrlAsync(HttpClient client, string url, IEnumerable<(string Item1, string Item2)> postParams, Encoding encoding)
        {
            return await PostParamsAsync(client, url, postParams?.Select(x => new Tuple<string, string>(x.Item1, x.Item2)), encoding);
        }


        /// <summary>
        /// Splits on '&amp;', takes each piece's parts from CopyUntil and CopyFrom around "=",
        /// turns null into "" and percent-decodes both. No pair is filtered out, and
        /// Uri.UnescapeDataString leaves '+' as it is, so "a+b" does not become "a b". value must
        /// not be null.
        /// </summary>
        public static List<(string Item1, string Item2)> EncodedStringToPostParams(string value)
        {
            return value.Split('&').Select(
                x => (Uri.UnescapeDataString(MyLibReplacementForHttp.CopyUntil(x, "=") ?? ""),
                Uri.UnescapeDataString(MyLibReplacementForHttp.CopyFrom(x, "=") ?? ""))
                ).ToList();
        }
        /// <summary>
        /// Unlike EncodedStringToPostParams, this drops pairs whose key or value is empty before or
        /// after decoding and trimming. A key that repeats overwrites the earlier entry, so the
        /// last occurrence wins.
        /// </summary>
        public static Dictionary<string, string> EncodedStringToPostParamsDictionary(string value)
        {
            var dictionary = new Dictionary<string, string>();
            var pairs = value.Split('&');
            foreach (var itemPair in pairs)
            {
                var key = MyLibReplacementForHttp.CopyUntil(itemPair, "=");
                var aValue = MyLibReplacementForHttp.CopyFrom(itemPair, "=");
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(aValue))
                {
                    var keyDecoded = Uri.UnescapeDataString(key)?.Trim();
                    var valueDecoded = Uri.UnescapeDataString(aValue)?.Trim();
                    if (!string.IsNullOrEmpty(keyDecoded) && !string.IsNullOrEmpty(valueDecoded))
                        dictionary[keyDecoded] = valueDecoded;
                }
            }
            return dictionary;
        }
    }
}
