// Minimal HTTP front for the leaderboard and content pipeline stand-ins (HttpListener on 127.0.0.1).
// Query and url-encoded form fields are merged into one collection. Written for this project.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

public class HttpServer
{
    public delegate (int status, string body) Handler(string method, string path, NameValueCollection fields);

    public static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly HttpListener _listener = new HttpListener();
    private readonly Handler _handler;
    private readonly int _port;

    public HttpServer(int port, Handler handler)
    {
        _port = port;
        _handler = handler;
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public void Start()
    {
        _listener.Start();
        Console.WriteLine(_handler.Target.GetType().Name + " listening on http://127.0.0.1:" + _port);
        Task.Run(Loop);
    }

    private async Task Loop()
    {
        while (true)
        {
            var ctx = await _listener.GetContextAsync();
            try
            {
                var request = ctx.Request;
                string[] url = request.RawUrl.Split('?', 2);
                var fields = HttpUtility.ParseQueryString(url.Length > 1 ? url[1] : string.Empty);
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        fields.Add(HttpUtility.ParseQueryString(await reader.ReadToEndAsync()));
                    }
                }
                string path = "/" + string.Join("/", url[0].Split('/', StringSplitOptions.RemoveEmptyEntries));
                (int status, string body) = _handler(request.HttpMethod, path, fields);
                Console.WriteLine(request.HttpMethod + " " + path + " " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                ctx.Response.Abort();
            }
        }
    }
}
