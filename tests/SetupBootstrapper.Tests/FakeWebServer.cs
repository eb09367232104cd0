using System.Collections.Concurrent;
using System.Net;
using System.Text;

namespace SetupBootstrapper.Tests;

// The web server's side of a test: answers each request by its path and keeps what was sent.
internal sealed class FakeWebServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public FakeWebServer(Func<string, (int Status, string Json)> answer)
    {
        Url = $"http://127.0.0.1:{FormDriver.FreePort()}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Requests.Enqueue($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {body}");
                var (status, json) = answer(context.Request.Url.AbsolutePath);
                var bytes = Encoding.UTF8.GetBytes(json);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
    }

    public string Url { get; }
    public ConcurrentQueue<string> Requests { get; } = new();
    public IEnumerable<string> Posts => Requests.Where(request => request.StartsWith("POST"));

    public void Dispose() => _listener.Close();
}
