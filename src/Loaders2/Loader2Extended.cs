/*
 * Adapts an extended HTTP client to a proxified loader base class. InitInstanceDataAsync
 * configures an instance's client with that instance's proxy and user agent, plus this loader's
 * cookie, cookie-update and encoding settings. Page and file loads hand off to that client and
 * copy its source, file flag and response code into loader results. Untyped request parameters are
 * converted into a request that carries the client's parameters.
 */
using static zenvavo.Http.ExtendedClient.HttpClientExtended;
using zenvavo.Http.Proxies;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace zenvavo.Http.Loaders2
{
	public class Loader2InstanceProxifiedData
	{
		public TProxyValue? Proxy { get; set; }
		public string? Useragent { get; set; }
	}

	public class Loader2Extended : Loader2AbstractProxified<Loader2ExtendedRequest, Loader2ExtendedData>
	{

		// settings
		public List<string>? Setting_Cookies { get; set; }
		public bool Setting_UpdateCookies { get; set; }
		public Encoding? Setting_Encoding { get; set; }


		public Loader2Extended(TParsingProxies_API.TParsingProxiesMode proxymode, string? source = null)
			: base(proxymode, source)
		{ 
			Name = "Extended2";
		}

		protected override Task InitInstanceDataAsync(Loader2ExtendedRequest request, Loader2ExtendedData instancedata)
		{
			// Proxy and user agent come from the instance data, while the remaining settings come
			// from this loader.
			instancedata.Client.Setting_Proxy = instancedata.Proxy;
			instancedata.Client.Setting_Useragent = instancedata.Useragent;
			instancedata.Client.Setting_UpdateCookies = Setting_UpdateCookies;
			instancedata.Client.CookiesAdd(Setting_Cookies);
			instancedata.Client.Encoding = Setting_Encoding;

			return Task.CompletedTask;
		}
		
		protected override async Task<Loader2PageResult?> InstancePerformLoadPageAsync(Loader2ExtendedRequest request, Loader2ExtendedData instancedata)
		{
			var response = await instancedata.Client.LoadPageAsync(request.Url, request.RequestParameters);
			// A null client response becomes a null page result rather than a result with empty
			// fields.
			if (response != null)
				return new Loader2PageResult
				{
					Pagesource = response.Pagesource,
					Responsecode = response.Responsecode
				};
			else
				return null;
		}

		protected override async Task<Loader2FileResult?> InstancePerformLoadFileAsync(Loader2ExtendedRequest request, string filename, Loader2ExtendedData instancedata)
		{
			var response = await instancedata.Client.LoadFileAsync(request.Url, filename, request.RequestParameters);
			// A null client response becomes a null file result; otherwise the requested filename
			// is echoed back.
			if (response!=null)
				return new Loader2FileResult
				{
					Filename = filename,
					Fileexists = response.Fileexists,
					Responsecode = response.Responsecode
				};
			else
				return null;
		}

		/// <summary>
		/// Null parameters give a URL-only request, and HttpClientExtendedRequestParams are
		/// attached to the request.
		/// </summary>
		protected override Loader2ExtendedRequest ConvertRequestParameters(string url, object? requestParameters)
		{
			var p = requestParameters as HttpClientExtendedRequestParams;
			if (p != null)
				return new Loader2ExtendedRequest(url)
				{
					RequestParameters = p
				};
			else
			{
				// Any other type, for example a plain string, throws rather than being dropped
				// silently.
				if( requestParameters!=null)
					throw new System.Exception("Loader2Extended.ConvertRequestParameters requestParameters not is HttpClientExtendedRequestParams");

				return new Loader2ExtendedRequest(url);
			}
		}
	}


	public class Loader2ExtendedRequest : Loader2RequestParameters
	{
		public Loader2ExtendedRequest(string url)
			: base(url) { }

		public HttpClientExtendedRequestParams? RequestParameters { get; set; }
	}
}
