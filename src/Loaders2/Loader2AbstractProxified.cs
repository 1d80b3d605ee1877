/*
 * Adds proxy and user-agent rotation to the pool: each instance created through
 * InitializeLoaderInstance(object) gets a random proxy and a user agent. Every good or bad report
 * on an instance with proxified data is passed on to the proxy and user-agent lists. The class
 * also keeps good and bad tallies per proxy type, which Stat shows. FailedSeries counts the bad
 * reports since the last good one, across all instances.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Threading.Tasks;
using System.Threading;
using zenvavo.Http.Proxies;

namespace zenvavo.Http.Loaders2
{
    public abstract class Loader2AbstractProxified : Loader2Abstract
    {
        public IProxies<TProxyValue> Proxies { get; }
        public IProxies<String> Useragents { get; }
        public String? FixedUseragent { get; set; }
        public Boolean DoNotUseUserAgent { get; set; }


        public Boolean DisableUseragentBlocking
        {
            get { return Useragents.DisableBlocking; }
            set { Useragents.DisableBlocking = value; }
        }
        /// <summary>
        /// Bad reports since the last good report on any instance with proxified data; raised
        /// atomically and reset to 0 by a good report.
        /// </summary>
        public int FailedSeries;

        /// <summary>
        /// Per-type tallies, chosen by the proxy's preferable type; any other type is not counted.
        /// </summary>
        protected int GoodRequest_Http;
        protected int GoodRequest_ptHttpConnect;
        protected int GoodRequest_Socks5;
        protected int GoodRequest_Socks4;

        protected int BadRequest_Http;
        protected int BadRequest_ptHttpConnect;
        protected int BadRequest_Socks5;
        protected int BadRequest_Socks4;

        public Loader2AbstractProxified(TParsingProxies_API.TParsingProxiesMode proxymode, string source)
        {
            Name = "proxified";
            // Both lists are built here, so every derived loader has Proxies and Useragents set
            // from construction on.
            this.Proxies =  new TParsingProxies_API(proxymode, source);
            Useragents = new TParsingUserAgents_API();
        }


        public override string Stat()
        {
            string GetStatValue(string header, int positiveValue, int negativeValue)
            {
                // Example: 30 good and 10 bad give roughly "http: 30 / 10 (75.0%)", and with no
                // requests the line shows only a dash, so nothing is divided by zero.
                var sum = positiveValue + negativeValue;
                if (sum > 0)
                {
                    return $"{header}: {positiveValue} / {negativeValue} ({((float)positiveValue / sum):P1})";
                }
                else
                {
                    return $"{header}: -";
                }
            }
            string statbase = base.Stat();            

            string stat = $"{statbase}, FailedSeries: {FailedSeries}{Environment.NewLine}, Proxies: {Proxies?.Stat.ActiveItems ?? 0} / {Proxies?.Stat.BlockedItems ?? 0} {Environment.NewLine}" +
                $"{GetStatValue("http", GoodRequest_Http, BadRequest_Http)}{Environment.NewLine}" +
                $"{GetStatValue("https", GoodRequest_ptHttpConnect, BadRequest_ptHttpConnect)}{Environment.NewLine}" +
                $"{GetStatValue("socks4", GoodRequest_Socks4, BadRequest_Socks4)}{Environment.NewLine}" +
                $"{GetStatValue("socks5", GoodRequest_Socks5, BadRequest_Socks5)}{Environment.NewLine}";

            
            
            return stat;
        }

        public override void InstanceReportGoodRequest(Loader2Instance instance)
        {
            base.InstanceReportGoodRequest(instance);
            // Only instances whose Data is proxified data feed the lists and reset FailedSeries;
            // any other data gets only the base count.
            if(instance.Data is Loader2InstanceProxifiedData data)
            {
                if (data.Proxy!=null)
                {
                    Proxies.BadRequestEmpty(data.Proxy);
                    Proxies.ReportSuccess(data.Proxy);
                    switch (data.Proxy.GetPrefferableProxyType())
                    {
                        case TProxyType.ptHttp: Interlocked.Increment(ref GoodRequest_Http); break;
                        case TProxyType.ptHttpConnect: Interlocked.Increment(ref GoodRequest_ptHttpConnect); break;
                        case TProxyType.ptSocks5: Interlocked.Increment(ref GoodRequest_Socks5); break;
                        case TProxyType.ptSocks4: Interlocked.Increment(ref GoodRequest_Socks4); break;
                    }
                }
                if (string.IsNullOrEmpty(data.Useragent)==false)
                {
                    Useragents?.BadRequestEmpty(data.Useragent);
                }
                this.FailedSeries = 0;
            }
        }

        public override void InstanceReportBadRequest(Loader2Instance instance)
        {
            base.InstanceReportBadRequest(instance);
            if (instance.Data is Loader2InstanceProxifiedData data)
            {
                if (data.Proxy != null)
                {
                    Proxies.ReportFailure(data.Proxy);
                    switch (data.Proxy.GetPrefferableProxyType())
                    {
                        case TProxyType.ptHttp: Interlocked.Increment(ref BadRequest_Http); break;
                        case TProxyType.ptHttpConnect: Interlocked.Increment(ref BadRequest_ptHttpConnect); break;
                        case TProxyType.ptSocks5: Interlocked.Increment(ref BadRequest_Socks5); break;
                        case TProxyType.ptSocks4: Interlocked.Increment(ref BadRequest_Socks4); break;
                    }
                }
                if (string.IsNullOrEmpty(data.Useragent) == false)
                {
                    Useragents.ReportFailure(data.Useragent);
                }
                Interlocked.Increment(ref this.FailedSeries);
            }
        }

        protected override Task<Loader2Instance?> InitializeLoaderInstance(object data)
        {

            // Order of choice: a non-empty FixedUseragent first, then the default agent when
            // DoNotUseUserAgent is set, then a random list entry, and the default if the list
            // yields null.
            String? GetUserAgent()
            {
                if (!String.IsNullOrEmpty(FixedUseragent))
                {
                    return FixedUseragent;
                }
                
                if (DoNotUseUserAgent)
                {
                    return zenvavo.Http.ExtendedClient.MyLibReplacementForHttp.DefaultUserAgent;
                }

                return Useragents?.GetRandom() ?? zenvavo.Http.ExtendedClient.MyLibReplacementForHttp.DefaultUserAgent;
            }

            // The cast throws for data that is not proxified data, for example a plain object.
            var pdata = (Loader2InstanceProxifiedData)data;
            // The base wraps this same pdata object, so the Proxy and Useragent set after this
            // call can still be read through the instance Data.
            Task<Loader2Instance?> result = base.InitializeLoaderInstance(pdata);

            pdata.Proxy = Proxies.GetRandom();
            pdata.Useragent = GetUserAgent();            

            return result;
        }
    }
}
