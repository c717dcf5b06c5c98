/* Stand-in for the ImageVault core service. Arguments: URL, SDK key, SDK secret, media folder.
 * POST token with Basic key:secret gives a fresh token; mediastreamservice/media/{id}/{name}
 * with an issued token as Authorization gives {folder}/{id}/{name}. */
using ImageVault.Client.Authentication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ImageVault.Core
{
    public static class CoreService
    {
        static void Main(string[] args)
        {
            Start(args);
            Console.WriteLine("Core stand-in on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            var tokens = new HashSet<string>();
            new Thread(() =>
            {
                try { while (true) Answer(listener.GetContext(), args, tokens); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context, string[] args, HashSet<string> tokens)
        {
            var path = context.Request.Url.AbsolutePath.Substring(new Uri(args[0]).AbsolutePath.Length).Split('/');
            var auth = context.Request.Headers["Authorization"] ?? "";
            byte[] body = null;
            var status = 404;
            if (path.Length == 1 && path[0] == "token")
            {
                status = 401;
                if (auth == IvOAuthTokenUtil.BasicCredentials(args[1], args[2]))
                {
                    var token = Guid.NewGuid().ToString("N");
                    tokens.Add(token);
                    body = Encoding.UTF8.GetBytes(token);
                }
            }
            else if (path.Length == 4 && path[0] == "mediastreamservice" && path[1] == "media")
            {
                var file = Path.Combine(args[3], Uri.UnescapeDataString(path[2]), Uri.UnescapeDataString(path[3]));
                if (!tokens.Contains(auth)) status = 401;
                else if (File.Exists(file)) body = File.ReadAllBytes(file);
            }
            context.Response.StatusCode = body == null ? status : 200;
            if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
