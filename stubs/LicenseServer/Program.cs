// A plain stand-in for the licence server, which can't be had here, and it always refuses. It
// listens on 127.0.0.1 at the port given on its command line, prints each request with its body,
// and answers every one with 403 and a short text that names the product key it refused. It never
// answers with licence data.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LicenseServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);

                // The product key is the path segment after "productKey".
                string[] segments = context.Request.Url.AbsolutePath.Split('/');
                int keyAt = Array.IndexOf(segments, "productKey") + 1;
                string productKey = (keyAt > 0 && keyAt < segments.Length) ? Uri.UnescapeDataString(segments[keyAt]) : "";

                byte[] refusal = Encoding.UTF8.GetBytes("Activation refused for product key " + productKey + ".");
                context.Response.StatusCode = 403;
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(refusal, 0, refusal.Length);
                context.Response.Close();
            }
        }
    }
}
