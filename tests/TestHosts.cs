using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace zenvavo.Http.Tests;

/// <summary>
/// An HttpListener on a free port of 127.0.0.1 that answers every request through the given handler,
/// and keeps what it was sent.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener listener = new();

    public string Url { get; }

    public List<(HttpListenerRequest Request, string Body)> Seen { get; } = new();

    public TestServer(Action<HttpListenerRequest, string, HttpListenerResponse> reply)
    {
        Url = $"http://127.0.0.1:{TestHosts.FreePort()}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (Seen)
                    Seen.Add((context.Request, body));
                reply(context.Request, body, context.Response);
                context.Response.Close();
            }
        });
    }

    public const string Russian = "Привет, мир";

    /// <summary>
    /// Answers /utf8 and /cp1251 with a page, /missing with 404, /setcookie with a cookie, and any other
    /// path with the body it was sent.
    /// </summary>
    public static TestServer Echo() => new((request, body, response) =>
    {
        switch (request.Url.AbsolutePath)
        {
            case "/utf8": Send(response, Russian); break;
            case "/cp1251": Send(response, CodePagesEncodingProvider.Instance.GetEncoding(1251).GetBytes(Russian), "text/html"); break;
            case "/missing": response.StatusCode = 404; break;
            case "/setcookie": response.AppendHeader("Set-Cookie", "fresh=1; Path=/"); break;
            default: Send(response, body); break;
        }
    });

    public HttpListenerRequest Last
    {
        get
        {
            lock (Seen)
                return Seen.Last().Request;
        }
    }

    public static void Send(HttpListenerResponse response, byte[] body, string contentType = "text/html; charset=utf-8")
    {
        response.ContentType = contentType;
        response.OutputStream.Write(body);
    }

    public static void Send(HttpListenerResponse response, string body, string contentType = "text/html; charset=utf-8")
        => Send(response, Encoding.UTF8.GetBytes(body), contentType);

    public void Dispose() => listener.Close();
}

/// <summary>
/// A server program from Debian's packages (tinyproxy, microsocks, pyftpdlib), started on a free port of
/// 127.0.0.1 for one test and ended with it.
/// </summary>
public sealed class TestHosts : IDisposable
{
    private readonly Process process;

    public int Port { get; } = FreePort();

    public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

    private TestHosts(string program, Func<TestHosts, string> arguments)
    {
        process = Process.Start(new ProcessStartInfo(program, arguments(this)) { RedirectStandardError = true, RedirectStandardOutput = true });
        process.BeginErrorReadLine();
        process.BeginOutputReadLine();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException($"{program} did not start");
    }

    public static TestHosts Tinyproxy() => new("tinyproxy", host =>
    {
        var config = Path.Combine(host.Folder, "tinyproxy.conf");
        File.WriteAllText(config, $"Port {host.Port}\nListen 127.0.0.1\nTimeout 60\nAllow 127.0.0.1\n");
        return $"-d -c {config}";
    });

    /// <summary>
    /// Outgoing connections leave from 127.0.0.2, so a server can tell that a request came through it.
    /// </summary>
    public static TestHosts Microsocks() => new("microsocks", host => $"-i 127.0.0.1 -p {host.Port} -b 127.0.0.2");

    public static TestHosts Ftp(string user, string password) => new("/usr/bin/python3",
        host => $"-m pyftpdlib -i 127.0.0.1 -p {host.Port} -u {user} -P {password} -d {host.Folder}");

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
        Directory.Delete(Folder, true);
    }
}
