/*
 * Reads or writes objects as JSON on a stream with a Newtonsoft serializer, each on a task started
 * by Task.Factory.StartNew. A null stream or instance returns a finished task without touching the
 * stream.
 */
using Newtonsoft.Json;

namespace zenvavo.Http.ApiClient;

internal static class StreamExtension
{
    internal static Task<object?> ReadAsJson(this Stream? stream, Type instanceType, JsonSerializer serializer)
    {
        if (stream is null)
        {
            return Task.FromResult((object?)null);
        }

        return Task<object?>.Factory.StartNew(() =>
        {
            using var jtr = new JsonTextReader(new StreamReader(stream));

            // Types JObject derives from, such as object or JToken, take untyped deserialization
            // and so yield a token tree; JObject itself fails this strict check and takes the
            // typed path.
            return typeof(Newtonsoft.Json.Linq.JObject).IsSubclassOf(instanceType)
                    ? serializer.Deserialize(jtr)
                    : serializer.Deserialize(jtr, instanceType);
        });
    }

    internal static Task WriteAsJson(this Stream stream, object instance, JsonSerializer serializer)
    {
        if (instance is null)
        {
            return Task.CompletedTask;
        }

        return Task.Factory.StartNew(() =>
        {
            // The stream is left open, so the caller can still write to it and close it.
            using var jtw = new JsonTextWriter(new StreamWriter(stream, leaveOpen: true));
                                    
            serializer.Serialize(jtw, instance);
            // Pushes buffered JSON into the stream before the task completes.
            jtw.Flush();
        });
    }
}
