// Stand-in for Unity 4's WWW and WWWForm: real HTTP through HttpClient, host names resolved through
// StandIn.HostMap. The request starts at construction; isDone flips when the response is complete.
// Written for this project.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false });

        private volatile bool _done;
        private byte[] _bytes = new byte[0];

        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public bool isDone { get { return _done; } }
        public string text { get { return Encoding.UTF8.GetString(_bytes); } }

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            var builder = new UriBuilder(url);
            (builder.Host, builder.Port) = HostMap.Resolve(builder.Host, builder.Port);
            var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, builder.Uri);
            if (form != null)
            {
                request.Content = new ByteArrayContent(form.data);
                foreach (var h in form.headers)
                {
                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            Task.Run(() => Fetch(request));
        }

        private async Task Fetch(HttpRequestMessage request)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var response = await Client.SendAsync(request))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync();
                    foreach (var h in response.Headers)
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }
                    foreach (var h in response.Content.Headers)
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }
                    int code = (int)response.StatusCode;
                    headers["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = code + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = (e.InnerException ?? e).Message;
            }
            if (error != null)
            {
                headers["ERROR"] = error;
            }
            responseHeaders = headers;
            _done = true;
        }
    }

    public class WWWForm
    {
        private readonly StringBuilder _body = new StringBuilder();

        public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        public byte[] data { get { return Encoding.UTF8.GetBytes(_body.ToString()); } }

        public void AddField(string fieldName, string value)
        {
            if (_body.Length > 0)
            {
                _body.Append('&');
            }
            _body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value));
        }
    }
}
