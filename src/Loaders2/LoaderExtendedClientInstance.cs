/*
 * Wraps one HttpClientExtended per loader instance, created lazily on the first page or file load
 * from the parent LoaderExtended settings plus this instance's proxy and user agent. Both load
 * methods accept request parameters in two forms: HttpClientExtendedRequestParams are passed
 * through unchanged, while HttpRequestParams are translated into them and switched to POST when
 * they carry post parameters. Any other object, including null, sends the request with no
 * parameters. Results are flattened into tuples, and the same client is reused by every later call
 * until Dispose.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Exception = System.Exception;
using static zenvavo.Http.ExtendedClient.HttpClientExtended;
using zenvavo.Http.Loaders;
using static zenvavo.Http.Loaders.LoaderProxifiedAbstract;
using static zenvavo.Http.Loaders.LoaderAbstract;
using System.Net.Http.Headers;
using zenvavo.Http.ExtendedClient;

namespace zenvavo.Http.Loaders2
{
    public class LoaderExtendedClientInstance : LoaderProxifiedAbstractInstance
    {
        /// <summary>
        /// Stays null until the first LoadPageAsync or LoadFileAsync call creates it through
        /// InitExtendedClient; after that, both methods share this one client.
        /// </summary>
        public HttpClientExtended Client { get; private set; }

        public LoaderExtended ParentExtendedLoader { get; }

        public LoaderExtendedClientInstance(LoaderExtended parentLoader) : base(parentLoader)
        {
            ParentExtendedLoader = parentLoader;
        }



        /// <summary>
        /// Создает необходимый объект HttpClientExtended для этого объекта HttpClientInstance
        /// </summary>
        /// <returns></returns>
        public virtual Task<HttpClientExtended> InitExtendedClient()
        {
            // A non-empty FixedUseragent on the parent overrides this instance's own Useragent;
            // for example, with FixedUseragent set to "", the instance Useragent is used.
            var client = new HttpClientExtended()
            {
                // используем установки из загрузчика
                Setting_Proxy = Proxy,
                Setting_Useragent = string.IsNullOrEmpty(ParentExtendedLoader.FixedUseragent) ? Useragent : ParentExtendedLoader.FixedUseragent,
                Setting_UpdateCookies = ParentExtendedLoader.UpdateCookies,
                Encoding = ParentExtendedLoader.Encoding, //дефолтная кодировка
            };
            // The parent loader's cookies are added once, only when the client is created, not on
            // each request.
            client.CookiesAdd(ParentExtendedLoader.Cookies);    //добавляем куки у экземпляра определенного запроса
            // The result is an already completed task; because both load methods await this call,
            // an override can do asynchronous setup here.
            return Task.FromResult(client);
        }

        /// <summary>
        /// Загружает страницу
        /// </summary>
        /// <param name="url"></param>
        /// <param name="requestParameters"></param>
        /// <returns></returns>
        public override async Task<(string pagesource, int responsecode)> LoadPageAsync(string url, object requestParameters)
        {
            // если клиент не создан, создать
            if (Client == null)
            {
                Client = await InitExtendedClient();
            }

            // получим объект с типом запроса
            if(requestParameters is HttpClientExtendedRequestParams clientParams)
            {
                var result = await Client.LoadPageAsync(url, clientParams);
                // A null result from the client becomes (null, 0), so callers must treat 0 as
                // meaning no response code.
                return (result?.Pagesource, result?.Responsecode ?? 0);
            }

            // получим объект с пост-параметрами
            if (requestParameters is HttpRequestParams httpRequestParams)
            {
                // Only these four fields are copied; Encoding falls back to the parent loader's
                // Encoding when the request gives none.
                var requestParams = new HttpClientExtendedRequestParams()
                {
                    PostParams = httpRequestParams.PostParams,
                    Encoding = httpRequestParams.Encoding ?? ParentExtendedLoader.Encoding,
                    Referer = httpRequestParams.Referer,
                    RequestXMLHttpRequest = httpRequestParams.RequestXMLHttpRequest,
                };
                // Null or empty PostParams leave RequestMethod at its default value; one or more
                // entries switch the request to POST.
                if (httpRequestParams?.PostParams?.Any() == true)
                {
                    requestParams.RequestMethod = HttpClientExtendedRequestMethod.Post;
                }
                var result = await Client.LoadPageAsync(url, requestParams);
                return (result?.Pagesource, result?.Responsecode ?? 0);
            }

            // This is reached when requestParameters is null or of any type other than the two
            // handled above, and the request is sent without parameters.
            var response = await Client.LoadPageAsync(url, null);
            return (response?.Pagesource, response?.Responsecode ?? 0);
        }

        /// <summary>
        /// Загружает файл с сервера
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filename"></param>
        /// <param name="taskIdentifier">Идентификатор задачи, если использовались задачи</param>
        /// <param name="requestParameters">Доп. параметры запроса</param>
        /// <returns>filename</returns>
        public override async Task<(int responsecode, string filename)> LoadFileAsync(string url, string filename, object taskIdentifier, object requestParameters)
        {
            // если клиент не создан, создать
            if (Client == null)
            {
                Client = await InitExtendedClient();
            }

            // если передан объект запроса в HttpClientExtended
            if (requestParameters is HttpClientExtendedRequestParams clientParams)
            {
                // The returned filename is always the argument passed in, not a value taken from
                // the client result.
                var result = await Client.LoadFileAsync(url, filename, clientParams);
                return (result?.Responsecode ?? 0, filename);
            }

            // если пришел запрос в этом виде
            if (requestParameters is HttpRequestParams httpRequestParams) //да, передается именно так
            {
                // Built the same way as in LoadPageAsync, including the Encoding fallback and the
                // switch to POST.
                HttpClientExtendedRequestParams requestParams = new HttpClientExtendedRequestParams()
                {
                    PostParams = httpRequestParams.PostParams,
                    Encoding = httpRequestParams.Encoding ?? ParentExtendedLoader.Encoding,
                    Referer = httpRequestParams.Referer,
                    RequestXMLHttpRequest = httpRequestParams.RequestXMLHttpRequest,
                };
                if (httpRequestParams?.PostParams?.Any() == true)
                {
                    requestParams.RequestMethod = HttpClientExtendedRequestMethod.Post;
                }
                var result = await Client.LoadFileAsync(url, filename, requestParams);
                return (result?.Responsecode ?? 0, filename);
            }

            // иначе если пришел запрос без параметров
            var response = await Client.LoadFileAsync(url, filename, null);
            // If the client returns null, the response code is 0, but the requested filename is
            // still returned.
            return (response?.Responsecode ?? 0, filename);
        }

        public override void Dispose()
        {
            // Only the client is disposed here, and nothing happens if no load ever created it.
            Client?.Dispose();
        }
    }
}
