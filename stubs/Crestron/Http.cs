// Stand-in for the Crestron SDK's HTTP client and server (Crestron.SimplSharp.Net.Http), handing on to
// System.Net.Http and System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Crestron.SimplSharp.Net;

namespace Crestron.SimplSharp.Net
{
    /// <summary>A URL as the SDK's clients and requests hold it.</summary>
    public class UrlParser
    {
        public string Url;
        public void Parse(string url) { Url = url; }
    }
}

namespace Crestron.SimplSharp.Net.Http
{
    public enum RequestType { Get, Post }

    public enum HTTP_CALLBACK_ERROR { COMPLETED, UNKNOWN_ERROR }

    public delegate void HTTPClientResponseCallback(HttpClientResponse response, HTTP_CALLBACK_ERROR error);

    public class HttpHeader
    {
        public string Name;
        public string Value;
        public HttpHeader(string name, string value) { Name = name; Value = value; }
    }

    public class HttpHeaders
    {
        internal readonly List<HttpHeader> List = new List<HttpHeader>();
        public string ContentType;
        public string RequestType;
        public void AddHeader(HttpHeader header) { List.Add(header); }
    }

    public class HttpClientRequest
    {
        public UrlParser Url = new UrlParser();
        public RequestType RequestType;
        public HttpHeaders Header = new HttpHeaders();
        public bool KeepAlive;
        public string ContentString;
        public Encoding Encoding = Encoding.UTF8;
    }

    public class HttpClientResponse
    {
        private readonly byte[] _content;
        public Encoding Encoding = Encoding.UTF8;
        internal HttpClientResponse(byte[] content) { _content = content; }
        public string ContentString { get { return Encoding.GetString(_content); } }
    }

    /// <summary>Sends a request on a background thread; the callback gets the response, or null and an error.
    /// A host named in the setting CRESTRON_HOSTS (name=address:port,...) is reached at that address.</summary>
    public class HttpClient
    {
        private static readonly System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AutomaticDecompression = DecompressionMethods.All });
        public UrlParser Url = new UrlParser();

        public int DispatchAsync(HttpClientRequest request, HTTPClientResponseCallback callback)
        {
            Task.Run(async () =>
            {
                HttpClientResponse response = null;
                try
                {
                    var message = new System.Net.Http.HttpRequestMessage(request.RequestType == RequestType.Post ? System.Net.Http.HttpMethod.Post : System.Net.Http.HttpMethod.Get, MapHost(request.Url.Url));
                    if (request.ContentString != null)
                        message.Content = new System.Net.Http.ByteArrayContent(request.Encoding.GetBytes(request.ContentString));
                    if (message.Content != null && request.Header.ContentType != null)
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", request.Header.ContentType);
                    foreach (HttpHeader header in request.Header.List)
                        message.Headers.TryAddWithoutValidation(header.Name, header.Value);
                    using (var answer = await Client.SendAsync(message))
                        response = new HttpClientResponse(await answer.Content.ReadAsByteArrayAsync());
                }
                catch (Exception ex)
                {
                    ErrorLog.Error("HttpClient: " + request.Url.Url + ": " + ex.Message);
                }
                ErrorLog.Guard(() => callback(response, response == null ? HTTP_CALLBACK_ERROR.UNKNOWN_ERROR : HTTP_CALLBACK_ERROR.COMPLETED));
            });
            return 0;
        }

        private static string MapHost(string url)
        {
            var uri = new UriBuilder(url);
            foreach (string entry in CrestronEnvironment.Setting("CRESTRON_HOSTS", "").Split(','))
            {
                string[] pair = entry.Split('=');
                if (pair.Length == 2 && pair[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    string[] address = pair[1].Trim().Split(':');
                    uri.Host = address[0];
                    if (address.Length > 1) uri.Port = int.Parse(address[1]);
                }
            }
            return uri.Uri.ToString();
        }
    }

    public class HttpServerRequest
    {
        private readonly byte[] _content;
        public Encoding Encoding = Encoding.UTF8;
        public HttpHeaders Header = new HttpHeaders();
        public string Path;
        internal HttpServerRequest(byte[] content) { _content = content; }
        public string ContentString { get { return Encoding.GetString(_content); } }
    }

    public class HttpServerResponse
    {
        public bool KeepAlive;
        public int Code = 200;
        public string ResponseText = "";
    }

    public class OnHttpRequestArgs : EventArgs
    {
        public HttpServerRequest Request;
        public HttpServerResponse Response = new HttpServerResponse();
    }

    public delegate void OnHttpRequestHandler(object sender, OnHttpRequestArgs requestArgs);

    /// <summary>Listens on its Port for any method (NOTIFY included) and answers with the handler's Response.</summary>
    public class HttpServer
    {
        private HttpListener _listener;
        public string ServerName;
        public int Port;
        public bool CloseConnectionsOnShutdown;
        /// <summary>
        /// Active is a plain field in this stub: setting it to true starts nothing, and Open
        /// neither reads nor sets it, unlike the SDK's server, where setting Active to true starts
        /// listening.
        /// </summary>
        public bool Active;
        public event OnHttpRequestHandler OnHttpRequest;

        public void Open()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://*:" + Port + "/");
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context = await _listener.GetContextAsync();
                var buffer = new MemoryStream();
                await context.Request.InputStream.CopyToAsync(buffer);
                var args = new OnHttpRequestArgs { Request = new HttpServerRequest(buffer.ToArray()) };
                args.Request.Header.RequestType = context.Request.HttpMethod;
                args.Request.Path = context.Request.Url.AbsolutePath;
                OnHttpRequestHandler handler = OnHttpRequest;
                if (handler != null)
                    ErrorLog.Guard(() => handler(this, args));
                byte[] body = Encoding.UTF8.GetBytes(args.Response.ResponseText ?? "");
                context.Response.StatusCode = args.Response.Code;
                context.Response.KeepAlive = args.Response.KeepAlive;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
