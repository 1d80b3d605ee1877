/*
 * Replaces the base JSON formatter's reading and writing with one Newtonsoft serializer that uses
 * camel-case property names, and hands the stream work to the ReadAsJson and WriteAsJson extension
 * calls.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace zenvavo.Http.ApiClient;

public class JsonNetMediaTypeFormatter : JsonMediaTypeFormatter
{
    public JsonSerializer Serializer { get; private set; }

    public JsonNetMediaTypeFormatter()
    {
        // Each added media type carries a utf-8 charset in its header value.
        this.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json")
        {
            CharSet = "utf-8"
        });

        this.SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/json")
        {
            CharSet = "utf-8"
        });

        // With camel case, a property such as FirstName is written as firstName.
        var jsonNamingStrategy = new CamelCaseNamingStrategy();
        var jsonCamelCasePropertyNamesContractResolver = new DefaultContractResolver
        {
            NamingStrategy = jsonNamingStrategy
        };

        // Built once in the constructor and used for every read and write through this formatter
        // instance.
        this.Serializer = new JsonSerializer
        {
            ContractResolver = jsonCamelCasePropertyNamesContractResolver
        };
    }

    public override Task<object> ReadFromStreamAsync(Type type, Stream readStream,
 HttpContent content, IFormatterLogger formatterLogger)
    {
        // Only the target type and the serializer are passed on; the content and logger arguments
        // go unused.
        return readStream.ReadAsJson(type, this.Serializer);
    }

    public override Task WriteToStreamAsync(Type type, object value, Stream writeStream,
 HttpContent content, TransportContext transportContext)
    {
        // The declared type, content and transport context are not passed on; only the value and
        // the serializer are.
        return writeStream.WriteAsJson(value, this.Serializer);
    }
}
