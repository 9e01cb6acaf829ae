// Stand-in for the Coderr server: listens on the local URL given as its argument and prints each
// report and feedback posted to it, one a line: the kind, the app key from the path, the JSON body.
using System;
using System.IO;
using System.Net;

namespace CoderrServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string[] segments = context.Request.Url.Segments;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    Console.WriteLine("{0} {1} {2}", segments[segments.Length - 2].TrimEnd('/'), segments[segments.Length - 1], reader.ReadToEnd());
                }
                context.Response.StatusCode = 204;
                context.Response.Close();
            }
        }
    }
}
