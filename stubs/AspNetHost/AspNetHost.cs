// Stand-in for Mono's ASP.NET host xsp4 (Debian's mono-xsp4 4.2 cannot start on Mono 6.8: its
// server types need TLS classes that Mono.Security no longer has). It serves one ASP.NET
// application folder on a loopback port through Mono's own System.Web hosting API: an
// HttpListener hands each request to the ASP.NET runtime of the application's domain.
//   mono AspNetHost.exe <port> <application folder>   (AspNetHost.exe also in the folder's bin)
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace AspNetHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Path.GetFullPath(args[1]));
            host.Listen("http://127.0.0.1:" + args[0] + "/");
            Console.WriteLine("Listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Lives in the application's domain and runs its requests there.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        HttpListener listener;

        public override object InitializeLifetimeService() { return null; }

        public void Listen(string prefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(c => HttpRuntime.ProcessRequest(new ListenerWorkerRequest((HttpListenerContext)c)), context);
                }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// One request of the listener as the ASP.NET runtime reads and answers it.
    /// </summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        readonly HttpListenerContext context;
        readonly byte[] body;
        readonly MemoryStream output = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            var read = new MemoryStream();
            context.Request.InputStream.CopyTo(read);
            body = read.ToArray();
        }

        // The whole path names the file (Mono's SimpleWorkerRequest would take what follows the
        // page's first folder as path info).
        public override string GetUriPath() { return context.Request.Url.AbsolutePath; }
        public override string GetFilePath() { return context.Request.Url.AbsolutePath; }
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, context.Request.Url.AbsolutePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index != HeaderContentLength) SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value) { context.Response.AddHeader(name, value); }
        public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }

        public override void FlushResponse(bool finalFlush)
        {
            if (!finalFlush) return;
            context.Response.ContentLength64 = output.Length;
            output.WriteTo(context.Response.OutputStream);
        }

        public override void EndOfRequest() { context.Response.Close(); }
    }
}
